// Stand-in for the LEDM device library (Com.HP.HPXML): the enumerations its UI element
// mappers report. Values the printer stand-in files use are parsed by name.
namespace Com.HP.HPXML.Mapper
{
    /// <summary>
    /// Holds every enumeration the alert and cartridge-protection code reads from the device.
    /// </summary>
    public class UiElementMapper
    {
        public enum UiProductStatusAlertID
        {
            CartridgeLow,
            CartridgeVeryLow,
            CartridgeMissing,
            CartridgeProtection,
            DOOR_OPEN,
            PaperJam,
            TrayEmpty
        }

        public enum UiAlertSeverity
        {
            Information,
            Error,
            Warning,
            NonCritical
        }

        public enum UiConsumableLabelCodes
        {
            Black,
            Cyan,
            Magenta,
            Yellow
        }

        public enum UiAlertDetailsCategory
        {
            Location,
            MarkerColor
        }

        public enum UiStatusCategory
        {
            Ready,
            Processing,
            PrintingPageDirect
        }

        /// <summary>
        /// Zero is "not set".
        /// </summary>
        public enum UiConsumablesAuthorizationState
        {
            Unknown,
            Authenticated,
            NotAuthenticated
        }

        /// <summary>
        /// Zero is "not set"; HP is another name of Original.
        /// </summary>
        public enum UiConsumablesBrandOptions
        {
            Unknown,
            Original,
            NonOriginal,
            HP = Original
        }

        public enum OCVAuthenticationStatus
        {
            Undefined,
            FirstGenuineHP,
            GenuineHP,
            NotGenuineHP,
            NotFound,
            NotNecessary,
            UnKnown
        }
    }
}
