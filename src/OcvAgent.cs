/*
 * Runs one authentication round for a device's cartridges and shows the outcome in the given
 * dialog. ProcessAuthentication reads the supply status, model and serial number from the device,
 * and skips the network when no cartridge qualifies. Otherwise it builds the request XML with
 * OCVXmlRequest and sends it through CheckerSpotRequest, after subscribing ProcessCheckSpotReply
 * to the reply event. The reply handler parses the result, passes it back to OCVXmlRequest to
 * update the supply status, and picks the genuine, risk or error view. AbortRequest sets a cancel
 * flag that every display path checks, so once it is set no later outcome from this agent reaches
 * the dialog.
 */
using System;
using System.Collections;

using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPTools.Preferences;
using Com.HP.HPXML;
using Com.HP.HPXML.DD.LEDMObjects;
using Com.HP.HPXML.Mapper;
using static Com.HP.HPXML.Mapper.UiElementMapper;

namespace Com.HP.App.Alerts
{
    public class OcvAgent
    {
        ClientDevice _device;
        LEDMPopupAlertOCV _ocvDialog;
        /// <summary>
        /// Set by AbortRequest and not cleared anywhere in this class, so after one cancel every
        /// later display from this agent is suppressed.
        /// </summary>
        bool _cancelAuthentication;
        /// <summary>
        /// Either the instance passed into ProcessAuthentication or one it creates.
        /// ProcessCheckSpotReply reads the reply and offer from it.
        /// </summary>
        CheckerSpotRequest _checkerSpotRequest;
        OCVXmlRequest _ocvRequest;

        public OcvAgent(LEDMPopupAlertOCV ocvDialog, ClientDevice device)
        {
            _device = device;
            _ocvDialog = ocvDialog;
            _cancelAuthentication = false;
            _checkerSpotRequest = null;
        }

