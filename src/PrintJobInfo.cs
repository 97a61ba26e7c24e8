namespace Com.HP.App.Alerts
{
    /// <summary>
    /// Holds some information about a typical print job
    /// </summary>
    public class PrintJobInfo
    {
        string _friendlyName;
        string _driverName;
        string _devPortName;
        /// <summary>
        /// Defaults to the zero value, which matches no named PrinterStatusType member because the
        /// enum starts at 1.
        /// </summary>
        PrinterStatusType _printerStatus;
        uint _jobid;
        string _printerName;

        public PrintJobInfo(uint jobid, string printerName)
        {
            _jobid = jobid;
            // Keeps only the text before the first comma, e.g. "Printer A,winspool,Ne01:" becomes
            // "Printer A". A name with no comma is kept whole; a null name throws.
            int comma = printerName.IndexOf(",");
            _printerName = (comma < 0) ? printerName : printerName.Substring(0, comma);
        }

        public string PrinterName { get { return _printerName; } }
        public uint JobId { get { return _jobid; } }
        public string DriverName { get { return _driverName; } set { _driverName = value; } }
        public string DevPortName { get { return _devPortName; } set { _devPortName = value; } }
        public string FriendlyName { get { return _friendlyName; } set { _friendlyName = value; } }
        public PrinterStatusType PrinterStatus { get { return _printerStatus; } set { _printerStatus = value; } }
    }
}
