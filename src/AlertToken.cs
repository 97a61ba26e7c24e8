/*
 * Wraps each row of a printer's alert table in a token that resolves its short and long texts from
 * the string resources at construction and derives its links, severity name and supply status.
 * Identity is checked three ways. IsTheSameAlert compares the id, the severity and the colour set.
 * IsEqualTo compares the saved id/severity codes. ToString gives a text key. AlertProcessingTools
 * builds one token per row, in table order, and all tokens of one device share a single supplies
 * processor and string factory.
 */
using System;
using System.Collections;
using System.Text;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit;
using Com.HP.HPXML;
using Com.HP.HPXML.Mapper;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// One alert of a printer's alert table, with the texts, links and display state its popup
    /// needs. A supply alert carries its cartridge colour in MarkerColors; collapsing adds the
    /// colours of the same alert on other cartridges.
    /// </summary>
    public class AlertToken
    {
        AlertTableData _ledmErrorCode;
        SuppliesStatusArrayProcessor _ssap;
        AlertInfo _alertInfo;
        LEDMPopupAlert _ledmPopupAlert;
        ArrayList _markerColors;
        string[] _statusMessages;
        bool _isShowing;
        bool _haveShown;

        public AlertToken(AlertTableData ledmErrorCode, SuppliesStatusArrayProcessor ssap, StringFactory sf)
        {
            _ledmErrorCode = ledmErrorCode;
            _ssap = ssap;
            _alertInfo = new AlertInfo();
            string detail = null;
            // Of all the details processed, the last one supplies the {0} argument. A colour
            // detail is shown by its localized name from a "res_color_" resource, and any other
            // detail by its ToString text.
            foreach (AlertTableData.UiAlertsDetails details in ledmErrorCode.alertDetails)
            {
                if (details._alertDetailsCategory == UiElementMapper.UiAlertDetailsCategory.MarkerColor)
                {
                    // A non-null colour list is what marks the token as a supply alert, as
                    // IsSupplyAlert shows.
                    _markerColors = new ArrayList();
                    _markerColors.Add(details._alertDetailsData);
                    detail = sf.GetString("res_color_" + details._alertDetailsData);
                }
                else
                {
                    detail = details._alertDetailsData.ToString();
                }
            }
            // Builds the key from the enum's name, e.g. CartridgeProtection gives
            // "res_alertID_CartridgeProtection_short" and "_long". With no details, detail stays
            // null and {0} is formatted as empty text.
            string key = "res_alertID_" + ledmErrorCode.productStatusAlertID;
            _statusMessages = new string[] { string.Format(sf.GetString(key + "_short"), detail), string.Format(sf.GetString(key + "_long"), detail) };
        }

        public UiElementMapper.UiProductStatusAlertID ProductStatusAlertID { get { return _ledmErrorCode.productStatusAlertID; } }
        public AlertTableData LedmErrorCode { get { return _ledmErrorCode; } }
        public LEDMPopupAlert LedmPopupAlert { get { return _ledmPopupAlert; } set { _ledmPopupAlert = value; } }
        public ArrayList MarkerColors { get { return _markerColors; } set { _markerColors = value; } }
        public SuppliesStatusArrayProcessor SSAP { get { return _ssap; } }
        public AlertInfo AlertInfo { get { return _alertInfo; } set { _alertInfo = value; } }
        /// <summary>
        /// The short and the long description.
        /// </summary>
        public string[] StatusMessages { get { return _statusMessages; } }
        public string DetailConditionBody { get { return _statusMessages[1]; } }
        public bool ConsumableEstimatedPagesSupported { get { return false; } }
        public UiElementMapper.UiAlertSeverity LedmSeverity { get { return _ledmErrorCode.alertSeverity; } }
        /// <summary>
        /// True once a colour detail was seen or MarkerColors was set to a list; setting it to null
        /// turns the token into a printer alert.
        /// </summary>
        public bool IsSupplyAlert { get { return _markerColors != null; } }
        /// <summary>
        /// For example, CartridgeProtection gives "help_CartridgeProtection".
        /// </summary>
        public string HelpLinkCode { get { return "help_" + ProductStatusAlertID; } }
        public bool FraudLinkPresent { get { return ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.CartridgeProtection; } }
        public bool SuppliesStatusLinkPresent { get { return IsSupplyAlert; } }
        public bool ReturnAndRecyclingLinkPresent { get { return IsSupplyAlert; } }
        /// <summary>
        /// Information-level supply alerts get the status and recycling links, but no offers link.
        /// </summary>
        public bool SuppliesOffersLinkPresent { get { return IsSupplyAlert && (LedmSeverity != UiElementMapper.UiAlertSeverity.Information); } }
        /// <summary>
        /// An alert row carries no picture of its own, so the printer's picture is shown.
        /// </summary>
        public string DynamicPicture { get { return null; } }
        public bool IsShowing { get { return _isShowing; } set { _isShowing = value; } }
        public bool HaveShown { get { return _haveShown; } set { _haveShown = value; } }
        public bool isLedmToken { get { return true; } }
        public string Severity { get { return SeverityName(LedmSeverity, IsSupplyAlert); } }

        /// <summary>
        /// The alert id and severity, the codes that a saved non-LEDM snooze is matched on.
        /// </summary>
        public short[] ErrorCodes
        {
            // The order is always id then severity, each cast to short; IsEqualTo compares
            // position by position, so the order matters.
            get { return new short[] { (short)ProductStatusAlertID, (short)LedmSeverity }; }
        }

        public bool IsEqualTo(short[] errorCodes)
        {
            short[] mine = ErrorCodes;
            if ((errorCodes == null) || (errorCodes.Length != mine.Length))
            {
                return false;
            }
            for (int i = 0; i < mine.Length; i++)
            {
                if (mine[i] != errorCodes[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The same alert: the same id and severity on the same set of cartridges.
        /// </summary>
        public bool IsTheSameAlert(AlertToken other)
        {
            if ((other.ProductStatusAlertID != ProductStatusAlertID) || (other.LedmSeverity != LedmSeverity))
            {
                return false;
            }
            // A missing list is treated as empty, so two printer alerts match when their id and
            // severity match. Order is ignored: {Cyan, Magenta} matches {Magenta, Cyan}.
            ArrayList mine = (_markerColors == null) ? new ArrayList() : _markerColors;
            ArrayList theirs = (other.MarkerColors == null) ? new ArrayList() : other.MarkerColors;
            if (mine.Count != theirs.Count)
            {
                return false;
            }
            foreach (object color in mine)
            {
                if (!theirs.Contains(color))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when a supported cartridge is authenticated and of the original brand.
        /// </summary>
        public bool ContainsOneGenuineCartridge()
        {
            // Stops at the first match. An unsupported colour is skipped even if its state and
            // brand would qualify.
            return (_ssap.BlackSupported && Genuine(_ssap.BlackCartridgeState, _ssap.BlackCartridgeBrand)) ||
                (_ssap.CyanSupported && Genuine(_ssap.CyanCartridgeState, _ssap.CyanCartridgeBrand)) ||
                (_ssap.MagentaSupported && Genuine(_ssap.MagentaCartridgeState, _ssap.MagentaCartridgeBrand)) ||
                (_ssap.YellowSupported && Genuine(_ssap.YellowCartridgeState, _ssap.YellowCartridgeBrand));
        }

        static bool Genuine(UiElementMapper.UiConsumablesAuthorizationState state, UiElementMapper.UiConsumablesBrandOptions brand)
        {
            // Both must hold: an authenticated cartridge of another brand does not count.
            return (state == UiElementMapper.UiConsumablesAuthorizationState.Authenticated) && (brand == UiElementMapper.UiConsumablesBrandOptions.Original);
        }

        public static string SeverityName(UiElementMapper.UiAlertSeverity severity, bool isSupplyAlert)
        {
            if (severity == UiElementMapper.UiAlertSeverity.Information)
            {
                return "Normal";
            }
            // Any severity other than Information or Error, such as Critical, is named as a
            // warning: a Critical supply alert gives "SupplyWarning".
            return (isSupplyAlert ? "Supply" : "Printer") + ((severity == UiElementMapper.UiAlertSeverity.Error) ? "Error" : "Warning");
        }

        /// <summary>
        /// The alert's identity: its table row, and the colours it was collapsed over.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(_ledmErrorCode.ToString());
            // Colours are appended only for a collapsed token with two or more: row text "R" with
            // [Cyan, Magenta] gives "R+Cyan+Magenta", while a single-colour token gives just "R".
            if ((_markerColors != null) && (_markerColors.Count > 1))
            {
                foreach (object color in _markerColors)
                {
                    sb.Append('+').Append(color);
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Turns a printer's alert table into one token per row.
    /// </summary>
    public class AlertProcessingTools
    {
        ArrayList _actualAlerts;

        public AlertProcessingTools(LedmAlertsUiElementMapper mapper, Com.HP.App.HPToolkit.HPDevice.ClientDevice device)
        {
            _actualAlerts = new ArrayList();
            // Needs the device's "ViewProcessor" entry, which EnumerateClientDeviceList sets when
            // it adds a printer. Without it, the cast yields null and reading StringFactory
            // throws.
            StringFactory sf = ((ViewProcessor)device["ViewProcessor"]).StringFactory;
            SuppliesStatusArrayProcessor ssap = new SuppliesStatusArrayProcessor(device, mapper.SuppliesStatus);
            // With no alert table, ActualAlerts stays an empty list rather than null.
            if (mapper.AlertTable != null)
            {
                foreach (AlertTableData row in mapper.AlertTable)
                {
                    _actualAlerts.Add(new AlertToken(row, ssap, sf));
                }
            }
        }

        public ArrayList ActualAlerts { get { return _actualAlerts; } }
    }
}
