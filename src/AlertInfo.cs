/*
 * Holds the display texts, links and snooze timing of one alert for a popup or desktop window.
 * Every member is a plain get/set pair over its own field, and nothing is checked or derived on
 * set. The only computed member is Severity, which reuses the token's naming rule. Callers fill an
 * instance field by field before handing it to AlertView.Build, which skips empty texts and unset
 * links.
 */
using System;
using Com.HP.HPXML.Mapper;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// What a popup or desktop window shows of one alert, and the alert's snooze state.
    /// </summary>
    public class AlertInfo
    {
        string _friendlyName;
        int _id;
        string _shortDescription;
        string _longDescription;
        string _detailConditionBody;
        bool _consumableEstimatedPagesSupported;
        /// <summary>
        /// Set apart from the alert token, so it holds whatever severity the filler copied in;
        /// Severity and AlertView read it from here.
        /// </summary>
        UiElementMapper.UiAlertSeverity _ledmSeverity;
        /// <summary>
        /// Set explicitly, not derived from marker colours. AlertView uses it to decide whether the
        /// order-supplies link appears, and Severity uses it to choose "Supply" over "Printer".
        /// </summary>
        bool _isSupplyAlert;
        string _devAddress;
        string _devModel;
        string _alertURLText;
        string _alertURL;
        string _helpURL;
        string _helpURLText;
        string _helpLocation;
        string _fraudInfoURLText;
        string _fraudInfoURL;
        string _orderSuppliesURLText;
        string _orderSuppliesURL;
        string _suppliesStatusURL;
        string _suppliesStatusURLText;
        string _returnAndRecyclingURLText;
        string _returnAndRecyclingURL;
        bool _showSuppliesOffersLink;
        /// <summary>
        /// A snoozed alert comes back once SpecificTimeToShow has passed, while Repopup is true.
        /// </summary>
        bool _repopup;
        /// <summary>
        /// Starts at zero, so an instance whose snooze was never set carries no delay.
        /// </summary>
        TimeSpan _timeSpanTillShow = TimeSpan.Zero;
        /// <summary>
        /// DateTime.Now is taken when the instance is constructed, so unless this is set later, the
        /// time to show counts as already passed from the start.
        /// </summary>
        DateTime _specificTimeToShow = DateTime.Now;

        public string FriendlyName { get { return _friendlyName; } set { _friendlyName = value; } }
        public int Id { get { return _id; } set { _id = value; } }
        public string ShortDescription { get { return _shortDescription; } set { _shortDescription = value; } }
        public string LongDescription { get { return _longDescription; } set { _longDescription = value; } }
        public string DetailConditionBody { get { return _detailConditionBody; } set { _detailConditionBody = value; } }
        public bool ConsumableEstimatedPagesSupported { get { return _consumableEstimatedPagesSupported; } set { _consumableEstimatedPagesSupported = value; } }
        public UiElementMapper.UiAlertSeverity LedmSeverity { get { return _ledmSeverity; } set { _ledmSeverity = value; } }
        public bool IsSupplyAlert { get { return _isSupplyAlert; } set { _isSupplyAlert = value; } }
        public string DevAddress { get { return _devAddress; } set { _devAddress = value; } }
        public string DevModel { get { return _devModel; } set { _devModel = value; } }
        public string AlertURLText { get { return _alertURLText; } set { _alertURLText = value; } }
        public string AlertURL { get { return _alertURL; } set { _alertURL = value; } }
        public string HelpURL { get { return _helpURL; } set { _helpURL = value; } }
        public string HelpURLText { get { return _helpURLText; } set { _helpURLText = value; } }
        public string HelpLocation { get { return _helpLocation; } set { _helpLocation = value; } }
        public string FraudInfoURLText { get { return _fraudInfoURLText; } set { _fraudInfoURLText = value; } }
        public string FraudInfoURL { get { return _fraudInfoURL; } set { _fraudInfoURL = value; } }
        public string OrderSuppliesURLText { get { return _orderSuppliesURLText; } set { _orderSuppliesURLText = value; } }
        public string OrderSuppliesURL { get { return _orderSuppliesURL; } set { _orderSuppliesURL = value; } }
        public string SuppliesStatusURL { get { return _suppliesStatusURL; } set { _suppliesStatusURL = value; } }
        public string SuppliesStatusURLText { get { return _suppliesStatusURLText; } set { _suppliesStatusURLText = value; } }
        public string ReturnAndRecyclingURLText { get { return _returnAndRecyclingURLText; } set { _returnAndRecyclingURLText = value; } }
        public string ReturnAndRecyclingURL { get { return _returnAndRecyclingURL; } set { _returnAndRecyclingURL = value; } }
        public bool ShowSuppliesOffersLink { get { return _showSuppliesOffersLink; } set { _showSuppliesOffersLink = value; } }
        public bool Repopup { get { return _repopup; } set { _repopup = value; } }
        public TimeSpan TimeSpanTillShow { get { return _timeSpanTillShow; } set { _timeSpanTillShow = value; } }
        public DateTime SpecificTimeToShow { get { return _specificTimeToShow; } set { _specificTimeToShow = value; } }

        /// <summary>
        /// The severity by name: "Normal" for information, else "Printer" or "Supply" with
        /// "Error" or "Warning" (non-critical alerts count as warnings).
        /// </summary>
        public string Severity
        {
            // Shares AlertToken.SeverityName so both classes name a severity alike: Warning with
            // IsSupplyAlert true gives "SupplyWarning", Error on a printer alert gives
            // "PrinterError", and Information gives "Normal" whatever IsSupplyAlert is.
            get { return AlertToken.SeverityName(_ledmSeverity, _isSupplyAlert); }
        }
    }
}
