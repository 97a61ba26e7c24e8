// Stand-in for the LEDM device library (Com.HP.HPXML): one row of a printer's alert table.
using System;
using System.Text;
using Com.HP.HPXML.Mapper;

namespace Com.HP.HPXML
{
    [Serializable]
    public class AlertTableData
    {
        [Serializable]
        public class UiAlertsDetails
        {
            public UiElementMapper.UiAlertDetailsCategory _alertDetailsCategory;
            public object _alertDetailsData;
        }

        public UiElementMapper.UiProductStatusAlertID productStatusAlertID;
        public UiElementMapper.UiAlertSeverity alertSeverity;
        public UiAlertsDetails[] alertDetails;
        int _priority;

        public AlertTableData(UiElementMapper.UiProductStatusAlertID productStatusAlertID, UiElementMapper.UiAlertSeverity alertSeverity, UiAlertsDetails details, int priority)
        {
            this.productStatusAlertID = productStatusAlertID;
            this.alertSeverity = alertSeverity;
            this.alertDetails = (details == null) ? new UiAlertsDetails[0] : new UiAlertsDetails[] { details };
            _priority = priority;
        }

        public int Priority { get { return _priority; } }

        /// <summary>
        /// The identity of the row: alert id, severity and every detail, e.g.
        /// "CartridgeLow/Warning/MarkerColor=Cyan".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(productStatusAlertID).Append('/').Append(alertSeverity);
            foreach (UiAlertsDetails detail in alertDetails)
            {
                sb.Append('/').Append(detail._alertDetailsCategory).Append('=').Append(detail._alertDetailsData);
            }
            return sb.ToString();
        }
    }
}
