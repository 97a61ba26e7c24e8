using System;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// Type of printer status
    /// </summary>
    public enum PrinterStatusType
    {
        /// <summary>
        /// Values start at 1, so the zero default falls outside every named member.
        /// </summary>
        Other = 1,
        Unknown = 2,
        Idle = 3,
        Printing = 4,
        Warmup = 5,
        Stopped_printing = 6,
        Offline = 7
    }
}
