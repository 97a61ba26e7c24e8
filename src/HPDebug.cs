namespace Com.HP.App.AppConstants
{
    /// <summary>
    /// Verbosity levels of the StateManager's debug lines, and its way into the one logger.
    /// </summary>
    public static class HPDebug
    {
        public const int MEDIUM_VERBOSITY = 3;
        public const int HIGH_VERBOSITY = 4;

        public static class DebugOutput
        {
            public static void WriteLine(string format, int level, params object[] args)
            {
                Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine(format, level, args);
            }
        }
    }
}