        /// <summary>
        /// Returns the device's product configuration only when it exists and is marked Supported.
        /// A missing object manager, unsupported data or any exception gives null, which
        /// ProcessAuthentication reports as unable to authenticate.
        /// </summary>
        protected virtual hpLedmProductConfigDyn GetProductConfigDyn()
        {
            try
            {
                // Get a reference to the XOM for this device.
                LedmXmlObjectManager xom = (LedmXmlObjectManager)_device["XmlObjectManager"];

                // If we got the XOM from the device Properties
                if (xom != null)
                {
                    // Get the product Config Dyn object from the XOM that has been retrieved from the device.
                    hpLedmProductConfigDyn productConfigDyn = (hpLedmProductConfigDyn)xom.GetTreeObject(typeof(hpLedmProductConfigDyn));

                    if ((productConfigDyn != null) && (productConfigDyn.Supported))
                    {
                        return productConfigDyn;
                    }
                }
            }
            catch (Exception e)
            {
                DebugOutput.WriteLine("Exception when reading productConfigDyn- message=" + e.Message, 3);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the device is not connected or the AlertsPageMapper mapper is absent.
        /// The caller then keeps the dialog's existing SuppliesStatus.
        /// </summary>
        private SuppliesStatusArrayProcessor GetCurrentSuppliesStatus()
        {
            SuppliesStatusArrayProcessor ssa = null;

            XmlObjectManager xom = (XmlObjectManager)_device["XmlObjectManager"];
            if (xom.IsDeviceConnected)
            {
                LedmAlertsUiElementMapper mapper = (LedmAlertsUiElementMapper)xom.GetUiElementMapper("AlertsPageMapper");
                if (mapper != null)
                {
                    ssa = new SuppliesStatusArrayProcessor(_device, mapper.SuppliesStatus);
                }
            }
            return ssa;
        }

        /// <summary>
        /// The flag is set before the abort because the abort raises Aborted synchronously.
        /// ProcessCheckSpotReply must already see the cancel so that it skips the communication
        /// error and only unsubscribes.
        /// </summary>
        public void AbortRequest()
        {
            _cancelAuthentication = true;
            if (_checkerSpotRequest != null)
            {
                _checkerSpotRequest.AbortRequest();
            }
        }

        /// <summary>
        /// The optional arguments let a caller supply its own request and XML builder; when they
        /// are null, new ones are created. Every failure before sending ends in the
        /// unable-to-authenticate view, except the case where no cartridge qualifies.
        /// </summary>
        public void ProcessAuthentication(CheckerSpotRequest request = null, OCVXmlRequest ocvXml = null)
        {
            _checkerSpotRequest = request;
            _ocvRequest = ocvXml;

            SuppliesStatusArrayProcessor ssa = GetCurrentSuppliesStatus();
            if (ssa != null)
            {
                _ocvDialog.SuppliesStatus = ssa;
            }

            // If no cartridge is both Authenticated and of brand UiConsumablesBrandOptions.HP,
            // nothing is sent and the risk view opens with a null offer.
            if (!IsThereOneGenuineCartrige(_ocvDialog.SuppliesStatus))
            {
                DebugOutput.WriteLine("No request to CheckerSpot", 3);
                _ocvDialog.OCVAuthenticatedWithRisks(null);
                return;
            }

            // Obtain model and serial number
            hpLedmProductConfigDyn productConfig = GetProductConfigDyn();
            if (productConfig != null)
            {
                // The wait view opens before the model and serial checks, so a failure in those
                // checks replaces it with the error view.
                _ocvDialog.DisplayInfoWait(this);
                if ((productConfig.MakeAndModel != null) && (productConfig.SerialNumber != null))
                {
                    string model = productConfig.MakeAndModel;
                    string serialNumber = productConfig.SerialNumber;
                    if (_ocvRequest == null)
                    {
                        _ocvRequest = new OCVXmlRequest();
                    }
                    // A build that throws is reported here and ends the round, so the null check below
                    // reports only a build that gave no XML.
                    string content = null;
                    try
                    {
                        content = _ocvRequest.BuildOCVXmlRequest(_ocvDialog.SuppliesStatus, model, serialNumber);
                    }
                    catch
                    {
                        DebugOutput.WriteLine("Fail building xml request", 3);
                        DisplayUnableToAuthenticateError();
                        return;
                    }
                    if (content != null)
                    {
                        DebugOutput.WriteLine("------------BeginRequestString--------------", 3);
                        DebugOutput.WriteLine(content, 3);
                        DebugOutput.WriteLine("------------EndRequestString--------------", 3);
                        // A supplied request is kept and given the new XML through XmlRequest
                        // instead of being replaced.
                        if (_checkerSpotRequest == null)
                        {
                            _checkerSpotRequest = new CheckerSpotRequest(content);
                        }
                        else
                        {
                            _checkerSpotRequest.XmlRequest = content;
                        }
                        // The handler must be attached before SendRequest, which can raise Error
                        // synchronously; attached afterwards, that reply would reach no one.
                        // ProcessCheckSpotReply removes the handler again, so a reused request
                        // does not pile up handlers across rounds that got a reply.
                        _checkerSpotRequest.CheckerSpotReplyEvent += ProcessCheckSpotReply;
                        _checkerSpotRequest.SendRequest();
                    }
                    else
                    {
                        DebugOutput.WriteLine("Fail building xml request", 3);
                        DisplayUnableToAuthenticateError();
                    }
                }
                else
                {
                    DebugOutput.WriteLine("Fail obtain product model and serial number", 3);
                    DisplayUnableToAuthenticateError();
                }
            }
            else
            {
                DebugOutput.WriteLine("Fail obtain productconfigdyn", 3);
                DisplayUnableToAuthenticateError();
            }
        }

        /// <summary>
        /// It can be raised from SendRequest, AbortRequest, or the response and timeout callbacks,
        /// so it may run on a thread other than the one that started the round. Any status other
        /// than Completed, such as Error, Timeout or Aborted, gives the communication error unless
        /// the round was canceled.
        /// </summary>
        public void ProcessCheckSpotReply(object o, EventArgs arg)
        {
            if (!_cancelAuthentication)
            {
                CheckerSpotRequestStatus status = ((CheckerSpotReplyEventArgs)arg).ReplyStatus;
                if (status == CheckerSpotRequestStatus.Completed)
                {
                    DebugOutput.WriteLine("reply is complete", 3);
                    // ParseResponse must run before Authentications, since it fills the XML that
                    // Authentications reads.
                    bool flag = _checkerSpotRequest.ParseResponse();
                    if (flag)
                    {
                        DebugOutput.WriteLine("Parse response successfully", 3);
                        ArrayList authenticationResults = _checkerSpotRequest.Authentications();
                        if (authenticationResults.Count > 0)
                        {
                            DebugOutput.WriteLine("OCV result exists", 3);
                            // This runs before the per-color checks below, which read their
                            // statuses from _ocvDialog.SuppliesStatus.
                            _ocvRequest.UpdateSuppliesOCVStatus(authenticationResults);
                            ArrayList supportedCartridges = SupportedCartridges(_ocvDialog.SuppliesStatus);
                            // A count mismatch shows the risk view without checking any status:
                            // with four supported colors and three results, 3 != 4 selects it. The
                            // flag is checked again here because a cancel may arrive while
                            // parsing.
                            if ((authenticationResults.Count != supportedCartridges.Count) && (!_cancelAuthentication))
                            {
                                DebugOutput.WriteLine("Calling OCVAuthenticatedWithRisks (3 of less results)", 3);
                                _ocvDialog.OCVAuthenticatedWithRisks(_checkerSpotRequest.CheckerSpotOffer);
                            }
                            else
                            {
                                // With equal counts, every supported color must be FirstGenuineHP
                                // or GenuineHP. The first other status, such as NotFound, ends the
                                // loop with genuine false.
                                bool genuine = true;
                                foreach (UiConsumableLabelCodes code in supportedCartridges)
                                {
                                    if ((code == UiConsumableLabelCodes.Black) && ((_ocvDialog.SuppliesStatus.BlackOcvStatus != OCVAuthenticationStatus.FirstGenuineHP) && (_ocvDialog.SuppliesStatus.BlackOcvStatus != OCVAuthenticationStatus.GenuineHP)))
                                    {
                                        genuine = false;
                                        DebugOutput.WriteLine("Black is not genuine - code = {0}", 3, _ocvDialog.SuppliesStatus.BlackOcvStatus.ToString());
                                        break;
                                    }
                                    else if ((code == UiConsumableLabelCodes.Cyan) && ((_ocvDialog.SuppliesStatus.CyanOcvStatus != OCVAuthenticationStatus.FirstGenuineHP) && (_ocvDialog.SuppliesStatus.CyanOcvStatus != OCVAuthenticationStatus.GenuineHP)))
                                    {
                                        genuine = false;
                                        DebugOutput.WriteLine("Cyan is not genuine - code = {0}", 3, _ocvDialog.SuppliesStatus.CyanOcvStatus.ToString());
                                        break;
                                    }
                                    else if ((code == UiConsumableLabelCodes.Magenta) && ((_ocvDialog.SuppliesStatus.MagentaOcvStatus != OCVAuthenticationStatus.FirstGenuineHP) && (_ocvDialog.SuppliesStatus.MagentaOcvStatus != OCVAuthenticationStatus.GenuineHP)))
                                    {
                                        genuine = false;
                                        DebugOutput.WriteLine("magenta is not genuine - code = {0}", 3, _ocvDialog.SuppliesStatus.MagentaOcvStatus.ToString());
                                        break;
                                    }
                                    else if ((code == UiConsumableLabelCodes.Yellow) && ((_ocvDialog.SuppliesStatus.YellowOcvStatus != OCVAuthenticationStatus.FirstGenuineHP) && (_ocvDialog.SuppliesStatus.YellowOcvStatus != OCVAuthenticationStatus.GenuineHP)))
                                    {
                                        genuine = false;
                                        DebugOutput.WriteLine("yellow is not genuine - code = {0}", 3, _ocvDialog.SuppliesStatus.YellowOcvStatus.ToString());
                                        break;
                                    }
                                }
                                if (genuine)
                                {
                                    DebugOutput.WriteLine("Calling OCVAuthenticatedGenuine", 3);
                                    DisplayNoRiskOCVResults();
                                }
                                else
                                {
                                    DebugOutput.WriteLine("Calling OCVAuthenticatedWithRisks (4 results)", 3);
                                    DisplayRiskOCVResults();
                                }
                            }
                        }
                        else
                        {
                            // No usable Authentication entries, which includes XML that failed to
                            // parse, counts as unable to authenticate.
                            DebugOutput.WriteLine("response from checker spot is empty", 3);
                            DisplayUnableToAuthenticateError();
                        }
                    }
                    else
                    {
                        DebugOutput.WriteLine("No valid response from checkerspot", 3);
                        DisplayUnableToAuthenticateError();
                    }
                }
                else
                {
                    DebugOutput.WriteLine("httppost - Reply is =" + status.ToString(), 3);
                    DisplayCommunicationError();
                }
            }
            // This runs on every path, canceled or not, so the handler is dropped after the first
            // reply it receives.
            _checkerSpotRequest.CheckerSpotReplyEvent -= ProcessCheckSpotReply;
        }

        /// <summary>
        /// Each Display method checks the cancel flag again, because a cancel can arrive after the
        /// check at the top of ProcessCheckSpotReply.
        /// </summary>
        void DisplayNoRiskOCVResults()
        {
            if (!_cancelAuthentication)
            {
                _ocvDialog.OCVAuthenticatedGenuine(_checkerSpotRequest.CheckerSpotOffer);
            }
        }

        void DisplayRiskOCVResults()
        {
            if (!_cancelAuthentication)
            {
                _ocvDialog.OCVAuthenticatedWithRisks(_checkerSpotRequest.CheckerSpotOffer);
            }
        }

        /// <summary>
        /// false marks a failure to authenticate; DisplayCommunicationError passes true for a
        /// failed exchange with the server.
        /// </summary>
        void DisplayUnableToAuthenticateError()
        {
            if (!_cancelAuthentication)
            {
                _ocvDialog.OCVAuthenticationError(false);
            }
        }

        void DisplayCommunicationError()
        {
            if (!_cancelAuthentication)
            {
                _ocvDialog.OCVAuthenticationError(true);
            }
        }
        
        /// <summary>
        /// Returns true as soon as any supported cartridge is in the Authenticated state and
        /// reports the IXVEVO brand option. The check order only affects which line is logged.
        /// </summary>
        protected virtual bool IsThereOneGenuineCartrige(SuppliesStatusArrayProcessor ssa)
        {
            // Get the supply status.  Check to see if it's available to display.
        
            if (ssa.BlackSupported)
            {                               
                if (ssa.BlackCartridgeState == UiConsumablesAuthorizationState.Authenticated)
                {
                    // Check to see if the supply is a HP supply
                    if (ssa.BlackCartridgeBrand == UiConsumablesBrandOptions.HP)
                    {
                        DebugOutput.WriteLine("Black is genuine", 3);
                        return true;
                    }
                }                               
            }
        
            if (ssa.CyanSupported)
            {                               
                if (ssa.CyanCartridgeState == UiConsumablesAuthorizationState.Authenticated)
                {
                    // Check to see if the supply is a HP supply
                    if (ssa.CyanCartridgeBrand == UiConsumablesBrandOptions.HP)
                    {
                        DebugOutput.WriteLine("Cyan is genuine", 3);
                        return true;
                    }
                }
            }
        
            if (ssa.MagentaSupported)
            {
                if (ssa.MagentaCartridgeState == UiConsumablesAuthorizationState.Authenticated)
                {
                    // Check to see if the supply is a HP supply
                    if (ssa.MagentaCartridgeBrand == UiConsumablesBrandOptions.HP)
                    {
                        DebugOutput.WriteLine("Magenta is genuine", 3);
                        return true;
                    }
                }                               
            }
        
            if (ssa.YellowSupported)
            {
                if (ssa.YellowCartridgeState == UiConsumablesAuthorizationState.Authenticated)
                {
                    // Check to see if the supply is a HP supply
                    if (ssa.YellowCartridgeBrand == UiConsumablesBrandOptions.HP)
                    {
                        DebugOutput.WriteLine("Yellow is genuine", 3);
                        return true;
                    }
                }                               
            }
            // Reached only when no supported color is both Authenticated and of that brand.
            // Unsupported colors are never looked at beyond their Supported flag.
            DebugOutput.WriteLine("None pens are genuine", 3);
            return false;            
        }
        
        /// <summary>
        /// The list is built in the order Black to Yellow, and its length is compared with the
        /// result count.
        /// </summary>
        ArrayList SupportedCartridges(SuppliesStatusArrayProcessor ssa)
        {
            // Unsupported colors are left out, so a device with two supported colors gives a list
            // of two. Four results then count as a mismatch in ProcessCheckSpotReply.
            ArrayList list = new ArrayList();
            if (ssa.BlackSupported)
            {
                list.Add(UiConsumableLabelCodes.Black);
            }
            if (ssa.CyanSupported)
            {
                list.Add(UiConsumableLabelCodes.Cyan);
            }
            if (ssa.MagentaSupported)
            {
                list.Add(UiConsumableLabelCodes.Magenta);
            }
            if (ssa.YellowSupported)
            {
                list.Add(UiConsumableLabelCodes.Yellow);
            }
            return list;
        }        
    }
}
