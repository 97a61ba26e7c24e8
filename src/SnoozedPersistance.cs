using System;
using System.Collections;
using Com.HP.HPXML;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// The snoozed alerts of every printer, saved so that they outlive a restart.
    /// </summary>
    [Serializable]
    public class SnoozedPersistance
    {
        [Serializable]
        public class SnoozedAlertPacket
        {
            public string printerID;
            public DateTime timeToShow;
            public TimeSpan timeSpanUntilShow;
            public short[] errorCodes;
            public AlertTableData alertTableData;

            /// <summary>
            /// A packet matches an alert of the same printer, times and codes or table row (rows
            /// are compared by their text).
            /// </summary>
            public bool Matches(string devID, DateTime specificTimeToShow, TimeSpan timeSpanTillShow, short[] codes, AlertTableData data)
            {
                if ((printerID != devID) || (timeToShow != specificTimeToShow) || (timeSpanUntilShow != timeSpanTillShow))
                {
                    return false;
                }
                if (data != null)
                {
                    return (alertTableData != null) && (alertTableData.ToString() == data.ToString());
                }
                return (errorCodes != null) && (codes != null) && (string.Join(",", errorCodes) == string.Join(",", codes));
            }
        }

        ArrayList _collectionOfAlerts;

        public SnoozedPersistance()
        {
            _collectionOfAlerts = new ArrayList();
        }

        public ArrayList CollectionOfAlerts { get { return _collectionOfAlerts; } }

        public void AddAlert(string devID, DateTime specificTimeToShow, TimeSpan timeSpanTillShow, short[] errorCodes)
        {
            Add(devID, specificTimeToShow, timeSpanTillShow, errorCodes, null);
        }

        public void AddAlert(string devID, DateTime specificTimeToShow, TimeSpan timeSpanTillShow, AlertTableData alertTableData)
        {
            Add(devID, specificTimeToShow, timeSpanTillShow, null, alertTableData);
        }

        public void RemoveAlert(string devID, DateTime specificTimeToShow, TimeSpan timeSpanTillShow, short[] errorCodes)
        {
            Remove(devID, specificTimeToShow, timeSpanTillShow, errorCodes, null);
        }

        public void RemoveAlert(string devID, DateTime specificTimeToShow, TimeSpan timeSpanTillShow, AlertTableData alertTableData)
        {
            Remove(devID, specificTimeToShow, timeSpanTillShow, null, alertTableData);
        }

        void Add(string devID, DateTime specificTimeToShow, TimeSpan timeSpanTillShow, short[] errorCodes, AlertTableData alertTableData)
        {
            SnoozedAlertPacket packet = new SnoozedAlertPacket();
            packet.printerID = devID;
            packet.timeToShow = specificTimeToShow;
            packet.timeSpanUntilShow = timeSpanTillShow;
            packet.errorCodes = errorCodes;
            packet.alertTableData = alertTableData;
            _collectionOfAlerts.Add(packet);
        }

        void Remove(string devID, DateTime specificTimeToShow, TimeSpan timeSpanTillShow, short[] errorCodes, AlertTableData alertTableData)
        {
            foreach (SnoozedAlertPacket packet in new ArrayList(_collectionOfAlerts))
            {
                if (packet.Matches(devID, specificTimeToShow, timeSpanTillShow, errorCodes, alertTableData))
                {
                    _collectionOfAlerts.Remove(packet);
                }
            }
        }
    }
}
