using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Management;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools.IO;
using Com.HP.App.HPTools.HPDeviceSimpleState;
using Com.HP.App.HPTools.HPDeviceAlertsState;
using Com.HP.HPXML;
using Com.HP.HPXML.Mapper;

namespace Com.HP.App.Alerts
{
	[Serializable()]
	public abstract class StateDevice : IObjectPersistence, ISerializable, IStateDevice, IDisposable
	{
		/*****************************************
		 *****************************************
		 * CLASS FIELDS
		 *****************************************
		 *****************************************/
		protected string _devAddress;
		protected string _devName;
		protected string _devPort;
		protected ClientDevice _clientDevice;
		protected bool _hasSuppliesAlertsFunctionality;
		protected bool _isDeviceConnected;
		protected bool _isRegisteredWithMasterSwitch;
		protected bool _isPopup;
		protected bool _isSystray;
		protected bool _isShowAlertsAnytime;
		protected bool _isSuppliesAlertsWarnings;
		protected bool _isSuppliesAlertsErrors;
		protected bool _isPrintingAlerts;
		protected bool _alertSystemOn;
		protected bool _isInitialized;
		protected Timer _notificationTimer;
		protected bool _notificationTimerActive;
		protected Timer _alertTimer;
		protected bool _alertTimerActive;
		protected int _notificationTimerInterval;
		protected int _alertTimerInterval;
		protected string _masterID;
		protected int _readySeen;
		protected ArrayList _listOfDisplayedAlerts;
		protected StateManager _parent;
		protected Timer _alertWaitTimer;
		protected int _alertWaitTimerCount;
		protected Timer _ocvAlertTimer;
		protected bool _ocvAlertTimerActive;
		protected int _ocvAlertTimerCount;
		protected Timer _snoozeCallBackTimer;
		protected bool _snoozeTimerActive;
		protected int _snoozeTimerInterval;
		protected int _numberOfSnoozedAlerts;
		protected bool _reinitalizeSnoozedAlertsState;
		protected bool _LEDMDevice;
		protected string _ledmGUID;
		protected bool _isRegisteredWithService;
		protected ArrayList _snoozedAlertList;

		/*****************************************
		 *****************************************
		 * CLASS PROPERTIES
		 *****************************************
		 *****************************************/

		public abstract System.Version Version
		{
			get; set;
		}

		public ArrayList SnoozedAlertList
		{
			get
			{
				return this._snoozedAlertList;
			}
		}

		public string DevAddress
		{
			get
			{
				return this._devAddress;
			}
			set
			{
				this._devAddress = value;
			}
		}

		public string DevName
		{
			get
			{
				return this._devName;
			}
			set
			{
				this._devName = value;
			}
		}

		public string DevPort
		{
			get
			{
				return this._devPort;
			}
			set
			{
				this._devPort = value;
			}
		}

		public bool HasSuppliesAlertsFunctionality
		{
			get
			{
				return this._hasSuppliesAlertsFunctionality;
			}
			set
			{
				this._hasSuppliesAlertsFunctionality = value;
			}
		}

		public bool DeviceConnected
		{
			get
			{
				return this._isDeviceConnected;
			}
			set
			{
				this._isDeviceConnected = value;
			}
		}

		public bool RegisteredWithMasterSwitch
		{
			get
			{
				return this._isRegisteredWithMasterSwitch;
			}
			set
			{
				this._isRegisteredWithMasterSwitch = value;
			}
		}

		public bool Popup
		{
			get
			{
				return this._isPopup;
			}
			set
			{
				this._isPopup = value;
			}
		}
		public bool Systray
		{
			get
			{
				return this._isSystray;
			}
			set
			{
				this._isSystray = value;
			}
		}
		public bool ShowAlertsAnytime
		{
			get
			{
				return this._isShowAlertsAnytime;
			}
			set
			{
				this._isShowAlertsAnytime = value;
			}
		}
		public bool SuppliesAlertsErrors
		{
			get
			{
				return this._isSuppliesAlertsErrors;
			}
			set
			{
				this._isSuppliesAlertsErrors = value;
			}
		}

		public bool LEDMDevice
		{
			get
			{
				return this._LEDMDevice;
			}
			set
			{
				this._LEDMDevice = value;
			}
		}

		public string LEDMGuid
		{
			get
			{
				return this._ledmGUID;
			}
			set
			{
				this._ledmGUID = value;
			}
		}

		public bool SuppliesAlertsWarnings
		{
			get
			{
				return this._isSuppliesAlertsWarnings;
			}
			set
			{
				this._isSuppliesAlertsWarnings = value;
			}
		}

		public bool PrintingAlerts
		{
			get
			{
				return this._isPrintingAlerts;
			}
			set
			{
				this._isPrintingAlerts = value;
			}
		}
		public bool AlertSystemOn
		{
			get
			{
				return this._alertSystemOn;
			}
			set
			{
				this._alertSystemOn = value;
			}
		}
		public bool Initialized
		{
			get
			{
				return this._isInitialized;
			}
			set
			{
				this._isInitialized = value;
			}
		}
		public Timer NotificationTimer
		{
			get
			{
				return this._notificationTimer;
			}
			set
			{
				this._notificationTimer = value;
			}
		}
		public Timer AlertTimer
		{
			get
			{
				return this._alertTimer;
			}
			set
			{
				this._alertTimer = value;
			}
		}
		public int NotificationTimerInterval
		{
			get
			{
				return this._notificationTimerInterval;
			}
			set
			{
				this._notificationTimerInterval = value;
			}
		}
		public int AlertTimerInterval
		{
			get
			{
				return this._alertTimerInterval;
			}
			set
			{
				this._alertTimerInterval = value;
			}
		}
		public bool NotificationTimerActive
		{
			get
			{
				return this._notificationTimerActive;
			}
			set
			{
				this._notificationTimerActive = value;
			}
		}
		public bool AlertTimerActive
		{
			get
			{
				return this._alertTimerActive;
			}
			set
			{
				this._alertTimerActive = value;
			}
		}
		public bool OcvAlertTimerActive
		{
			get
			{
				return this._ocvAlertTimerActive;
			}
			set
			{
				this._ocvAlertTimerActive = value;
			}
		}
		public ClientDevice ClientDevice
		{
			get
			{
				return _clientDevice;
			}
			set
			{
				_clientDevice = value;
			}
		}

