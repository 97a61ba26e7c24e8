/*
 * Record of one snoozed alert: the printer, when it should reappear as both a point in time and a
 * remaining span, its error codes and its alert table data, all fixed by the constructor and
 * exposed through getters only.
 */
using System;
using System.Windows.Forms;
using System.Web;
using Com.HP.HPLIP;
using Com.HP.HPXML;
using Com.HP.HPLIP.Configuration;
using Com.HP.App.HPToolkit.HPDevice;
namespace Com.HP.App.Alerts
{
    /// <summary>
    /// Just holds info surrounding a snoozed alert.
    /// </summary>
    public class SnoozedAlertInfo
    {
        string _printerID;
        /// <summary>
        /// These defaults never survive: the only constructor assigns every field.
        /// </summary>
        DateTime _timeToShow = DateTime.Now;
        TimeSpan _timeSpanUntilShow = TimeSpan.Zero;
        short[] _errorCodes;
        AlertTableData _alertTableData;

        public SnoozedAlertInfo(string printerID, DateTime timeToShow, TimeSpan timeSpanUntilShow, short[] errorCodes, AlertTableData alertTableData)
        {
            _printerID = printerID;
            _timeToShow = timeToShow;
            _timeSpanUntilShow = timeSpanUntilShow;
            _errorCodes = errorCodes;
            _alertTableData = alertTableData;
        }

        //properties...
        public string PrinterID { get { return _printerID; } }
        public DateTime TimeToShow { get { return _timeToShow; } }
        public TimeSpan TimeSpanUntilShow { get { return _timeSpanUntilShow; } }
        /// <summary>
        /// Hands back the constructor's array itself, so edits to it remain visible.
        /// </summary>
        public short[] ErrorCodes { get { return _errorCodes; } }
        public AlertTableData AlertTableData { get { return _alertTableData; } }
    }
}
