// Stand-in for the LEDM device library (Com.HP.HPXML.Mapper): the alerts page of the printer
// file, read when the mapper is made: its alert table, status and supplies.
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Com.HP.HPXML.Mapper
{
    /// <summary>
    /// One cartridge as the printer reports it.
    /// </summary>
    public class ConsumableStatus
    {
        public UiElementMapper.UiConsumableLabelCodes LabelCode;
        public UiElementMapper.UiConsumablesAuthorizationState AuthorizationState;
        public UiElementMapper.UiConsumablesBrandOptions Brand;
        public string Life;
        public string ModelInformation;
        public DateTime ManufacturerDate;
        public string SerialNumber;
        public string Signature;
        public bool AcknowledgementNeeded;
    }

    public class LedmAlertsUiElementMapper
    {
        AlertTableData[] _alertTable;
        ArrayList _statusMessages;
        ConsumableStatus[] _suppliesStatus;

        public LedmAlertsUiElementMapper(XmlElement printer)
        {
            ArrayList rows = new ArrayList();
            foreach (XmlElement alert in printer.SelectNodes("AlertTable/Alert"))
            {
                AlertTableData.UiAlertsDetails details = null;
                if (alert.HasAttribute("color"))
                {
                    details = new AlertTableData.UiAlertsDetails();
                    details._alertDetailsCategory = UiElementMapper.UiAlertDetailsCategory.MarkerColor;
                    details._alertDetailsData = Parse<UiElementMapper.UiConsumableLabelCodes>(alert.GetAttribute("color"));
                }
                else if (alert.HasAttribute("location"))
                {
                    details = new AlertTableData.UiAlertsDetails();
                    details._alertDetailsCategory = UiElementMapper.UiAlertDetailsCategory.Location;
                    details._alertDetailsData = alert.GetAttribute("location");
                }
                string priority = alert.GetAttribute("priority");
                rows.Add(new AlertTableData(Parse<UiElementMapper.UiProductStatusAlertID>(alert.GetAttribute("id")),
                    Parse<UiElementMapper.UiAlertSeverity>(alert.GetAttribute("severity")), details,
                    (priority.Length > 0) ? int.Parse(priority) : 0));
            }
            // A printer with no alerts reports no table at all.
            _alertTable = (rows.Count > 0) ? (AlertTableData[])rows.ToArray(typeof(AlertTableData)) : null;

            _statusMessages = new ArrayList();
            foreach (XmlElement status in printer.SelectNodes("Status"))
            {
                _statusMessages.Add(Parse<UiElementMapper.UiStatusCategory>(status.InnerText.Trim()));
            }

            ArrayList supplies = new ArrayList();
            foreach (XmlElement supply in printer.SelectNodes("Supplies/Supply"))
            {
                ConsumableStatus cs = new ConsumableStatus();
                cs.LabelCode = Parse<UiElementMapper.UiConsumableLabelCodes>(supply.GetAttribute("color"));
                cs.AuthorizationState = Parse<UiElementMapper.UiConsumablesAuthorizationState>(supply.GetAttribute("state"));
                cs.Brand = Parse<UiElementMapper.UiConsumablesBrandOptions>(supply.GetAttribute("brand"));
                cs.Life = supply.GetAttribute("life");
                cs.ModelInformation = supply.GetAttribute("model");
                cs.ManufacturerDate = DateTime.ParseExact(supply.GetAttribute("manufactured"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                cs.SerialNumber = supply.GetAttribute("serial");
                cs.Signature = supply.GetAttribute("signature");
                cs.AcknowledgementNeeded = supply.GetAttribute("acknowledge") == "true";
                supplies.Add(cs);
            }
            _suppliesStatus = (ConsumableStatus[])supplies.ToArray(typeof(ConsumableStatus));
        }

        public AlertTableData[] AlertTable { get { return _alertTable; } }

        public ArrayList StatusMessages { get { return _statusMessages; } }

        public ConsumableStatus[] SuppliesStatus { get { return _suppliesStatus; } }

        static T Parse<T>(string name)
        {
            return (T)Enum.Parse(typeof(T), name);
        }
    }
}