		public StateManager Parent
		{
			get
			{
				return this._parent;
			}
			set
			{
				this._parent = value;
			}
		}
		public bool ReinitalizeSnoozedAlertsState
		{
			get
			{
				return this._reinitalizeSnoozedAlertsState;
			}
			set
			{
				this._reinitalizeSnoozedAlertsState = value;
			}
		}
		public bool RegisteredWithService
		{
			get
			{
				return this._isRegisteredWithService;
			}
			set
			{
				this._isRegisteredWithService = value;
			}
		}

		/*****************************************
		 *****************************************
		 * CLASS METHODS
		 *****************************************
		 *****************************************/
		/// <summary>
		/// This helps with the case where the startSnoozedAlert is active and 
		/// A LEDM/XOJO state device comes online and has some existing errors
		/// </summary>
		/// <param name="alertInfo"></param>
		public void AddSnoozeAlert(SnoozedAlertInfo alertInfo)
		{
			// The list is created on first use, so callers may add snoozes before any saved state
			// has been loaded.
			if (this._snoozedAlertList == null)
			{
				this._snoozedAlertList = new ArrayList();
			}
			this._snoozedAlertList.Add(alertInfo);
		}



		// This is the timer that allows an alert object to come out from behind
		// a notification icon. 
		public Timer AlertWaitTimer
		{
			get
			{
				return this._alertWaitTimer;
			}
			set
			{
				this._alertWaitTimer = value;
			}
		}

		// This is the counter that counts the # of ticks that are recieved
		// from the alert wait timer.
		public int AlertWaitTimerCount
		{
			get
			{
				return this._alertWaitTimerCount;
			}
			set
			{
				this._alertWaitTimerCount = value;
			}
		}

		/*****************************************
		 *****************************************
		 * CLASS CONSTRUCTOR
		 *****************************************
		 *****************************************/
		/// <summary>
		/// Initializes a new instance of the StateDevice class.
		/// </summary>
		/// <param name="Address">IP address of the network printer.</param>
		/// <param name="Name">Friendly name of the device.</param>
		/// <param name="Port">Port number of the printer.</param>
		public StateDevice(string Address, string Name, string Port, StateManager Parent)
		{
			DebugOutput.WriteLine("StateDevice() Constructor >>", 3);
			_devAddress = Address;
			_devName = Name;
			_devPort = Port;

			_hasSuppliesAlertsFunctionality = false;
			_isDeviceConnected = false;
			_isRegisteredWithMasterSwitch = false;
			_isPopup = false;
			_isSystray = false;
			_isShowAlertsAnytime = false;
			_isSuppliesAlertsWarnings = false;
			_isSuppliesAlertsErrors = false;
			_isPrintingAlerts = false;

			_alertSystemOn = false;
			_isInitialized = false;
			_notificationTimer = null;
			_alertTimer = null;
			_notificationTimerInterval = 0;
			_alertTimerInterval = 0;
			_notificationTimerActive = false;
			_ocvAlertTimer = null;
			_ocvAlertTimerActive = false;
			_alertTimerActive = false;
			_readySeen = 0;
			// The display list stays null until the first batch of alerts arrives. Until then,
			// retract, reset and the snooze tick all skip their work.
			_listOfDisplayedAlerts = null; // will be created later by user change of notification methods, or AlertProcessor.BeginAlertsSequence()
			_parent = Parent;

			_alertWaitTimer = null;
			_alertWaitTimerCount = 0;

			_snoozeCallBackTimer = null;
			_snoozeTimerActive = false;
			// The snooze check interval is 60000 ms (one minute).
			_snoozeTimerInterval = 60000;
			_numberOfSnoozedAlerts = 0;
			_reinitalizeSnoozedAlertsState = false;

			_isRegisteredWithService = false;

			_snoozedAlertList = null;
			DebugOutput.WriteLine("StateDevice() Constructor <<", 3);
		}


		/// <summary>
		/// The serialization constructor restores no fields, so a deserialized device starts with
		/// null timers and lists and false flags.
		/// </summary>
		protected StateDevice(SerializationInfo info, StreamingContext context)
		{

		}


