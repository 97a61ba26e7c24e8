using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

using Microsoft.Win32;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPTools;
using Com.HP.HPXML.Mapper;
using Com.HP.HPXML;

namespace Com.HP.App.Alerts
{
	/// <summary>
	/// Summary description for LEDMXMLStateDevice.
	/// </summary>
	[Serializable]
	public class LEDMXMLStateDevice : StateDevice, IObjectPersistence, ISerializable
	{
        #region Member variables
		protected bool _isPrintingNow; //when the CheckForNotPrinting alarm is on, _isPrinting determines if the alarm will be stopped or not based on the device printer state.
		private bool _uiTestHarness; // when enabled, the app will open new popup alert after a ledmAlert is clicked no matter with the one was open before.
		private bool _firstRunOcv;  // this indicator determines only whether we try to get the data by sslit password or not, not count
        #endregion

        #region Public interface
		public LEDMXMLStateDevice(string Address, string Name, string Port, StateManager Parent)
			: base(Address, Name, Port, Parent)
		{
		}


        /// <summary>
        /// Initializes a new object by deserializing a previously stored object.  Note that
        /// this generally requires version-specific logic to handle cases when the version
        /// ID is different than the current version ID.
        /// </summary>
        protected LEDMXMLStateDevice(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Version version = (Version)info.GetValue("Version", Version.GetType());
            this._uiTestHarness = GetUITestHarness();

            // Only major.minor is compared, so any 1.0.x.x stream loads through the "1.0" case.
            switch (version.ToString(2))
            {
                case "1.0":
                    this._isPopup = (bool)info.GetValue("IsPopup", _isPopup.GetType());
                    this._isSystray = (bool)info.GetValue("IsSystray", _isSystray.GetType());
                    this._isSuppliesAlertsWarnings = (bool)info.GetValue("IsSuppliesAlertsWarnings", _isSuppliesAlertsWarnings.GetType());
                    this._isSuppliesAlertsErrors = (bool)info.GetValue("IsSuppliesAlertsErrors", _isSuppliesAlertsErrors.GetType());
                    this._isPrintingAlerts = (bool)info.GetValue("IsPrintingAlerts", _isPrintingAlerts.GetType());
                    this._alertSystemOn = (bool)info.GetValue("IsAlertSystemOn", _alertSystemOn.GetType());
                    this._isShowAlertsAnytime = (bool)info.GetValue("IsShowAlertsAnytime", _isShowAlertsAnytime.GetType());
                    // Snooze settings are not part of the stream. Every load restarts with a 60000
                    // ms interval and no snoozed alerts.
                    this._snoozeTimerInterval = 60000;
                    this._numberOfSnoozedAlerts = 0;
                    break;
                default:
                    string msg = string.Format("StateDevice: Version {0} is not supported.", version.ToString(2));
                    throw new SerializationException(msg);
            }
        }
		/// <summary>
		/// Property for the version of this class.
		/// 
		/// Versions:
		/// 1.0.0.0 - Initial version of LEDMXMLStateDevice. - 01/18/2011
		/// </summary>
		protected Version _version = new Version(1, 0, 0, 0);
		public override Version Version
		{
			get { return this._version; }
			set { this._version = value; }
		}

