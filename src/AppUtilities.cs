using System;

namespace Com.HP.App.HPAppTools
{
    public static class AppUtilities
    {
        /// <summary>
        /// Gives memory back after a round of alert processing.
        /// </summary>
        public static void RefreshMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