		/*****************************************
		 *****************************************
		 * IDISPOSABLE INTEFRACE METHODS
		 *****************************************
		 *****************************************/
		/// <summary>
		/// Destructor method that cleans up timers that are accessed through the
		/// Windows Forms Library.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Only the notification, alert and snooze timers are disposed here. The wait and OCV
			// timers are not.
			if (disposing)
			{
				// Get rid of the notification timer that finishes the
				// notification start up sequence.
				if (_notificationTimer != null)
				{
					_notificationTimer.Dispose();
				}

				// Get rid of the ALERT timer that pops the alert to show.
				if (_alertTimer != null)
				{
					_alertTimer.Dispose();
				}
				if (_snoozeCallBackTimer != null)
				{
					_snoozeCallBackTimer.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		/* We're passing this code through the ISerializable context */
		public abstract void GetObjectData(SerializationInfo info, StreamingContext context);


		/*****************************************
		 *****************************************
		 * I-STATE-DEVICE INTERFACE METHODS
		 *****************************************
		 *****************************************/
		/// <summary>
		/// This is the boot-up call that the StateManager makes to get the ball
		/// rolling.
		/// </summary>
		/// <param name="triggerMode"></param>
		public abstract void BeginAlertsSequence(AlertTriggerMode triggerMode, bool wait);

		/// <summary>
		/// This method adds a polling switch event handler.
		/// </summary>
		protected event PollingSwitchHandler _pollingSwitchEvent;
		public event PollingSwitchHandler PollingSwitchEvent
		{
			add 
			{
				DebugOutput.WriteLine("StateDevice({0}) PollingSwitchHandler :: Someone is REGISTERING for PollingSwitchHandler", 3, this.DevPort);
				// The master switch register event fires only when the first polling subscriber is
				// added, so the switch is told once however many listeners attach.
				if (_pollingSwitchEvent == null)
				{
					this.FireMasterSwitchRegisterEvent(this.DevPort);
				}
				this._pollingSwitchEvent += value; 
			}
			remove 
			{
				DebugOutput.WriteLine("StateDevice({0}) PollingSwitchHandler :: Someone is UNREGISTERING for PollingSwitchHandler", 3, this.DevPort);
				this._pollingSwitchEvent -= value; 
				// The unregister event fires after the last subscriber leaves, and only while at
				// least one of printing, supply error or supply warning alerts is turned off.
				if (_pollingSwitchEvent == null)
				{
					if(this.PrintingAlerts == false || this.SuppliesAlertsErrors == false || this.SuppliesAlertsWarnings == false)
					{
						this.FireMasterSwitchUnregisterEvent(this.DevPort);	
					}
				}
			}
		}
		/// <summary>
		/// This method launches a polling switch event from within the master switch object.
		/// </summary>
		protected void FirePollingSwitchEvent(string devicePort)
		{
			DebugOutput.WriteLine("StateDevice({0}) FirePollingSwitchEvent >>", 3, this.DevPort);
			if (_pollingSwitchEvent != null)
			{
				MasterSwitchEventArgs e = new MasterSwitchEventArgs(devicePort);
				_pollingSwitchEvent(this, e);
			}
			DebugOutput.WriteLine("StateDevice({0}) FirePollingSwitchEvent <<", 3, this.DevPort);
		}

		/// <summary>
		/// These methods allows outside observers to listen for certain events within the device.
		/// In particular,  it will monitor when a new polling Print Device room begins and end.
		/// </summary>
		protected event MasterSwitchRegisterHandler _masterSwitchRegisterEvent;
		protected event MasterSwitchUnregisterHandler _masterSwitchUnregisterEvent;
		public event MasterSwitchRegisterHandler MasterSwitchRegisterEvent
		{
			add { this._masterSwitchRegisterEvent += value; }
			remove { this._masterSwitchRegisterEvent -= value; }
		}
		public event MasterSwitchUnregisterHandler MasterSwitchUnregisterEvent
		{
			add { this._masterSwitchUnregisterEvent += value; }
			remove { this._masterSwitchUnregisterEvent -= value; }
		}


		/// <summary>
		/// Method that allows object to broadcast to clients that a show polling 
		/// room event has occurred.
		/// </summary>
		protected void FireMasterSwitchRegisterEvent(string devicePort)
		{
			DebugOutput.WriteLine("StateDevice({0}) FireMasterSwitchRegisterEvent >>", 3, this.DevPort);
			if (_masterSwitchRegisterEvent != null)
			{
				MasterSwitchEventArgs e = new MasterSwitchEventArgs(devicePort);
				_masterSwitchRegisterEvent(this, e);
			}
			DebugOutput.WriteLine("StateDevice({0}) FireMasterSwitchRegisterEvent <<", 3, this.DevPort);
		}
		/// <summary>
		/// Method that allows object to broadcast to clients that a hide polling 
		/// room event has occurred.
		/// </summary>
		protected void FireMasterSwitchUnregisterEvent(string devicePort)
		{
			DebugOutput.WriteLine("StateDevice({0}) FireMasterSwitchUnregisterEvent >>", 3, this.DevPort);
			if (_masterSwitchUnregisterEvent != null)
			{
				MasterSwitchEventArgs e = new MasterSwitchEventArgs(devicePort);
				_masterSwitchUnregisterEvent(this, e);
			}

			DebugOutput.WriteLine("StateDevice({0}) FireMasterSwitchUnregisterEvent <<", 3, this.DevPort);
		}

		// Helper function that removes the tokens of the given severity from the list.
		protected void ModifyAlertTokenList(AlertProcessingTools apt, string AlertTypeToBeRemoved)
		{
			ArrayList temp = new ArrayList();

			// Matching tokens are collected first and removed in a second pass, because removing
			// from ActualAlerts while enumerating it would throw.
			foreach (AlertToken token in apt.ActualAlerts)
			{
				if (token.Severity == AlertTypeToBeRemoved)
				{
					temp.Add(token);
				}
			}

			foreach (AlertToken token in temp)
			{
				apt.ActualAlerts.Remove(token);
			}
		}


		/// <summary>
		/// This method accepts an ArrayList of AlertToken objects, and registers these with local
		/// class property.
		/// </summary>
		/// <param name="NewAlertList"></param>
		protected void ProcessCurrentAlertsTreeInfo(AlertProcessingTools NewAlertList)
		{
			DebugOutput.WriteLine("StateDevice() ProcessCurrentAlertsTreeInfo >>", 4);
			// On the first call, the incoming list itself becomes the display list (the same
			// object, not a copy) and every token is shown. Later calls merge new tokens in and
			// then drop the ones that have cleared.
			if (this._listOfDisplayedAlerts == null)
			{
				this._listOfDisplayedAlerts = NewAlertList.ActualAlerts;
				foreach (AlertToken token in this._listOfDisplayedAlerts)
				{
					token.HaveShown = true;
					token.IsShowing = true;
					if (token.isLedmToken)
					{
						token.LedmPopupAlert = (LEDMPopupAlert)this.CreateAlertInfoAndExecute(token);
					}
				}
			}
			else
			{
				/* The merge function determines if there are any new tokens in the 
				 * NewAlertList. The function puts them into our accrued list.
				 * It returns a value indicating if new status tokens were actually added.
				 * We flag the new status tokens HaveShown as True.
				*/
				if (MergeAlertTokenLists(NewAlertList.ActualAlerts))
				{
					foreach (AlertToken token in this._listOfDisplayedAlerts)
					{
						if (!token.HaveShown)
						{
							token.HaveShown = true;
							token.IsShowing = true;
							if (token.isLedmToken)
							{
								token.LedmPopupAlert = (LEDMPopupAlert)this.CreateAlertInfoAndExecute(token);
							}
						}
					}
				}
				else
				{
					foreach (AlertToken token in this._listOfDisplayedAlerts)
					{
						if (!token.HaveShown)
						{
							token.HaveShown = true;
							token.IsShowing = true;
							if (token.isLedmToken)
							{
								token.LedmPopupAlert = (LEDMPopupAlert)this.CreateAlertInfoAndExecute(token);
							}
						}
					}
				}
				/* The compare function creates a reduced list by comparing the 
				 * NewAlertList against the accrued list.  If there are tokens that 
				 * appear in the accrued list, but not the NewAlertList, then we need to
				 * (1) make them disappear from the display screen, and (2) pull them
				 * out of our accrued list.  We do steps (1) and (2) anytime there 
				 * are a list of tokens that belong in the accrued list, but not the
				 * NewAlertList.
				*/

				CompareReducedAlertTokenLists(NewAlertList.ActualAlerts);
			}
			DebugOutput.WriteLine("StateDevice() ProcessCurrentAlertsTreeInfo <<", 4);
		}

		/// <summary>
		/// This method accepts ArrayList of AlertTokens, and puts these into this object's class
		/// property.
		/// </summary>
		/// <returns></returns>
		protected bool MergeAlertTokenLists(ArrayList NewTempList)
		{
			DebugOutput.WriteLine("StateDevice() MergeAlertTokenLists >>", 3);

			bool NewItemsAdded = false;
			bool MergeListReady;

			foreach (AlertToken tempToken in NewTempList)
			{
				MergeListReady = true;
				// Tokens added during this loop also become part of the check, so duplicates
				// within NewTempList are added only once.
				for (int i=0;i<_listOfDisplayedAlerts.Count;i++)
				{
					AlertToken Token = (AlertToken)this._listOfDisplayedAlerts[i];
					if (Token.isLedmToken)
					{
						// LEDM tokens are matched against the incoming token on ToString text,
						// while other tokens are matched on error codes. A token with the same
						// text or codes as a listed one counts as already present and is not added
						// again.
						if (Token.ToString().Equals(tempToken.ToString()))
						{
							MergeListReady = false;
							break;
						}
					}
					else
					{
						if (Token.IsEqualTo(tempToken.ErrorCodes))
						{
							MergeListReady = false;
							break;
						}
					}
				}
				if (MergeListReady)
				{
					this._listOfDisplayedAlerts.Add(tempToken);
					NewItemsAdded = true;
				}
			}
			DebugOutput.WriteLine("StateDevice() MergeAlertTokenLists <<", 3);
			return NewItemsAdded;
		} // end of MergeAlertTokenLists method.


		/// <summary>
		/// This method accepts the ArrayList of AlertToken; class property is modified in place.
		/// </summary>
		protected void CompareReducedAlertTokenLists(ArrayList NewTempList)
		{
			DebugOutput.WriteLine("StateDevice() CompareReducedAlertTokenLists >>", 3);
			ArrayList reducedList = new ArrayList();
			bool KillTokenInList;

			// A listed token that has no match in the new list is treated as cleared. If it is
			// showing, it is retracted here while its index is still valid, then removed from the
			// list after the walk is done.
			foreach (AlertToken orginalToken in this._listOfDisplayedAlerts)
			{
				KillTokenInList = true;
				foreach (AlertToken newToken in NewTempList)
				{
					if (orginalToken.isLedmToken)
					{
						if (orginalToken.LedmErrorCode.ToString().Equals(newToken.LedmErrorCode.ToString()))
						{
							KillTokenInList = false;
							break;
						}
					}
					else
					{
						if (orginalToken.IsEqualTo(newToken.ErrorCodes))
						{
							KillTokenInList = false;
							break;
						}
					}
				}
				if (KillTokenInList)
				{
					reducedList.Add(orginalToken);
					if (orginalToken.IsShowing)
					{
						// RetractAlert takes the token's current position in the display list, so
						// it has to run before the token is removed from the list.
						this.RetractAlert(this._listOfDisplayedAlerts.IndexOf(orginalToken));
					}
				}
			}
			foreach (AlertToken temp in reducedList)
			{
				this._listOfDisplayedAlerts.Remove(temp);
				if (temp.isLedmToken)
				{
					// A cleared alert's saved snooze entry is removed through the parent store.
					// The snooze counter is decremented only for a token still waiting to be
					// re-shown.
					this._parent.RemoveSnoozedLEDMAlert(this.DevPort, temp.AlertInfo.SpecificTimeToShow, temp.AlertInfo.TimeSpanTillShow, temp.LedmErrorCode);
				}
				else
				{
					this._parent.RemoveSnoozedAlert(this.DevPort, temp.AlertInfo.SpecificTimeToShow, temp.AlertInfo.TimeSpanTillShow, temp.ErrorCodes);
				}
				if (temp.AlertInfo.Repopup)
					this._numberOfSnoozedAlerts--;
			}
			DebugOutput.WriteLine("StateDevice() CompareReducedAlertTokenLists <<", 3);
		} // end of CompareReducedAlertTokenLists method.

		/// <summary>
		/// This method accepts no parameters.  It checks the accrued alerts database
		/// to see if there are any "Error" type alerts that indicate the printer
		/// needs human interaction. If there are such alerts, it removes the
		/// token from the accrued alerts list.
		/// </summary>
		protected void RemovePrinterErrorsFromList()
		{
			DebugOutput.WriteLine("StateDevice() RemovePrinterErrorsFromList >>", 3);
			ArrayList RedPrinterMessagesFound = new ArrayList();
			foreach (AlertToken tempToken in this._listOfDisplayedAlerts)
			{
				if (tempToken.isLedmToken)
				{
					// LEDM tokens are classed by LedmSeverity, and other tokens by their severity
					// string. The error strings are Error, PrinterError and SupplyError.
					if (tempToken.LedmSeverity.Equals(UiElementMapper.UiAlertSeverity.Error))
					{
						RedPrinterMessagesFound.Add(tempToken);
					}
				}
				else
				{
					switch (tempToken.Severity)
					{
						case "Error":
						case "PrinterError":
						case "SupplyError":
							RedPrinterMessagesFound.Add(tempToken);
							break;
					}
				}
			}
			foreach (AlertToken tempToken in RedPrinterMessagesFound)
			{
				this._listOfDisplayedAlerts.Remove(tempToken);
			}
			DebugOutput.WriteLine("StateDevice() RemovePrinterErrorsFromList <<", 3);
		} // end of RemovePrinterErrorsFromList method.


		/// <summary>
		/// This method retracts any alerts that are showing.
		/// </summary>
		public void RetractAllAlerts()
		{
			if (this._listOfDisplayedAlerts != null)
			{
				// This walks each index in turn; RetractAlert receives the same index values that
				// the display list uses.
				for (int i=0; i<this._listOfDisplayedAlerts.Count; i++)
				{
					this.RetractAlert(i);
				}
			}
		}



		// The following set of functions cleans up the polling/building/displaying module
		// after the user chooses to turn off alerts by context menu.
		public void ResetAllAlertsPollingProperites()
		{
			this._readySeen = 0;
			// Setting the list to null makes the next ProcessCurrentAlertsTreeInfo call treat
			// every reported alert as new and show it again.
			this._listOfDisplayedAlerts = null;
		}

		/// <summary>
		/// This method updates alert are showing by changing them
		/// to what the user wants
		/// </summary>
		public void UserModifiedAlertNotificationMethod(int Popup, int Systray, int Desktop)
		{
			if (this._listOfDisplayedAlerts != null)
			{
				foreach (AlertToken token in this._listOfDisplayedAlerts)
				{
					/*Check to see if popup state has changed*/
					if (Popup != 0 && Popup != 1)
					{

					}
					/*Check to see if systray state has changed*/
					if (Systray != 0)
					{
						if (Systray == 1)
						{
							this.FireNotifyDeviceIsInErrorEvent(token);
						}
						else if (Systray == 2)
						{

							this.FireNotifyDeviceIsOutOfErrorEvent(token);
						}
					}
					/*Check to see if desktop state has changed*/
					if (Desktop != 0)
					{
						if (Desktop == 1)
						{
							AlertInfo theInfo = token.AlertInfo;
							System.Drawing.Bitmap TheImage = null;

							if(theInfo.Severity == "Error" )
							{
								TheImage = Bitmap.FromHicon(SystemIcons.Error.Handle);
							}
							else if (theInfo.Severity == "Warning")
							{
								TheImage = Bitmap.FromHicon(SystemIcons.Exclamation.Handle);
							}
							else if (theInfo.Severity == "Normal")
							{
								//NO IMAGE
							}
							else if (theInfo.Severity == "PrinterWarning")
							{
								TheImage = Bitmap.FromHicon(SystemIcons.Exclamation.Handle);
							}    
							else if (theInfo.Severity == "SupplyWarning")
							{
								TheImage = Bitmap.FromHicon(SystemIcons.Exclamation.Handle);
							}
							else if (theInfo.Severity == "PrinterError")
							{
								TheImage = Bitmap.FromHicon(SystemIcons.Error.Handle);
							}
							else if (theInfo.Severity == "SupplyError")
							{
								TheImage = Bitmap.FromHicon(SystemIcons.Error.Handle);
							}

							// DevAddress on the alert info is overwritten with the device port
							// before the window is created. A failure to build or show a window is
							// only logged, and the remaining tokens are still processed.
							DesktopAlertWindow thisDesktopAlert = null;
							theInfo.DevAddress = this.DevPort;
							try
							{
								thisDesktopAlert = new DesktopAlertWindow(theInfo, TheImage, this.ClientDevice);
								thisDesktopAlert.Show();
							}
							catch(Exception ex)
							{
								DebugOutput.WriteLine(ex.Message,3);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Retrieves the current process.
		/// </summary>
		protected Process GetCurrentProcess()
		{
			Process currProc = null;
			Process currProcTemp = null;
			// The executable path comes from the first loaded module of the running process. The
			// Process object returned only has StartInfo.FileName set and is not started here.
			string sImageFilename = Process.GetCurrentProcess().Modules[0].FileName;

			try
			{
				currProcTemp = new System.Diagnostics.Process();
				currProcTemp.StartInfo.FileName = sImageFilename;

				currProc = currProcTemp;
				currProcTemp = null;
			}
			catch (Exception Exc)
			{
				DebugOutput.WriteLine("Caught execption in DesktopAlertWindow.GetCurrentProcess - Error = " + Exc.Message, 3);
			}
			finally
			{
				if (currProcTemp != null)
				{
					currProcTemp.Close ();
				}
			}

			return currProc;
		}


		/// <summary>
		/// This method loads an image file from the product's resources\images folder,
		/// using a filename created by the component loading of the UI at the start of application.
		/// </summary>
		protected Image GetDeviceImage(string PictureFileName)
		{
			DebugOutput.WriteLine("StateDevice() GetDeviceImage >>", 3);
			string productPath = (string) this.ClientDevice["ProductPath"];

			string path = productPath + Path.DirectorySeparatorChar + "resources" + Path.DirectorySeparatorChar + "images" + Path.DirectorySeparatorChar + PictureFileName;

			Bitmap retval = null;
			FileStream fs = null;

			try
			{
				fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				if (fs != null)
				{
					byte [] bytearray = new byte[fs.Length];
					// The whole file is read in a single Read call sized to the file length. Files
					// over int range cannot be converted to a count.
					fs.Read(bytearray,0,Convert.ToInt32(fs.Length));
					ImageConverter ic = new ImageConverter();
					retval = (Bitmap) ic.ConvertFrom(bytearray);
					// Reading a pixel forces the decoded bitmap to be used now, so a bad image
					// throws inside this try and the method returns null. An image smaller than
					// 2x2 pixels also fails here.
					retval.GetPixel(1,1);
					DebugOutput.WriteLine("StateDevice() GetDeviceImage <<", 3);
				}
			}
			catch(Exception ex)
			{
				DebugOutput.WriteLine("StateDevice() GetDeviceImage: {0}",3, ex.Message);
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}

			return retval;
		}

		/// <summary>
		/// This method instanitates a gui component that repeately
		/// ticks, like a clock, as a function to compare table row
		/// information to the invoking object's own alerts values table.
		/// </summary>
		public void CreateAlertTimer()
		{
			DebugOutput.WriteLine("StateDevice({0}) CreateAlertTimer >>", 3, this.DevPort);
			// The active flag is checked instead of the timer reference, so one timer is created
			// per activation. The tick interval comes from AlertTimerInterval, and it has to be
			// positive before Start.
			if (this.AlertTimerActive == true)
			{
				DebugOutput.WriteLine("StateDevice({0}) CreateAlertTimer :: Alert Timer is already activated.", 3, this.DevPort);
			}
			else
			{
				this.AlertTimer = new Timer();
				this.AlertTimer.Tick += new System.EventHandler(this.OnAlertTimerTick);
				this.AlertTimer.Interval = this.AlertTimerInterval;
				this.AlertTimer.Start();
				this.AlertTimerActive = true;
			}
			DebugOutput.WriteLine("StateDevice({0}) CreateAlertTimer <<", 3, this.DevPort);
		} // end of createAlertTimer method.

		/// <summary>
		/// This method stops and disposes of the alert timer.
		/// </summary>
		public void DestroyAlertTimer()
		{
			DebugOutput.WriteLine("StateDevice({0}) DestroyAlertTimer >>", 3, this.DevPort);

			// The last thing to get destroyed
			if (this.AlertTimerActive == false)
			{
				DebugOutput.WriteLine("StateDevice({0}) DestroyAlertTimer :: Alert Timer is already deactivated.", 3, this.DevPort);
			}
			else if (this.AlertTimer != null)
			{
				// The flag is cleared and the handler detached before Dispose, so no tick reaches
				// OnAlertTimerTick after teardown and Create can build a new timer.
				this.AlertTimerActive = false;
				this.AlertTimer.Stop();
				this.AlertTimer.Tick -= new System.EventHandler(this.OnAlertTimerTick);
				this.AlertTimer.Dispose();
				this.AlertTimer = null;
			}
			else
			{
				DebugOutput.WriteLine("StateDevice({0}) DestroyAlertTimer :: The timer doesn't exist. We just tried to dispose of it again.", 3, this.DevPort);
			}

			DebugOutput.WriteLine("StateDevice({0}) DestroyAlertTimer <<", 3, this.DevPort);
		} // end of destroyAlertTimer method.


		/*****************************************
		 *****************************************
		 * ABSTRACT CLASSS METHODS. DEFINED IN SUBCLASSES
		 *****************************************
		 *****************************************/
		public abstract Form CreateAlertInfoAndExecute(AlertToken token);
		public abstract void OnAlertTimerTick(object sender, EventArgs e);
		protected abstract void RetractAlert(int AlertID);

		/****************************************
		*****************************************
		* GLOBAL HELPER FUNCTIONS
		*****************************************
		*****************************************/
		/// <summary>
		/// Helper function that loads an embedded bitmap resource and makes its
		/// background colour transparent.
		/// </summary>
		/// <returns></returns>
		protected Image GetBMP(string BMPName)
		{
			DebugOutput.WriteLine("StateDevice() GetBMP >>", 3);
			Bitmap bmp;
			// GetManifestResourceStream returns null for an unknown resource name, and the Length
			// read on the next line then throws. Nothing in this method catches that.
			System.IO.Stream fromNet = this.GetType().Assembly.GetManifestResourceStream(BMPName);
			byte[] NetDevicesArray = new byte[fromNet.Length];
			fromNet.Read(NetDevicesArray,0,Convert.ToInt32(fromNet.Length));
			fromNet.Close();
			ImageConverter ic = new ImageConverter();
			ic.CanConvertFrom(NetDevicesArray.GetType());
			bmp = (Bitmap)ic.ConvertFrom(NetDevicesArray);

			try
			{
				// The pixel at (1,1) is taken as the background colour, and every pixel of that
				// colour becomes transparent. If the bitmap is too small, the error is logged and
				// the bitmap is returned opaque.
				Color ColorToMapTransparent = bmp.GetPixel(1,1);
				bmp.MakeTransparent(ColorToMapTransparent);
			}
			catch (System.ArgumentOutOfRangeException ArgEx)
			{
				DebugOutput.WriteLine("StateDevice() GetBMP :: Exception in transparency logic:{0} ", 3, ArgEx.Message);
			}
			catch (Exception Ex)
			{
				DebugOutput.WriteLine("StateDevice() GetBMP :: Exception in transparency logic:{0} ", 3, Ex.Message);
			}

			DebugOutput.WriteLine("StateDevice() GetBMP <<", 3);
			return bmp;
		}

		/// <summary>
		/// Event that signifies that a device's current state
		/// (via BridgeObject) has errors
		/// </summary>
		protected event NotifyDeviceIsInErrorHandler _notifyDeviceIsInErrorEvent;
		public event NotifyDeviceIsInErrorHandler NotifyDeviceIsInErrorEvent
		{
			add 
			{
				this._notifyDeviceIsInErrorEvent += value; 
			}
			remove 
			{
				this._notifyDeviceIsInErrorEvent -= value; 
			}
		}
		protected void FireNotifyDeviceIsInErrorEvent(AlertToken token)
		{
			DebugOutput.WriteLine("StateDevice({0}) FireNotifyDeviceIsInErrorEvent >>", 3, this.DevPort);
			if (_notifyDeviceIsInErrorEvent != null)
			{
				ErrorEventArgs e = new ErrorEventArgs(token);
				_notifyDeviceIsInErrorEvent(this, e);
			}
			DebugOutput.WriteLine("StateDevice({0}) FireNotifyDeviceIsInErrorEvent <<", 3, this.DevPort);
		}


		/// <summary>
		/// Event that signifies that a device's current state
		/// (via BridgeObject) no longer has errors
		/// </summary>
		protected event NotifyDeviceIsOutOfErrorHandler _notifyDeviceIsOutOfErrorEvent;
		public event NotifyDeviceIsOutOfErrorHandler NotifyDeviceIsOutOfErrorEvent
		{
			add 
			{
				this._notifyDeviceIsOutOfErrorEvent += value; 
			}
			remove 
			{
				this._notifyDeviceIsOutOfErrorEvent -= value; 
			}
		}
		protected void FireNotifyDeviceIsOutOfErrorEvent(AlertToken token)
		{
			DebugOutput.WriteLine("StateDevice({0}) FireNotifyDeviceIsOutOfErrorEvent >>", 3, this.DevPort);
			if (_notifyDeviceIsOutOfErrorEvent != null)
			{
				ErrorEventArgs e = new ErrorEventArgs(token);
				_notifyDeviceIsOutOfErrorEvent(this, e);
			}
			DebugOutput.WriteLine("StateDevice({0}) FireNotifyDeviceIsOutOfErrorEvent <<", 3, this.DevPort);
		}


		/// <summary>
		/// This method instanitates a gui component that repeately
		/// ticks, like a clock, to check whether snoozed alerts
		/// are due to be shown again.
		/// </summary>
		public void CreateSnoozeTimer()
		{
			DebugOutput.WriteLine("StateDevice({0}) CreateSnoozeTimer >>", 3, this.DevPort);
			if (this._snoozeTimerActive == true)
			{
				DebugOutput.WriteLine("StateDevice({0}) CreateSnoozeTimer :: Snooze Timer is already activated.", 3, this.DevPort);
			}
			else
			{
				// The snooze timer ticks every 60000 ms, which is one minute, so a snoozed alert
				// can reappear up to about a minute after its due time.
				this._snoozeCallBackTimer = new Timer();
				this._snoozeCallBackTimer.Tick += new System.EventHandler(this.SnoozeTimerTick);
				this._snoozeCallBackTimer.Interval = this._snoozeTimerInterval;
				this._snoozeCallBackTimer.Start();
				this._snoozeTimerActive = true;
			}
			DebugOutput.WriteLine("StateDevice({0}) CreateSnoozeTimer <<", 3, this.DevPort);
		}
		/// <summary>
		/// This method stops and disposes of the snooze timer.
		/// </summary>

		public void DestroySnoozeTimer()
		{
			DebugOutput.WriteLine("StateDevice({0}) DestroySnoozeTimer >>", 3, this.DevPort);
			// The last thing to get destroyed
			if (_snoozeTimerActive == false)
			{
				DebugOutput.WriteLine("StateDevice({0}) DestroySnoozeTimer :: Snooze Timer is already deactivated.", 3, this.DevPort);
			}
			else if (_snoozeCallBackTimer != null)
			{
				_snoozeTimerActive = false;
				_snoozeCallBackTimer.Stop();
				_snoozeCallBackTimer.Tick -= new System.EventHandler(this.SnoozeTimerTick);
				_snoozeCallBackTimer.Dispose();
				_snoozeCallBackTimer = null;
			}
			else
			{
				DebugOutput.WriteLine("StateDevice({0}) DestroySnoozeTimer :: The timer doesn't exist. We just tried to dispose of it again.", 3, this.DevPort);
			}

			DebugOutput.WriteLine("StateDevice({0}) DestroySnoozeTimer <<", 3, this.DevPort);
		}

		/// <summary>
		/// This method is a tick of the snooze timer, that
		/// when the time for an alert to show has subsided, it will run this to determine if 
		/// the alert should be rewarded to the user per he or she's choice for snooze.
		/// </summary>
		public void SnoozeTimerTick(object sender, EventArgs e)
		{
			DebugOutput.WriteLine("StateDevice({0}) SnoozeTimerTick >>", 3, this.DevPort);
			// The tick does nothing until the display list exists and at least one alert is
			// counted as snoozed.
			if ((this._listOfDisplayedAlerts != null) && (this._numberOfSnoozedAlerts > 0))
			{
				// Due tokens are gathered first and handled in a second loop because the display
				// list is read by index while it is being walked.
				ArrayList repopUpList = new ArrayList();
				foreach (AlertToken token in this._listOfDisplayedAlerts)
				{
					if ((token.LedmPopupAlert != null) || (!token.isLedmToken))
					{
						DateTime CurrentTime = DateTime.Now;
						// LEDM tokens are checked only once they have a popup form (LedmPopupAlert
						// set), so a snoozed LEDM token without a created popup is never re-shown by
						// this tick. CompareTo returns zero or more once now has reached
						// SpecificTimeToShow, so an alert is due at or after its stored time and
						// only while Repopup is still true.
						int elapsedTimeOverStoredTime = CurrentTime.CompareTo(token.AlertInfo.SpecificTimeToShow);
						if ((elapsedTimeOverStoredTime >= 0) && (token.AlertInfo.Repopup == true))
						{
							repopUpList.Add(token);
						}
					}
				}
				foreach (AlertToken current in repopUpList)
				{
					int currentIndex = this._listOfDisplayedAlerts.IndexOf(current);
					AlertToken token = (AlertToken)this._listOfDisplayedAlerts[currentIndex];
					DebugOutput.WriteLine("StateDevice({0}) SnoozeTimerTick :: The current time is now equal to or greater than the store time for this alert.", 3, this.DevPort);
					if ((token != null) && (token.isLedmToken))
					{
						if (token.LedmPopupAlert != null)
						{
							// The popup is made topmost only while Show runs, so it comes in front
							// of other windows without staying pinned above them afterwards.
							token.LedmPopupAlert.TopMost = true;
							token.LedmPopupAlert.Show();
							token.LedmPopupAlert.TopMost = false;
							if (token.AlertInfo != null)
							{
								// With more than one marker colour, the stored snooze entry is
								// split into one record per colour. Each record copies the first
								// alert detail's category and carries one colour, so every
								// per-colour entry the parent holds is removed.
								if ((token.MarkerColors != null) && (token.MarkerColors.Count > 1))
								{
									foreach (UiElementMapper.UiConsumableLabelCodes markerColor in token.MarkerColors)
									{
										AlertTableData colorAlertTableData = null;

										// Check for NULL detail data, else the subsequent data sets will fail
										if (token.LedmErrorCode.alertDetails[0]._alertDetailsData != null)
										{
											AlertTableData.UiAlertsDetails alertsDetails = new AlertTableData.UiAlertsDetails();
											alertsDetails._alertDetailsCategory = token.LedmErrorCode.alertDetails[0]._alertDetailsCategory;
											alertsDetails._alertDetailsData = markerColor;
											colorAlertTableData = new AlertTableData(token.LedmErrorCode.productStatusAlertID, token.LedmErrorCode.alertSeverity, alertsDetails, token.LedmErrorCode.Priority);
											this._parent.RemoveSnoozedLEDMAlert(this.DevPort, token.AlertInfo.SpecificTimeToShow, token.AlertInfo.TimeSpanTillShow, colorAlertTableData);
										}
									}
								}
								else
								{
									this._parent.RemoveSnoozedLEDMAlert(this.DevPort, token.AlertInfo.SpecificTimeToShow, token.AlertInfo.TimeSpanTillShow, token.LedmErrorCode);
								}
							}
						}
					} 
					else if ((token != null) && (token.AlertInfo != null))
					{
						this._parent.RemoveSnoozedAlert(this.DevPort, token.AlertInfo.SpecificTimeToShow, token.AlertInfo.TimeSpanTillShow, token.ErrorCodes);
					}
					// After a token is re-shown its snooze state is cleared (zero span, time now,
					// Repopup false), so later ticks skip it and the counter drops once per token.
					// This line reads token.AlertInfo without the null check used just above.
					token.AlertInfo.TimeSpanTillShow = new TimeSpan(0);
					token.AlertInfo.SpecificTimeToShow = DateTime.Now;
					token.AlertInfo.Repopup = false;
					this._numberOfSnoozedAlerts--;
				}
				// The timer stops itself when the counter reaches zero. The counter can still be
				// above zero while no due token remains, and then the timer keeps ticking every
				// interval.
				if (this._numberOfSnoozedAlerts == 0)
				{
					this.DestroySnoozeTimer();
				}
			}
			DebugOutput.WriteLine("StateDevice({0}) SnoozeTimerTick <<", 3, this.DevPort);
		}

		/// <summary>
		/// This method is used when snoozed alerts were loaded from the database through a persisitence event.
		/// It assumes that the actual alerts have already been reconciled, and that the existing list
		/// of snoozed alerts already have their sorting information set properly.
		/// </summary>
		/// <param name="actualAlerts"></param>
		public void RebootReactivationOfSnoozedAlerts(System.Collections.ArrayList actualAlerts)
		{
			// Every saved snooze entry that matches no current alert is queued for removal from
			// the parent store, so snoozes for conditions that cleared while the program was
			// closed are dropped.
			if ((this._snoozedAlertList != null) && (this._snoozedAlertList.Count > 0))
			{
				ArrayList removeTheseSnoozedAlerts = new ArrayList();
				foreach (SnoozedAlertInfo old in this._snoozedAlertList)
				{
					bool SnoozeAlertRemoveOK = false;
					if ((actualAlerts != null) && (actualAlerts.Count > 0))
					{
						foreach (AlertToken current in actualAlerts)
						{
							bool exchangeAlertTokens = false;
							if (current.isLedmToken)
							{
								if ((old.AlertTableData != null) && (CompareLEDMAlertStatesForSnoozedAlertRestart(current.LedmErrorCode, old.AlertTableData)))
								{
									exchangeAlertTokens = true;
									// A match marks the saved entry as kept, as does a non-LEDM match
									// below. Removal always goes through RemoveSnoozedLEDMAlert.
									SnoozeAlertRemoveOK = true;
								}
							}
							else
							{
								if (old.ErrorCodes != null)
								{
									if (this.CompareErrorCodeArraysForSnoozedAlertRestart(current.ErrorCodes, old.ErrorCodes))
									{
										exchangeAlertTokens = true;
										SnoozeAlertRemoveOK = true;
									}
								}
							}
							if (exchangeAlertTokens)
							{
								if (current.AlertInfo == null)
								{
									current.AlertInfo = new AlertInfo();
								}
								// The current token takes over the saved time span and target
								// time, and Repopup is set so SnoozeTimerTick re-shows it once
								// that time has passed.
								current.AlertInfo.TimeSpanTillShow = old.TimeSpanUntilShow;
								current.AlertInfo.SpecificTimeToShow = old.TimeToShow;
								current.AlertInfo.Repopup = true;
								// The counter and CreateSnoozeTimer run for every matching pair.
								// If one saved entry matches several current tokens, the counter
								// rises once per token; CreateSnoozeTimer returns early when the
								// timer is already running.
								this._numberOfSnoozedAlerts++;
								this.CreateSnoozeTimer();
							}
						}
					}

					if (SnoozeAlertRemoveOK == false)
					{
						removeTheseSnoozedAlerts.Add(old);
					}
				}
				if (removeTheseSnoozedAlerts.Count > 0)
				{
					foreach (SnoozedAlertInfo snoozeAlertToBeRemoved in removeTheseSnoozedAlerts)
					{
						this.Parent.RemoveSnoozedLEDMAlert
							(
							snoozeAlertToBeRemoved.PrinterID
							, snoozeAlertToBeRemoved.TimeToShow
							, snoozeAlertToBeRemoved.TimeSpanUntilShow
							, snoozeAlertToBeRemoved.AlertTableData
							);
					}
				}
			}
		}


		protected bool CompareErrorCodeArraysForSnoozedAlertRestart(System.Int16[] DeviceErrorCode, System.Int16[] SavedErrorCode)
		{
			// Arrays match only when they have the same length and the same value at each
			// position. For example, {3,5} matches {3,5} but not {5,3} or {3,5,0}.
			bool retVal = true;
			if (DeviceErrorCode.Length == SavedErrorCode.Length)
			{
				for (int i = 0; i < DeviceErrorCode.Length; i++)
				{
					if (DeviceErrorCode[i] != SavedErrorCode[i])
					{
						retVal = false;
						break;
					}
				}
			}
			else
			{
				retVal = false;
			}
			return retVal;
		}
		protected bool CompareLEDMAlertStatesForSnoozedAlertRestart(Com.HP.HPXML.AlertTableData DeviceAlertTableData, Com.HP.HPXML.AlertTableData SavedAlertTableData)
		{
			bool retVal = false;
			// LEDM alert states are matched on their ToString text, so any field that ToString
			// leaves out does not take part in the comparison.
			if (DeviceAlertTableData.ToString().Equals(SavedAlertTableData.ToString()))
			{
				retVal = true;
			}
			return retVal;
		}

		public delegate void PollingSwitchHandler(object sender, EventArgs e);
		public delegate void MasterSwitchRegisterHandler(object sender, EventArgs e);
		public delegate void MasterSwitchUnregisterHandler(object sender, EventArgs e);
		public delegate void NotifyDeviceIsInErrorHandler(object sender, EventArgs e);
		public delegate void NotifyDeviceIsOutOfErrorHandler(object sender, EventArgs e);
	} // end of StateDevice object
} // end of Namespace