        #region Serialization

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These names must match the keys read in the deserializing constructor. Renaming one
            // breaks loading of saved settings.
            info.AddValue("Version", this.Version);
            info.AddValue("IsPopup", this._isPopup);
            info.AddValue("IsSystray", this._isSystray);
            info.AddValue("IsSuppliesAlertsWarnings", this._isSuppliesAlertsWarnings);
            info.AddValue("IsSuppliesAlertsErrors", this._isSuppliesAlertsErrors);
            info.AddValue("IsPrintingAlerts", this._isPrintingAlerts);
            info.AddValue("IsAlertSystemOn", this._alertSystemOn);
            info.AddValue("IsShowAlertsAnytime", this._isShowAlertsAnytime);
        }
        #endregion
		/// <summary>
		/// This function returns true if the Product is in UI-test harness mode
		/// </summary>
		/// <returns></returns>
		private bool GetUITestHarness()
		{
			//Get registry key and check if it exists			
			string uiMode = null;
			DebugOutput.WriteLine("GetUITestHarnessMode():LocalMachine key=SOFTWARE\\Velvito-Calmelix\\StatusAlerts\\LocalizationTest", 3);
			RegistryKey uiModeKey =
				Registry.LocalMachine.OpenSubKey("SOFTWARE\\Velvito-Calmelix\\StatusAlerts\\LocalizationTest");

			if (uiModeKey != null)
			{
				DebugOutput.WriteLine("GetUITestHarnessMode(): reg is not null", 3);
				object obj = uiModeKey.GetValue("UITestHarness");
				if (obj != null)
				{
					uiMode = obj.ToString();	//returns a string
					DebugOutput.WriteLine("GetUITestHarnessMode(): obj is not null - UITestHarness =" + uiMode, 3);
				}
				uiModeKey.Close();

				// Only the exact value "1" enables test-harness mode. The key or value being
				// absent means off.
				if (uiMode != null && uiMode == "1")
				{
					return true;
				}
			}
			return false;
		}
		#region Alert sequence methods
		/// <summary>
		/// Handles the alert notification events from the alert utilities.
		/// </summary>
		public override void BeginAlertsSequence(AlertTriggerMode triggerMode, bool calledByInstaller)
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) BeginAlertsSequence >>", 3, DevPort);
			DebugOutput.WriteLine("TriggerMode = {0}", 3, triggerMode.ToString());
			DebugOutput.WriteLine("     IsAlertSystemOn = " + AlertSystemOn, 3);
			DebugOutput.WriteLine("     IsShowAlertsAnytime = " + ShowAlertsAnytime, 3);
			DebugOutput.WriteLine("     IsPrintingAlerts = " + PrintingAlerts, 3);
			DebugOutput.WriteLine("     _isPrintingNow = " + _isPrintingNow, 3);

			// A print-job trigger marks the device as busy. Only CheckForNotPrinting clears that
			// flag.
			if (triggerMode == AlertTriggerMode.PrintJobInitiated)
				_isPrintingNow = true;

			XmlObjectManager xmlObjMgr = (XmlObjectManager)ClientDevice["XmlObjectManager"];
			if (xmlObjMgr.IsDeviceConnected)
			{
				LedmAlertsUiElementMapper alertMapper = (LedmAlertsUiElementMapper)xmlObjMgr.GetUiElementMapper("AlertsPageMapper");

				if (alertMapper != null)
				{						
					// When this is true, processing stops here. The sequence restarts from the
					// wait timer once CheckForValidSuppliesData succeeds, or is dropped after the
					// tick limit.
					if ((ContainsHPGenuineAndRetractingDoorOpenAlert(alertMapper)))
					{
						DebugOutput.WriteLine("Need to Wait for valid supplies data ", 3);

						//Wait till supplies data is available and call again
						StartWaitForValidSuppliesData(AlertTimerInterval);
						DebugOutput.WriteLine("BeginAlertsSequence  - getout ", 3);
						return;
					}

					AlertTableData[] alertTableData = alertMapper.AlertTable;
					if (alertTableData != null)
					{
						//Device is in an alert state. Process further.
						DebugOutput.WriteLine("LEDMXMLStateDevice({0}) BeginAlertsSequence :: Device is in an alert state. Process further.", 3, DevPort);
						//Process the alerts
						if (AlertSystemOn)
						{
							AlertProcessingTools apt = new AlertProcessingTools(alertMapper, ClientDevice);

							// Alerts are processed in three cases: print-time alerts are enabled
							// and a job is printing, show-anytime is enabled and a timer fired, or
							// a timer fired while printing. Otherwise only cartridge-protection
							// alerts are considered.
							if ((PrintingAlerts && _isPrintingNow) || (ShowAlertsAnytime && triggerMode == AlertTriggerMode.Timer) || (triggerMode == AlertTriggerMode.Timer && _isPrintingNow))
							{
								DebugOutput.WriteLine("LEDMXMLStateDevice({0}) BeginAlertsSequence :: Processing the Alert.", 3,DevPort);

								//Modify the Priority of Consumable missing alert
								if (!PrintingAlerts)
								{
									// When print-time alerts are disabled, the "PrinterError"
									// entry of the token list is modified.
									ModifyAlertTokenList(apt, "PrinterError");
								}

							
								if (ContainsHPGenuineAlerts(apt))
								{
									if (_ocvAlertTimerActive)
									{
										//do nothing - OCV is pending
										DebugOutput.WriteLine("Normal flow : ocv timer is  active", 3);
									
										//just remove all ocv alerts anyway
										RemoveAlerts(apt, true);
									}
									else
									{
										// Cartridge-protection alerts are deferred while the
										// installer calls this or a job is printing. The remaining
										// alerts still go on to be processed below.
										if (calledByInstaller || _isPrintingNow)
										{
											_firstRunOcv = true;
											// device is still printing
											DebugOutput.WriteLine("Normal flow : called by installer is {0} - _isPrinting is {1}", 3, 
												calledByInstaller, _isPrintingNow);
											ProcessOcvLater(apt, calledByInstaller);
										}
									}
								}
								

								// process all remaining alerts if any
								if (apt.ActualAlerts.Count > 0)
								{
									// process ocv alert now
									DebugOutput.WriteLine("Normal flow : process alerts", 3);
									SimplifiedProcessCurrentAlertsTreeInfo(apt);
								}
								apt = null;
							}
							else  // ocv only
							{
								if (ContainsHPGenuineAlerts(apt))
								{
									DebugOutput.WriteLine("OCV flow only", 3);
									if (_ocvAlertTimerActive)
									{
										//do nothing - OCV is pending
										DebugOutput.WriteLine("OCV flow only : ocv timer is  active - getout", 3);
										apt = null;
										return;
									}

									// This branch is reached without the main display conditions,
									// so only cartridge-protection alerts survive
									// RemoveAlerts(apt, false).
									if (calledByInstaller || _isPrintingNow)
									{
										_firstRunOcv = true;
										// device is still printing
										DebugOutput.WriteLine("OCV flow only : device is printing", 3);
										ProcessOcvLater(apt, calledByInstaller);
									}
									else
									{
										DebugOutput.WriteLine("OCV flow only : process only ocv alerts", 3);
										//remove all alerts except ocv
										RemoveAlerts(apt, false);
										// process the rest
										SimplifiedProcessCurrentAlertsTreeInfo(apt);
									}
								}
							}
						}
					}
					else
					{
						//No alerts present. We don't need to do anything.
						DebugOutput.WriteLine("LEDMXMLStateDevice({0}) BeginAlertsSequence - No Alerts present.", 3, DevPort);

						// if the alert tree is empty
						RetractAllAlerts();

						if (_listOfDisplayedAlerts != null)
							_listOfDisplayedAlerts.Clear();

						//After done with the alerts, we need to check periodically to see when 
						//the printer is done printing so that we may continue to process alerts.
					}
					// While printing, the device is polled until it becomes idle so that deferred
					// alerts can continue.
					if (_isPrintingNow)
						StartPollingDeviceForReady();
				}
			}
			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) BeginAlertsSequence <<", 3, DevPort);
		}

		/// <summary>
		/// Goes through a list of tokens and performs all of the alert handling.
		/// </summary>
        /// <param name="NewAlertList"></param>
		protected void SimplifiedProcessCurrentAlertsTreeInfo(AlertProcessingTools NewAlertList)
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice() SimplifiedProcessCurrentAlertsTreeInfo >>", 3);
			bool bOpenDoor = ContainsDoorOpenAlert(NewAlertList);

			//reboot scenario, check the snoozed alerts first
			RebootReactivationOfSnoozedAlerts(NewAlertList.ActualAlerts);

			CollapseSuppliesAlerts(NewAlertList.ActualAlerts);

			ArrayList NewShownAlerts = new ArrayList();

			AlertToken temp = null;

			string statusCodeValue;
			foreach (AlertToken t in NewAlertList.ActualAlerts)
			{
				if ((temp = IsAlertTokenInList(t, _listOfDisplayedAlerts)) == null)
				{
                    // A cartridge-protection popup is held back while any door-open alert is in
                    // the same batch.
                    if (this.CanAlertBeShown(t) && 
                        (t.ProductStatusAlertID != UiElementMapper.UiProductStatusAlertID.CartridgeProtection || !bOpenDoor))
                    {
						//if its not being displayed, add it and then display it
						DebugOutput.WriteLine("LEDMXMLStateDevice() SimplifiedProcessCurrentAlertsTreeInfo:  New Alert: " + (t.LedmErrorCode).ToString(), 3);
						
						if (t.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.CartridgeProtection)
						{
                                // The test acknowledgement's HTTP-style status decides the popup.
                                // "400" always shows it. "401" shows it only on the first pass
                                // after the cartridge-protection event, since that popup is the
                                // one that asks for the password.
                                statusCodeValue = SendInvalidLEDMTicket(t.SSAP);
                                if (statusCodeValue != null)
                                {
                                    if (statusCodeValue == "400")
                                    {
                                        t.LedmPopupAlert = (LEDMPopupAlert)CreateAlertInfoAndExecute(t);
                                    }
                                    else if (statusCodeValue == "401" && _firstRunOcv)
                                    {
                                        // this is the first run after ocv event - because this token will have 
                                        // 1) focus when displayed
                                        // 2) ask for secret to authenticate unlocking the device
                                        // it has to be the only one popup ever - the rest should have auto close
                                        t.LedmPopupAlert = (LEDMPopupAlert)CreateAlertInfoAndExecute(t);
                                    }
                                    
                                }
						}
						else
						{
							t.LedmPopupAlert = (LEDMPopupAlert)CreateAlertInfoAndExecute(t);
						}

						// Tokens whose popup was not created are left out of the shown list, so
						// they are considered new again on the next pass.
						if (t.LedmPopupAlert != null)
							NewShownAlerts.Add(t);
					}
					else
					{
						//token should not be shown, do not display
					}
				}
				else
				{
					NewShownAlerts.Add(temp);
				}
			}

			if (_listOfDisplayedAlerts != null && _listOfDisplayedAlerts.Count > 0)
			{
				foreach (AlertToken t in _listOfDisplayedAlerts)
				{
					if (IsAlertTokenInList(t, NewShownAlerts) == null)
					{
						// RetractAlert looks up the token by its index in _listOfDisplayedAlerts,
						// so this must run before the list is replaced below.
						RetractAlert(_listOfDisplayedAlerts.IndexOf(t));
					}
				}
			}

			if (NewShownAlerts != null)
			{
				if (_listOfDisplayedAlerts == null)
					_listOfDisplayedAlerts = new ArrayList();

				_listOfDisplayedAlerts.Clear();
				// The new list replaces the old one even when nothing is shown, so alerts whose
				// popups were just retracted are new again when they come back.
				_listOfDisplayedAlerts = NewShownAlerts;
			}

			DebugOutput.WriteLine("LEDMXMLStateDevice() SimplifiedProcessCurrentAlertsTreeInfo <<", 4);
		}
		private AlertToken IsAlertTokenInList(AlertToken alert, ArrayList alertList)
		{
			AlertToken theToken = null;
			if (alertList != null && alertList.Count > 0)
			{
				foreach (AlertToken t in alertList)
				{
					// Multi-colour tokens are matched with IsTheSameAlert. All others are matched
					// by the string form of their error code.
					if (t.MarkerColors != null && t.MarkerColors.Count > 1 && 
						t.IsTheSameAlert(alert))
					{
						theToken = t;
						break;
					}
					else if ((t.LedmErrorCode).ToString().Equals((alert.LedmErrorCode).ToString()))
					{
						theToken = t;
						break;
					}
				}
			}
			return theToken;
		}

		private static string FindLocation(AlertToken token)
		{
			string result = null;
			if (token != null && token.LedmErrorCode != null && 
				token.LedmErrorCode.alertDetails != null && 
				token.LedmErrorCode.alertDetails.Length > 0)
			{
				foreach (AlertTableData.UiAlertsDetails detail in token.LedmErrorCode.alertDetails)
				{
					if (detail._alertDetailsCategory == UiElementMapper.UiAlertDetailsCategory.Location)
					{
						result = detail._alertDetailsData.ToString();
						break;
					}
				}
			}
			return result;
		}
		#region Rewritten code for build 15.0F
		public override Form CreateAlertInfoAndExecute(AlertToken token)
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice() CreateAlertInfoAndExecute >>", 3);
			ViewProcessor vp = (ViewProcessor)ClientDevice["ViewProcessor"];
			StringFactory sf = vp.StringFactory;


			#region Set Data In AlertInfo
			token.AlertInfo.FriendlyName = ClientDevice.FriendlyName;
			token.AlertInfo.Id = 1;  //Not used.

			if (token.LedmErrorCode.productStatusAlertID == UiElementMapper.UiProductStatusAlertID.CartridgeProtection)
			{
				token.AlertInfo.ShortDescription = "";
				token.AlertInfo.LongDescription = "";
			}
			else
				if (token.MarkerColors != null && token.MarkerColors.Count > 1)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder("res_alertID_");
					sb.Append(token.ProductStatusAlertID.ToString()); //getting the alert ID
					sb.Append("_" + token.MarkerColors.Count);  //just append 2 or 3 or 4

					string test = sf.GetString(sb.ToString()); // getting the unformatted string

					ArrayList stringArray = new ArrayList();
					foreach (UiElementMapper.UiConsumableLabelCodes cl in token.MarkerColors)
					{
						stringArray.Add(sf.GetString("res_color_" + (cl).ToString())); // getting the clors
					}

					// The resource key ends with the colour count, so a token with two colours
					// reads "res_alertID_<id>_2" and its format string is filled with two
					// localized colour names through {0} and {1}.
					string temp = String.Format(test, (string[])stringArray.ToArray(typeof(string))); // merge the unformatted string and colors.
					if (!string.IsNullOrEmpty(temp))
					{
						char[] c = temp.ToCharArray();
						// Only the first character is raised, because a colour name placed at the
						// front of the sentence arrives in lower case.
						c[0] = Char.ToUpper(c[0]);
						temp = new string(c);
					}
					token.AlertInfo.ShortDescription = temp;
				}
				else
				{
					token.AlertInfo.ShortDescription = token.StatusMessages[0];
					token.AlertInfo.LongDescription = token.StatusMessages[1];
				}

			token.AlertInfo.DetailConditionBody = token.DetailConditionBody;
			token.AlertInfo.ConsumableEstimatedPagesSupported = token.ConsumableEstimatedPagesSupported;

			token.AlertInfo.LedmSeverity = token.LedmSeverity;

			token.AlertInfo.IsSupplyAlert = token.IsSupplyAlert;  //Used for the orderSuppliesURL

			token.AlertInfo.DevAddress = DevPort; //Device IP Address
			token.AlertInfo.DevModel = ClientDevice.ModelName; //Device Model Name
			
			#endregion

			#region Retrieve some common data

			token.AlertInfo.AlertURLText = sf.GetString("res_Alert_Settings");
			token.AlertInfo.AlertURL = sf.GetString("res_Alert_Settings");

			token.AlertInfo.HelpURL = token.HelpLinkCode;
			token.AlertInfo.HelpURLText = token.HelpLinkCode;
			token.AlertInfo.HelpLocation = FindLocation(token);

			#endregion

			#region New methods
			Bitmap tempBm = null;
			switch (token.AlertInfo.LedmSeverity)
			{
				case UiElementMapper.UiAlertSeverity.Information:
					tempBm = Bitmap.FromHicon(SystemIcons.Information.Handle);
					break;
				case UiElementMapper.UiAlertSeverity.Error:
					tempBm = Bitmap.FromHicon(SystemIcons.Error.Handle);
					break;
				case UiElementMapper.UiAlertSeverity.Warning:
					tempBm = Bitmap.FromHicon(SystemIcons.Exclamation.Handle);
					break;
			}

			//check for fraud link
			if (token.FraudLinkPresent)
			{
				token.AlertInfo.FraudInfoURLText = sf.GetString("res_Fraud_Information");
				token.AlertInfo.FraudInfoURL = (string)this.ClientDevice["suppliesFraudInfoURL"];
			}

			string orderText = sf.GetString("res_508_supplies_ordering");
			token.AlertInfo.OrderSuppliesURLText = orderText;
			token.AlertInfo.OrderSuppliesURL = (string)this.ClientDevice["directIESOLink"];
			
			if(token.SuppliesStatusLinkPresent)
			{
			string suppliesText = sf.GetString("res_Supplies_Status");
			token.AlertInfo.SuppliesStatusURL = "SuppliesStatus";
			token.AlertInfo.SuppliesStatusURLText = suppliesText;
			}

			if(token.ReturnAndRecyclingLinkPresent)
			{
				token.AlertInfo.ReturnAndRecyclingURLText = sf.GetString("res_Recycle_Alert_Link_Text");
				token.AlertInfo.ReturnAndRecyclingURL = (string)this.ClientDevice["suppliesReturnAndRecyclingURL"];
			}
			if (token.SuppliesOffersLinkPresent)
			{
				token.AlertInfo.ShowSuppliesOffersLink = true;
			}
			Image tempImage = null;
			bool show = false;
			bool canclose = false;
			bool customImage = false;

			//grab device image
			if (token.DynamicPicture == null || token.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.CartridgeProtection)
			{
				string dpa = (string)this.ClientDevice["DefaultAlertPicture"];
				if (dpa != null)
					tempImage = GetDeviceImage(dpa);
				else
				{
					string iconUrl = (string)this.ClientDevice["iconURL"];
					// Only the file name after the last '/' is used. For example,
					// ".../img/dev.png" gives "dev.png". With no '/', the index becomes 0 and the
					// whole string is kept.
					int index = iconUrl.LastIndexOf('/'); //last occurrence of '/'
					index++;
					string t = iconUrl.Substring(index);
					tempImage = GetDeviceImage(t);
				}
			}
			else
			{
				customImage = true;			//Custom image is being used
				tempImage = GetDeviceImage(token.DynamicPicture);
			}

			LEDMPopupAlert anAlert = null;
			try
			{
				if (token.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.CartridgeProtection)
				{
					// only open popup if the IB App is not installed
					if (!IsIBAppInstalled())
					{
						anAlert = new LEDMPopupAlertOCV(token.AlertInfo, tempImage, customImage, tempBm, ClientDevice, token.SSAP);		
					}
				}
				else
				{
					anAlert = new LEDMPopupAlertCL20(token.AlertInfo, tempImage, customImage, tempBm, ClientDevice, token.SSAP);
				}
			}
			catch (Exception e)
			{
				DebugOutput.WriteLine("Fail create ledmPopup - Error = " + e.Message, 3);
			}

			//Check if the alert is allowed to show the popup.
			if (anAlert != null)
			{
				if (_uiTestHarness)
				{
					// In test-harness mode the popup is modal and no callback is attached, so
					// snooze and acknowledgement handling never run for it.
					anAlert.ShowDialog();
				}
				else
				{
					anAlert.PopupCallBackEvent += new PopupCallBackHandler(NewPopup_PopupCallBackEvent);
					if (Popup && !token.AlertInfo.Repopup)
					{
						show = true;
						// Setting TopMost for the Show call brings the popup in front of other
						// windows. Clearing it afterwards lets other windows cover it again.
						anAlert.TopMost = true;
						anAlert.Show();
						anAlert.TopMost = false;
						anAlert.Activate();
					}
				}
			}
			// With tray alerts enabled the token counts as shown even when no popup window opened.
			if (Systray && !token.AlertInfo.Repopup)
			{
				canclose = true;
			}

			//for closing the alert
			if (canclose)
				token.IsShowing = token.HaveShown = true;
			else
				token.IsShowing = token.HaveShown = show;
			#endregion
			DebugOutput.WriteLine("LEDMXMLStateDevice() CreateAlertInfoAndExecute <<", 3);
			return anAlert;
		}
		#endregion

		private void NewPopup_PopupCallBackEvent(object sender, EventArgs args)
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice() newPopup_PopupCallBackEvent >>", 3);
			LEDMPopupAlert anAlert = (LEDMPopupAlert)sender;
            
            if (anAlert.AlertCallbackState == AlertState.ocvAuthenticate)
            {
                string statusCodeValue = SendInvalidLEDMTicket(((LEDMPopupAlertOCV)anAlert).SuppliesStatus);
                if (statusCodeValue != null)
                {

                    // _firstRunOcv is cleared before the password dialog, so only one popup per
                    // cartridge-protection event prompts for the password.
                    if (statusCodeValue == "401" && _firstRunOcv)
                    {
                        _firstRunOcv = false;
                        XmlObjectManager xom = (XmlObjectManager)this.ClientDevice["XmlObjectManager"];

                        using (PasswordForm pwdForm = new PasswordForm(ClientDevice))
                        {
                            pwdForm.Password = xom.Password;
                            if(pwdForm.ShowDialog() == DialogResult.OK)
                            {
                                xom.Password = pwdForm.Password;
                                if (xom.Password != null)
                                {
                                    // agent will perform unlock device on a background thread to 
                                    // give our application a bit of time to proceed with all display object before perform that lengthy and sometime deadly operation
                                    OcvAgent agent = new OcvAgent((LEDMPopupAlertOCV)anAlert, this.ClientDevice);
                                    // OcvAgent takes over the unlock once a password has been
                                    // stored. Cancelling the dialog closes the popup instead.
                                    agent.ProcessAuthentication(null, null);
                                }
                            }
                            else
                            {
                                anAlert.Close();
                            }
                        }
                    }
                    else
                        // still waiting for a go ahead -  
                        if (statusCodeValue == "400")
                        {
                            OcvAgent agent = new OcvAgent((LEDMPopupAlertOCV)anAlert, this.ClientDevice);
                            agent.ProcessAuthentication(null, null);
                        }
                }

                // The flag is cleared on every authenticate callback, whether or not a password
                // was entered.
                if (_firstRunOcv)
                {
                    // regardless of the result - if the password is not given at this time
                    // this popup will be the only one to ask for the password only 
                    _firstRunOcv = false;

                }
            }
            else
            {
                if (_firstRunOcv)
                {
                    // regardless of the result - if the password is not given at this time
                    // this popup will be the only one to ask for the password only 
                    _firstRunOcv = false;
                    
                }

                //Did the user ack the alert by pressing okay? If they did, send a command to the printer
                //to indicated that the OCV alert has been cleared.
                if (anAlert.AlertCallbackState == AlertState.ocvAcknowledge)
                {
                    AcknowledgeCartridgeInsertion(((LEDMPopupAlertOCV)anAlert).SuppliesStatus);
                }

                try
                {
                    ArrayList shownAlertsToBeRemoved = new ArrayList();

                    foreach (AlertToken t in _listOfDisplayedAlerts)
                    {
                        if (t.LedmPopupAlert == anAlert)
                        {
                            UiElementMapper.UiAlertSeverity severity = t.LedmSeverity;
                            if (severity.Equals(UiElementMapper.UiAlertSeverity.Warning) || severity.Equals(UiElementMapper.UiAlertSeverity.Error))
                            {

                                int index = anAlert.SnoozeDelayTime();

                                if (-1 != index)
                                {
                                    //-1 means the user didn't want to snooze it
                                    t.AlertInfo.TimeSpanTillShow = new TimeSpan(index, 0, 0);//these are in the form; #hours, #minutes, #seconds
                                    t.AlertInfo.SpecificTimeToShow = DateTime.Now;
                                    t.AlertInfo.SpecificTimeToShow = t.AlertInfo.SpecificTimeToShow.Add(t.AlertInfo.TimeSpanTillShow);
                                    t.AlertInfo.Repopup = true;

                                    _numberOfSnoozedAlerts += 1; //increase the number of snoozed alerts

                                    /*We only plan to snooze alerts which are warnings or errors
                                     * this is perhaps not entirely compliant, as we could possibly find a status errors that we wish to snooze at a later time
                                     * However, this seems to be in compliance with UIE.
                                     * */
                                    if (t.MarkerColors != null && t.MarkerColors.Count > 1)
                                    {
                                        foreach (UiElementMapper.UiConsumableLabelCodes cl in t.MarkerColors)
                                        {
                                            
                                            //if this is a consumable alert, this will replace the AlertDetailsData
                                            AlertTableData.UiAlertsDetails details = null;
                                            AlertTableData colorAlertTableData = null;
                                            
                                            // A per-colour snooze record is stored only when the
                                            // first detail has data. That record is rebuilt with
                                            // the colour as its detail data, so each colour can
                                            // come back on its own.
                                            if (t.LedmErrorCode.alertDetails[0]._alertDetailsData != null)
                                            {
                                                // this is consumable alert - we need to create new alert based on color
                                                details = new AlertTableData.UiAlertsDetails();
                                                details._alertDetailsCategory = t.LedmErrorCode.alertDetails[0]._alertDetailsCategory;
                                                details._alertDetailsData = cl;
                                                colorAlertTableData = new AlertTableData(t.LedmErrorCode.productStatusAlertID,
                                                    t.LedmErrorCode.alertSeverity, details, t.LedmErrorCode.Priority);

                                                _parent.AddSnoozedLEDMAlert(DevPort, t.AlertInfo.SpecificTimeToShow,
                                                    t.AlertInfo.TimeSpanTillShow,
                                                    colorAlertTableData);
                                            }

                                        }

                                    }
                                    else
                                    {
                                        _parent.AddSnoozedLEDMAlert(DevPort, t.AlertInfo.SpecificTimeToShow,
                                            t.AlertInfo.TimeSpanTillShow,
                                            t.LedmErrorCode);
                                    }
                                    // Snoozed alerts are persisted here so they can be reactivated
                                    // after a restart by RebootReactivationOfSnoozedAlerts.
                                    Parent.StoreSnoozedAlerts(); //store the snoozed alerts!
                                    
                                    //just in case we aren't using the AlertTimer (ie, the printer hasn't sent any alert xml, and we're snoozing the registered alert.
                                    CreateSnoozeTimer(); //create the snooze timer. it will only actually create the timer if it is null.

                                    DebugOutput.WriteLine("LEDMXMLStateDevice() PopupCallBackEvent :: User opted in with the snooze function for {0} hours.", 3, index);
                                }
                                else
                                {
                                    DebugOutput.WriteLine("LEDMXMLStateDevice() PopupCallBackEvent :: User declined snooze function, or something failed.", 3);
                                }
                            }
                            else
                            {
                                //an alert that we don't wish to show anytime.
                                shownAlertsToBeRemoved.Add(t);
                            }
                        }
                    }

                    foreach (AlertToken t in shownAlertsToBeRemoved)
                    {
                        // Tokens are removed after the loop because _listOfDisplayedAlerts cannot
                        // change while it is being enumerated.
                        _listOfDisplayedAlerts.Remove(t);
                    }
                }
                catch (Exception e)
                {
                    // Catch because the enumeration in foreach sometimes fails
                    DebugOutput.WriteLine("LEDMXMLStateDevice() newPopup_PopupCallBackEvent - Exception caught: " + e.Message, 3);
                }
            }
			DebugOutput.WriteLine("LEDMXMLStateDevice() newPopup_PopupCallBackEvent <<", 3);
		}
		protected override void RetractAlert(int AlertID)
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice() RetractAlert >>", 3);
			AlertToken t = (AlertToken)_listOfDisplayedAlerts[AlertID];
			//Close the window if there is one
			if (t.IsShowing && t.LedmPopupAlert != null)
			{
				t.LedmPopupAlert.PopupCallBackEvent -= new PopupCallBackHandler(NewPopup_PopupCallBackEvent);
				t.LedmPopupAlert.Close();
				t.IsShowing = false;
			}
			DebugOutput.WriteLine("LEDMXMLStateDevice() RetractAlert <<", 3);
		}
		public override void OnAlertTimerTick(object sender, EventArgs e)
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) OnAlertTimerTick >>", 3, DevPort);
           
			// For either testing the debug version, or
			// Programming against perhaps a faulty printer device.
			//
			// This method will run for any reason.
			AppUtilities.RefreshMemory();

			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) OnAlertTimerTick <<", 4, DevPort);
		}

		#region Cross App Alerts operations

		protected AlertTableData[] CheckPrinterAlertState()
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) CheckPrinterAlertState >>", 3, DevPort);
			AlertTableData[] originalAlertTable = null;
			try
			{
				XmlObjectManager om = (XmlObjectManager)ClientDevice["XmlObjectManager"];

				if (om.IsDeviceConnected)
				{
					LedmAlertsUiElementMapper alertMapper = (LedmAlertsUiElementMapper)om.GetUiElementMapper("AlertsPageMapper");

					DebugOutput.WriteLine("LEDMXMLStateDevice({0}) CheckPrinterAlertState :: Getting Alert Table Data for processing from the device.", 3, DevPort);
					AlertTableData[] alertTableData = alertMapper.AlertTable;
					if (alertTableData != null && alertTableData.Length > 0)
					{
						//backup original alerts
						originalAlertTable = alertTableData;
					}
				}
			}
			catch(Exception ex)
			{
				DebugOutput.WriteLine("LEDMXMLStateDevice({0}) CheckPrinterAlertState exception: {1}", 3, DevPort, ex.Message);
			}
			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) CheckPrinterAlertState <<", 3, DevPort);
			return originalAlertTable;
		}
		#endregion


		#region Alert timer tick events
		/// <summary>
		/// Timer event that will call SimplifiedProcessCurrentAlertsTreeInfo once our specified timeout is reached.
		/// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void BeginAlertSequenceAfterValidSuppliesData(object sender, EventArgs e)
		{

			AlertWaitTimerCount += 1;

			DebugOutput.WriteLine("BeginAlertSequenceAfterValidSuppliesData >>",3);
			DebugOutput.WriteLine("AlertWaitTimerCount = {0}", 3, AlertWaitTimerCount.ToString());
			// Waiting gives up after 30 ticks, which is 30 times the interval passed to
			// StartWaitForValidSuppliesData.
			if (AlertWaitTimerCount < 30)
			{
				DebugOutput.WriteLine("Wait timer is called",3);
				if (CheckForValidSuppliesData())
				{
					DebugOutput.WriteLine("Device is ready - Call Begin Alert sequence again", 3);
					//bingo - turn off the wait
					StopWaitingForValidSuppliesData();
					this.BeginAlertsSequence(AlertTriggerMode.EventInitiated, false);

				}


			}
			else
			{
				DebugOutput.WriteLine("Stop Waiting For Valid SuppliesData - time out has reached", 3);
				StopWaitingForValidSuppliesData();
			}
		
			DebugOutput.WriteLine("BeginAlertSequenceAfterValidSuppliesData <<", 3);

		}

		private void BeginAlertSequenceAfterDonePrinting(object sender, EventArgs e)
		{
			DebugOutput.WriteLine("BeginAlertSequenceAfterDonePrinting >>",3);
			this._ocvAlertTimerCount++;
			// With the 10000 ms interval used by ProcessOcvLater and WaitForPrintingCompleted, 120
			// ticks caps the wait at about 20 minutes even if the printing flag never clears.
			if (!_isPrintingNow || this._ocvAlertTimerCount > 120)
			{
				//stop the polling tiemr
				if (_ocvAlertTimer != null)
				{
					_ocvAlertTimer.Stop();
					_ocvAlertTimer.Tick -= new EventHandler(BeginAlertSequenceAfterDonePrinting);
					_ocvAlertTimer.Dispose();
					_ocvAlertTimerActive = false;
					_ocvAlertTimer = null;

                    // reset counter
					_ocvAlertTimerCount = 0;
				}
				DebugOutput.WriteLine("Trigger Begin alert sequence after done printing - count = {0}", 
					3, this._ocvAlertTimerCount);
				BeginAlertsSequence(AlertTriggerMode.EventInitiated, false);
			}
			DebugOutput.WriteLine("BeginAlertSequenceAfterDonePrinting <<", 3);
		}

		private void BeginAlertSequenceAfterWait(object sender, EventArgs e)
		{
			// turnoff the wait time
			DebugOutput.WriteLine("BeginAlertSequenceAfterWait >>", 3);

			if (_ocvAlertTimer != null)
			{
				_ocvAlertTimer.Stop();
				_ocvAlertTimer.Tick -= new EventHandler(BeginAlertSequenceAfterWait);
				_ocvAlertTimer.Dispose();
				_ocvAlertTimerActive = false;
				_ocvAlertTimer = null;
			}

			// If a job is still printing when the initial delay ends, waiting switches to polling
			// for the end of printing.
			if (!_isPrintingNow)
			{
				// device is no longer printing
				BeginAlertsSequence(AlertTriggerMode.EventInitiated, false);
			}
			else
			{
				// device is still printing
				WaitForPrintingCompleted();
			}

			DebugOutput.WriteLine("BeginAlertSequenceAfterWait <<", 3);			
		}
		#endregion Alert Timer events

		#region Alert stop/start
		private void TurnOnOcvWaitTimer(int waitInterval, bool waitForPrinting)
		{
			// While the timer is active, further calls are ignored. This keeps a second Tick
			// handler from being attached.
			if (!_ocvAlertTimerActive)
			{
				if (_ocvAlertTimer == null)
					_ocvAlertTimer = new Timer();

				_ocvAlertTimer.Interval = waitInterval;
				//initial counter
				_ocvAlertTimerCount = 0;
				if (!waitForPrinting)
				{
					_ocvAlertTimer.Tick += new EventHandler(BeginAlertSequenceAfterWait);
				}
				else
					_ocvAlertTimer.Tick +=new EventHandler(BeginAlertSequenceAfterDonePrinting);
				
				_ocvAlertTimerActive = true;
				_ocvAlertTimer.Start();
			}
		}

		private void TurnOffOcvWaitTimer()
		{
			if (_ocvAlertTimer != null)
			{
				_ocvAlertTimer.Stop();
				_ocvAlertTimer.Tick -= new EventHandler(BeginAlertSequenceAfterWait);
				_ocvAlertTimer.Dispose();
				_ocvAlertTimerActive = false;
				_ocvAlertTimer = null;
			}
		}
		private bool CheckForValidSuppliesData()
		{
			DebugOutput.WriteLine("CheckForValidSuppliesData >>", 3); 
			bool retVal = false;
			try
			{
				//don't do anything if we we're currently displaying something
				lock (this)
				{
					XmlObjectManager om = (XmlObjectManager)ClientDevice["XmlObjectManager"];
					if (om.IsDeviceConnected)
					{
						LedmAlertsUiElementMapper alertMapper = (LedmAlertsUiElementMapper)om.GetUiElementMapper("AlertsPageMapper");
						if (alertMapper != null)
						{
							AlertTableData[] alertTableData = alertMapper.AlertTable;
							if (alertTableData != null)
							{
								AlertProcessingTools apt = new AlertProcessingTools(alertMapper, ClientDevice);
								if (apt != null)
								{
									foreach (AlertToken t in apt.ActualAlerts)
									{
										// Cartridge life values are parsed as hexadecimal, so "0A"
										// reads as 10. Supplies data counts as valid only when all
										// four values are non-zero. A value that is not hex
										// throws, the exception is caught below, and the method
										// returns false.
										if (t.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.CartridgeProtection &&
											t.ContainsOneGenuineCartridge() &&
											((Convert.ToInt32(t.SSAP.BlackCartridgeLife, 16) != 0) &&
											(Convert.ToInt32(t.SSAP.CyanCartridgeLife, 16) != 0) &&
											(Convert.ToInt32(t.SSAP.MagentaCartridgeLife, 16) != 0) &&
											(Convert.ToInt32(t.SSAP.YellowCartridgeLife, 16) != 0)))									
										{
											retVal = true;
											// found  - terminate
											break;
										}

									}
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				DebugOutput.WriteLine("LEDMXMLStateDevice:CheckForValidSuppliesData(), Exception: {0}", 3, e.Message);

			}
			DebugOutput.WriteLine("LEDMXMLStateDevice:CheckForValidSuppliesData() - return {0}", 3, retVal);
			return retVal;
		}
		private void CheckForNotPrinting(object sender, EventArgs e)
		{
			try
			{

				//don't do anything if we we're currently displaying something
				lock (this)
				{
					bool isprinting = false;
					XmlObjectManager om = (XmlObjectManager)ClientDevice["XmlObjectManager"];

					if (om.IsDeviceConnected)
					{
						LedmAlertsUiElementMapper alertMapper = (LedmAlertsUiElementMapper)om.GetUiElementMapper("AlertsPageMapper");

						if (alertMapper != null)
						{
							if (alertMapper.StatusMessages != null)
							{
								foreach (UiElementMapper.UiStatusCategory cat in alertMapper.StatusMessages)
								{
									if (cat == UiElementMapper.UiStatusCategory.Processing ||
										cat == UiElementMapper.UiStatusCategory.PrintingPageDirect)
									{
										isprinting = true;
										break;
									}
									else
									{
										isprinting = false;
									}
								}
							}
						}
						else
						{
							DebugOutput.WriteLine("LEDMXMLStateDevice({0}) CheckForNotPrinting...  alertMapper object is null, so we'll stop the alerts timer...", 3, DevPort);
							isprinting = false;
						}
					}
					else
					{
						DebugOutput.WriteLine("LEDMXMLStateDevice({0}) CheckForNotPrinting...  Device disconnected, so we'll stop the alerts timer...", 3, DevPort);
						isprinting = false;
					}

					// Clearing _isPrintingNow is what lets the deferred cartridge-protection
					// timers resume the alert sequence.
					if (!isprinting)
					{
						StopPollingDeviceForReady();
						DebugOutput.WriteLine("LEDMXMLStateDevice({0}) CheckForNotPrinting...  Device is done printing, Turn off printing flag and stop polling for device ready...", 3, DevPort);
						_isPrintingNow = false;
					}
				}
			}
		
			catch (Exception ex)
			{			
				DebugOutput.WriteLine("LEDMXMLStateDevice({0}) CheckForNotPrinting, Exception: {0}", 3, ex.Message);
			}
			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) CheckForNotPrinting..Printing flag is {1}", 3, DevPort, this._isPrintingNow);
		}
		private void StartPollingDeviceForReady()
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) StartPollingDeviceForReady >>", 3, DevPort);
			
			// Only one polling timer exists at a time. It is cleared in StopPollingDeviceForReady
			// once the device is no longer printing.
			if (AlertTimerActive)
			{
				DebugOutput.WriteLine("LEDMXMLStateDevice({0}) StartPollingDeviceForReady :: Alert Timer is already activated.", 3, DevPort);
			}
			else
			{
				DebugOutput.WriteLine("LEDMXMLStateDevice({0}) StartPollingDeviceForReady :: Creating Alert Timer ...", 3, DevPort);
				AlertTimer = new Timer();
				AlertTimer.Tick += new EventHandler(CheckForNotPrinting);
				AlertTimer.Interval = AlertTimerInterval;
				AlertTimer.Start();
				AlertTimerActive = true;
			}

			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) StartPollingDeviceForReady <<", 3, DevPort);
		}

		private void StartWaitForDonePrinting(int waitInterval)
		{
			DebugOutput.WriteLine("StartWaitForDonePrinting - Wait interval = {0}>>", 3, waitInterval.ToString());
			if (_ocvAlertTimer == null )
				_ocvAlertTimer = new Timer();

			// The handler is detached before it is attached again, so repeated calls leave exactly
			// one handler on the timer.
			if (_ocvAlertTimer.Enabled)
			{
				_ocvAlertTimer.Stop();
				_ocvAlertTimer.Tick -= new EventHandler(BeginAlertSequenceAfterDonePrinting);
				_ocvAlertTimer.Interval = 0;
			}
			
			_ocvAlertTimer.Tick += new EventHandler(BeginAlertSequenceAfterDonePrinting);
			_ocvAlertTimer.Interval = waitInterval; 
			_ocvAlertTimer.Start();
			DebugOutput.WriteLine("StartWaitForDonePrinting <<", 3);
			
		}
		private void StartWaitForValidSuppliesData(int waitInterval)
		{
			DebugOutput.WriteLine("StartWaitForValidSuppliesData - Wait interval = {0}>>", 3, waitInterval.ToString());
			if (AlertWaitTimer == null )
				AlertWaitTimer = new Timer();

			if (AlertWaitTimer.Enabled)
			{
				AlertWaitTimer.Stop();
				AlertWaitTimer.Tick -= new EventHandler(BeginAlertSequenceAfterValidSuppliesData);
				AlertWaitTimer.Interval = 0;
			}

			// The tick count restarts with each new wait, so the 30-tick limit applies per wait.
			AlertWaitTimerCount = 0;

			AlertWaitTimer.Tick += new EventHandler(BeginAlertSequenceAfterValidSuppliesData);
			AlertWaitTimer.Interval = waitInterval; 
			AlertWaitTimer.Start();
			DebugOutput.WriteLine("StartWaitForValidSuppliesData <<", 3);
			
		}

		private void StopWaitingForValidSuppliesData()
		{
			if (AlertWaitTimer != null)
			{
				AlertWaitTimer.Stop();
				AlertWaitTimer.Tick -= new EventHandler(BeginAlertSequenceAfterValidSuppliesData);
				AlertWaitTimer.Dispose();
				AlertWaitTimerCount = 0;
				AlertWaitTimer = null;
			}
		}
		private void StopPollingDeviceForReady()
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) StopPollingDeviceForReady >>", 3, DevPort);
			
			if (!AlertTimerActive)
			{
				DebugOutput.WriteLine("LEDMXMLStateDevice({0}) StopPollingDeviceForReady :: Alert Timer is already deactivated.", 3, DevPort);
			}
			else if (AlertTimer != null)
			{
				DebugOutput.WriteLine("LEDMXMLStateDevice({0}) StopPollingDeviceForReady :: Deactivating Alert Timer ...", 3, DevPort);
				AlertTimer.Stop();
				AlertTimer.Tick -= new EventHandler(CheckForNotPrinting);
				AlertTimer.Dispose();
				AlertTimer = null;
				AlertTimerActive = false;
			}
			else
			{
				//Should never fire. 
				DebugOutput.WriteLine("LEDMXMLStateDevice({0}) StopPollingDeviceForReady :: The timer doesn't exist. We just tried to dispose of it again.", 3, DevPort);
				AlertTimerActive = false;
			}

			DebugOutput.WriteLine("LEDMXMLStateDevice({0}) StopPollingDeviceForReady <<", 3, DevPort);
		}

		#endregion

		#region Acknowledging OCV alerts
		/// <summary>
		/// Sends the CIU acknowledgement command to the device. We call this after popping up the alert.
		/// </summary>
        /// <param name="SSAP"></param>
		private void AcknowledgeCartridgeInsertion(SuppliesStatusArrayProcessor SSAP)
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice() AcknowledgeCartridgeInsertion >>", 3);
			XmlObjectManager om = (XmlObjectManager)ClientDevice["XmlObjectManager"];
			if (om.IsDeviceConnected)
			{
				OCVPageElementMapper mapper = (OCVPageElementMapper)om.GetNewSettableUiElementMapper("OCVPageElementMapper");
				if (mapper != null)
				{
					// Unlike SendInvalidLEDMTicket, every qualifying colour is acknowledged here,
					// each with false.
					if (SSAP.BlackSupported && SSAP.BlackAlertAcknowlegementForGenuineHP)
					{
						string result = mapper.BlackCartridgeInsertAcknowledge(false);
						DebugOutput.WriteLine("LEDMXMLStateDevice() AcknowledgeCartridgeInsertion Ack Black - result ="+ result, 3);
					}
					if (SSAP.CyanSupported && SSAP.CyanAlertAcknowlegementForGenuineHP)
					{
						string result = mapper.CyanCartridgeInsertAcknowledge(false);
						DebugOutput.WriteLine("LEDMXMLStateDevice() AcknowledgeCartridgeInsertion Ack Cyan - result ="+ result, 3);
					}
					if (SSAP.MagentaSupported && SSAP.MagentaAlertAcknowlegementForGenuineHP)
					{
						string result = mapper.MagentaCartridgeInsertAcknowledge(false);
						DebugOutput.WriteLine("LEDMXMLStateDevice() AcknowledgeCartridgeInsertion Ack Magenta - result ="+ result, 3);
					}
					if (SSAP.YellowSupported && SSAP.YellowAlertAcknowlegementForGenuineHP)
					{
						string result = mapper.YellowCartridgeInsertAcknowledge(false);
						DebugOutput.WriteLine("LEDMXMLStateDevice() AcknowledgeCartridgeInsertion Ack Yellow - result ="+ result, 3);
					}
				}
			}
			DebugOutput.WriteLine("LEDMXMLStateDevice() AcknowledgeCartridgeInsertion <<", 3);
		}

		/// <summary>
		/// Determines if the IB App is installed
		/// </summary>
		/// <returns></returns>
		private bool IsIBAppInstalled()
		{
			// Only the existence of the key is tested. Its values are not read.
			RegistryKey tonerKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Control\\HP Toner Cartridge Authentication");

			if (tonerKey != null)
			{
				tonerKey.Close();
				return true;
			}
			return false;
		}
		#endregion
		#region Utilities
		private bool ContainsDoorOpenAlert(AlertProcessingTools NewAlertList)
		{
			bool openDoor = false;
			foreach (AlertToken t in NewAlertList.ActualAlerts)
			{
				if (t.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.DOOR_OPEN)
				{
					openDoor = true;
					break;
				}
			}
			return openDoor;
		}
		private bool ContainsHPGenuineAlerts(AlertProcessingTools apt)
		{
			bool retVal = false;
			if (apt != null)
			{
				foreach (AlertToken t in apt.ActualAlerts)
				{
					if (t.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.CartridgeProtection)
					{
						retVal = true;
						DebugOutput.WriteLine("contains hp genuine alerts", 3);
						
						break;
					}
				}
			}
			return retVal;

		}

		private void ProcessOcvLater(AlertProcessingTools apt, bool calledByInstaller)
		{
			DebugOutput.WriteLine("ProcessOcvLater >>", 3); 
			if (apt != null)
			{
				// remove the ocv alert(s) for now
				RemoveAlerts(apt, true);
			}

			if (calledByInstaller)
			{
				// turn on max timer
				DebugOutput.WriteLine("calledByInstaller - setup initial delay", 3);
				// 1200000 ms is 20 minutes. The "OcvAlertsDelay" preference replaces this value
				// when it can be read and cast to int.
				int OcvAlertsDelay = 1200000;	//default in milliseconds
				try
				{
					// The cast throws if the preference is missing or is not a boxed int. In that
					// case the 20-minute default stays.
					OcvAlertsDelay = (int)(Preferences.GetValue("OcvAlertsDelay"));
				}
				catch (Exception e)
				{
					DebugOutput.WriteLine("Fail to obtain OcvAlertsDelay from the manifest file - Error message = {0}", 3, e.Message);
				}
				TurnOnOcvWaitTimer(OcvAlertsDelay, false);
			}
			else
			{
				if (_isPrintingNow)
				{
					DebugOutput.WriteLine(" setup print delay delay", 3);
					// turn on min timer
					TurnOnOcvWaitTimer(10000, true);
				}
			}
			DebugOutput.WriteLine("ProcessOcvLater <<", 3);			
		}

		private void WaitForPrintingCompleted()
		{
			// start the min timer - just in case the end-print message disappears
			TurnOnOcvWaitTimer(10000, true);
		}
		private void RemoveAlerts(AlertProcessingTools apt, bool ocvOnly)
		{
			DebugOutput.WriteLine("RemoveAlerts >>",3);
			ArrayList removeList = new ArrayList();
			if (apt != null)
			{
				if (ocvOnly)
				{
				DebugOutput.WriteLine("Remove only ocv alerts",3);
					foreach (AlertToken cur in apt.ActualAlerts)
					{
						if (cur.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.CartridgeProtection)
						{
							removeList.Add(cur);
						}
					}
				}
				else
				{
					DebugOutput.WriteLine("Remove all but ocv alerts",3);
					foreach (AlertToken cur in apt.ActualAlerts)
					{
						if (cur.ProductStatusAlertID != UiElementMapper.UiProductStatusAlertID.CartridgeProtection)
						{
							removeList.Add(cur);
						}
					}				
				}
				
				//now remove
				if (removeList.Count > 0)
				{
					// Removal is deferred to this second loop because ActualAlerts is enumerated
					// above.
					foreach (AlertToken cur in removeList)
						apt.ActualAlerts.Remove(cur);
				}
			}
			DebugOutput.WriteLine("RemoveAlerts <<",3);			
		}

		private bool ContainsHPGenuineAndRetractingDoorOpenAlert(LedmAlertsUiElementMapper alertMapper)
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice() containsHPGenuineAndRetractingDoorOpenAlert >>", 3);
			bool retVal = false;

			if (_listOfDisplayedAlerts != null && _listOfDisplayedAlerts.Count > 0)
			{
				AlertToken doorOpenToken = null;
				// first check existing displayed alert
				foreach (AlertToken t in _listOfDisplayedAlerts)
				{
                    if (t.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.DOOR_OPEN)
					{
						doorOpenToken = t;
						break;
					}
				}

				if (doorOpenToken != null)
				{
					// The door-open alert is retracted only when it was displayed earlier and is
					// absent from the device's new alert table. The method returns true only if
					// the door has just closed and a cartridge-protection alert is present. That
					// tells the caller to wait for supplies data before showing anything.
					AlertTableData[] alertTableData = alertMapper.AlertTable;
					if (alertTableData != null)
					{
						AlertProcessingTools apt = new AlertProcessingTools(alertMapper, ClientDevice);
						if (apt != null)
						{
							bool bDoorOpen = true;
							//check whether door open is in the list of new alerts
							foreach (AlertToken t in apt.ActualAlerts)
							{
                                if (t.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.DOOR_OPEN)
								{
									// still open - let it to play out
									bDoorOpen = false;
									break;
								}
							}

							// check whether Hp genuine is there anyway
							if (bDoorOpen)
							{
								foreach (AlertToken t in apt.ActualAlerts)
								{
									if (t.ProductStatusAlertID == UiElementMapper.UiProductStatusAlertID.CartridgeProtection)
									{
										retVal = true;
										DebugOutput.WriteLine("contains hp genuine alerts while retracting the door open alert", 3);
										break;
									}
								}

								//retract door-open
								RetractAlert(_listOfDisplayedAlerts.IndexOf(doorOpenToken));

								//remove from existing alert list
								_listOfDisplayedAlerts.Remove(doorOpenToken);  
							}
						}
					}
				}
			}
			DebugOutput.WriteLine("LEDMXMLStateDevice() containsHPGenuineAndRetractingDoorOpenAlert <<", 3);
			return retVal;
		}

		/// <summary>
		/// Determines if any of the alerts in the list is a door open alert.
		/// </summary>
        /// <param name="alertsList"></param>
        /// <returns></returns>
		private bool IsOpenDoorAlert(ArrayList alertsList)
		{
			foreach (AlertToken t in alertsList)
			{
				if (t.LedmErrorCode.productStatusAlertID.Equals("closeDoorOrCover"))
					return true;
			}
			return false;
		}


		/// <summary>
		/// Checks if the options are set up correctly to allow this alert to display
		/// </summary>
		/// <param name="token"></param>
		/// <returns></returns>
		private bool CanAlertBeShown(AlertToken token)
		{
			bool flag = false;
			if (token.isLedmToken)
			{
				// Warnings, errors and non-critical alerts depend on SuppliesAlertsWarnings.
				// Information alerts depend on SuppliesAlertsErrors. Tokens that are not LEDM
				// tokens are never shown.
				if (
					//both warnings allowed(b1) and this alert is a supply warning
					(SuppliesAlertsWarnings && (token.LedmSeverity == UiElementMapper.UiAlertSeverity.Warning ||
					token.LedmSeverity == UiElementMapper.UiAlertSeverity.Error ||
					token.LedmSeverity == UiElementMapper.UiAlertSeverity.NonCritical)) ||
					//both errors allowed(b2) and this alert is a supply error
					(token.LedmSeverity == UiElementMapper.UiAlertSeverity.Information && SuppliesAlertsErrors)
					)
				{
					flag = true;
				}
			}
			return flag;
		}

		private bool AreThereDuplicatedSuppliesAlerts(ArrayList actualAlerts)
		{
			ArrayList tempList = new ArrayList();
			foreach (AlertToken cur in actualAlerts)
			{
				if (cur.IsSupplyAlert)
				{
					// The method returns true as soon as two supply tokens share an alert ID.
					if (!tempList.Contains(cur.ProductStatusAlertID))
					{
						tempList.Add(cur.ProductStatusAlertID);
					}
					else //it is already in the list
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Collapse separate Supplies Alerts into Container tokens.
		/// </summary>
		/// <param name="actualAlerts"></param>
		private void CollapseSuppliesAlerts(ArrayList actualAlerts)
		{
			if (actualAlerts != null && actualAlerts.Count > 1)
			{
				ArrayList removeList = new ArrayList();
				foreach (AlertToken cur in actualAlerts)
				{
					if (cur.IsSupplyAlert && !removeList.Contains(cur))
					{
						foreach (AlertToken temp in actualAlerts)
						{
							// Folds every later supply token with the same alert ID and repopup
							// state into the current one. For example, three low-ink tokens for
							// black, cyan and yellow become one token whose MarkerColors holds all
							// three colours. Each folded token must carry at least one marker
							// colour.
							if (cur != temp &&
								temp.IsSupplyAlert &&
								temp.ProductStatusAlertID == cur.ProductStatusAlertID &&
								temp.AlertInfo.Repopup == cur.AlertInfo.Repopup &&
								!removeList.Contains(temp))
							{
								if (cur.MarkerColors == null)
								{
									cur.MarkerColors = new ArrayList();
								}
								cur.MarkerColors.Add(temp.MarkerColors[0]);
								removeList.Add(temp);
							}
						}
					}
				}
				// Removal happens after the scan because an ArrayList cannot be changed while a
				// foreach is walking it.
				foreach (AlertToken cur in removeList)
				{
					actualAlerts.Remove(cur);
				}
			}
		}

		private string SendInvalidLEDMTicket(SuppliesStatusArrayProcessor SSAP)
		{
			DebugOutput.WriteLine("LEDMXMLStateDevice - IsDevicePasswordSecured >>", 3);
            string statusCode = null;
			XmlObjectManager om = (XmlObjectManager)ClientDevice["XmlObjectManager"];
			if (om.IsDeviceConnected)
			{
				OCVPageElementMapper mapper = (OCVPageElementMapper)om.GetNewSettableUiElementMapper("OCVPageElementMapper");
				if (mapper != null)
				{                    
                    // Only the first supported colour that needs acknowledgement is probed,
                    // passing true. Its status code stands for the whole device. Null means the
                    // device is disconnected, there is no mapper, or no colour needed
                    // acknowledgement.
                    if (SSAP.BlackSupported && SSAP.BlackAlertAcknowlegementForGenuineHP)
					{
                        statusCode = mapper.BlackCartridgeInsertAcknowledge(true);
						DebugOutput.WriteLine("LEDMXMLStateDevice() Black Cartridge Acknowledge Test - result =" + statusCode, 3);
					}
					else
					{
						if (SSAP.CyanSupported && SSAP.CyanAlertAcknowlegementForGenuineHP)
						{
                            statusCode = mapper.CyanCartridgeInsertAcknowledge(true);
							DebugOutput.WriteLine("LEDMXMLStateDevice() Cyan Cartridge Acknowledge Test - result =" + statusCode, 3);
						}
						else
						{
							if (SSAP.MagentaSupported && SSAP.MagentaAlertAcknowlegementForGenuineHP)
							{
                                statusCode = mapper.MagentaCartridgeInsertAcknowledge(true);
								DebugOutput.WriteLine("LEDMXMLStateDevice() Magenta Cartridge Acknowledge Test - result =" + statusCode, 3);
							}
							else
							{
								if (SSAP.YellowSupported && SSAP.YellowAlertAcknowlegementForGenuineHP)
								{
                                    statusCode = mapper.YellowCartridgeInsertAcknowledge(true);
									DebugOutput.WriteLine("LEDMXMLStateDevice() Yellow Cartridge Acknowledge Test - result =" + statusCode, 3);
								}

							}
						}
					}
				}
			}
			DebugOutput.WriteLine("LEDMXMLStateDevice - IsDevicePasswordSecured <<", 3);
            return statusCode;
		}

		#endregion

        #endregion

        #endregion
	}
}
