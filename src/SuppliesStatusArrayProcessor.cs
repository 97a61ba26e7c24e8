using System;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.HPXML.Mapper;

namespace Com.HP.App.HPAppTools
{
    /// <summary>
    /// The printer's four cartridges as the device library reports them, and the verification
    /// status each one gets from the verification service. A colour the printer does not report
    /// is not supported and reads as empty.
    /// </summary>
    public class SuppliesStatusArrayProcessor
    {
        ClientDevice _device;
        ConsumableStatus _black;
        ConsumableStatus _cyan;
        ConsumableStatus _magenta;
        ConsumableStatus _yellow;
        UiElementMapper.OCVAuthenticationStatus _blackOcvStatus;
        UiElementMapper.OCVAuthenticationStatus _cyanOcvStatus;
        UiElementMapper.OCVAuthenticationStatus _magentaOcvStatus;
        UiElementMapper.OCVAuthenticationStatus _yellowOcvStatus;

        public SuppliesStatusArrayProcessor(ClientDevice device, ConsumableStatus[] suppliesStatus)
        {
            _device = device;
            foreach (ConsumableStatus supply in suppliesStatus)
            {
                switch (supply.LabelCode)
                {
                    case UiElementMapper.UiConsumableLabelCodes.Black:
                        _black = supply;
                        break;
                    case UiElementMapper.UiConsumableLabelCodes.Cyan:
                        _cyan = supply;
                        break;
                    case UiElementMapper.UiConsumableLabelCodes.Magenta:
                        _magenta = supply;
                        break;
                    case UiElementMapper.UiConsumableLabelCodes.Yellow:
                        _yellow = supply;
                        break;
                }
            }
        }

        public ClientDevice Device { get { return _device; } }

        public bool BlackSupported { get { return _black != null; } }
        public bool CyanSupported { get { return _cyan != null; } }
        public bool MagentaSupported { get { return _magenta != null; } }
        public bool YellowSupported { get { return _yellow != null; } }

        public UiElementMapper.UiConsumablesAuthorizationState BlackCartridgeState { get { return Of(_black).AuthorizationState; } }
        public UiElementMapper.UiConsumablesAuthorizationState CyanCartridgeState { get { return Of(_cyan).AuthorizationState; } }
        public UiElementMapper.UiConsumablesAuthorizationState MagentaCartridgeState { get { return Of(_magenta).AuthorizationState; } }
        public UiElementMapper.UiConsumablesAuthorizationState YellowCartridgeState { get { return Of(_yellow).AuthorizationState; } }

        public UiElementMapper.UiConsumablesBrandOptions BlackCartridgeBrand { get { return Of(_black).Brand; } }
        public UiElementMapper.UiConsumablesBrandOptions CyanCartridgeBrand { get { return Of(_cyan).Brand; } }
        public UiElementMapper.UiConsumablesBrandOptions MagentaCartridgeBrand { get { return Of(_magenta).Brand; } }
        public UiElementMapper.UiConsumablesBrandOptions YellowCartridgeBrand { get { return Of(_yellow).Brand; } }

        public string BlackCartridgeModelInformation { get { return Of(_black).ModelInformation; } }
        public string CyanCartridgeModelInformation { get { return Of(_cyan).ModelInformation; } }
        public string MagentaCartridgeModelInformation { get { return Of(_magenta).ModelInformation; } }
        public string YellowCartridgeModelInformation { get { return Of(_yellow).ModelInformation; } }

        /// <summary>
        /// The cartridge life as the printer reports it, in hexadecimal.
        /// </summary>
        public string BlackCartridgeLife { get { return Of(_black).Life; } }
        public string CyanCartridgeLife { get { return Of(_cyan).Life; } }
        public string MagentaCartridgeLife { get { return Of(_magenta).Life; } }
        public string YellowCartridgeLife { get { return Of(_yellow).Life; } }

        public DateTime BlackCartridgeManufacturerDate { get { return Of(_black).ManufacturerDate; } }
        public DateTime CyanCartridgeManufacturerDate { get { return Of(_cyan).ManufacturerDate; } }
        public DateTime MagentaCartridgeManufacturerDate { get { return Of(_magenta).ManufacturerDate; } }
        public DateTime YellowCartridgeManufacturerDate { get { return Of(_yellow).ManufacturerDate; } }

        /// <summary>
        /// The cartridge serial number in decimal.
        /// </summary>
        public string BlackCartridgeSerialNumber { get { return Of(_black).SerialNumber; } }
        public string CyanCartridgeSerialNumber { get { return Of(_cyan).SerialNumber; } }
        public string MagentaCartridgeSerialNumber { get { return Of(_magenta).SerialNumber; } }
        public string YellowCartridgeSerialNumber { get { return Of(_yellow).SerialNumber; } }

        public string BlackCartridgeSignature { get { return Of(_black).Signature; } }
        public string CyanCartridgeSignature { get { return Of(_cyan).Signature; } }
        public string MagentaCartridgeSignature { get { return Of(_magenta).Signature; } }
        public string YellowCartridgeSignature { get { return Of(_yellow).Signature; } }

        public UiElementMapper.OCVAuthenticationStatus BlackOcvStatus { get { return _blackOcvStatus; } set { _blackOcvStatus = value; } }
        public UiElementMapper.OCVAuthenticationStatus CyanOcvStatus { get { return _cyanOcvStatus; } set { _cyanOcvStatus = value; } }
        public UiElementMapper.OCVAuthenticationStatus MagentaOcvStatus { get { return _magentaOcvStatus; } set { _magentaOcvStatus = value; } }
        public UiElementMapper.OCVAuthenticationStatus YellowOcvStatus { get { return _yellowOcvStatus; } set { _yellowOcvStatus = value; } }

        /// <summary>
        /// True when the printer waits for the cartridge-insert acknowledgement of that colour.
        /// </summary>
        public bool BlackAlertAcknowlegementForGenuineHP { get { return Of(_black).AcknowledgementNeeded; } }
        public bool CyanAlertAcknowlegementForGenuineHP { get { return Of(_cyan).AcknowledgementNeeded; } }
        public bool MagentaAlertAcknowlegementForGenuineHP { get { return Of(_magenta).AcknowledgementNeeded; } }
        public bool YellowAlertAcknowlegementForGenuineHP { get { return Of(_yellow).AcknowledgementNeeded; } }

        static ConsumableStatus Of(ConsumableStatus supply)
        {
            return (supply != null) ? supply : new ConsumableStatus();
        }
    }
}
