/*
 * Keeps per-printer alert state for a Windows Forms host: StateManager builds a StateDevice for
 * each LEDM device in the enumerated client device list, keys it by port name in _printerList, and
 * starts alert checks on print jobs, device service events and settings changes. A shared counter,
 * IsAlertSystemOn, holds how many devices have alerts running; the WMI print job monitor starts
 * when it leaves zero and shuts down when it returns to zero. Callbacks from other threads are
 * re-posted to the form's thread with BeginInvoke and awaited with EndInvoke, and the hashtables
 * are locked through their SyncRoot.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Management;  // For Win32-xxx needs...
using Com.HP.App.Alerts;
using Com.HP.App.HPTools;
using Com.HP.App.AppConstants;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPLibHelper;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.HPXML;
using Com.HP.HPXML.DD.LEDMObjects;
using Com.HP.HPXML.Mapper;
using HPServiceCommunicator;


namespace Com.HP.App.Alerts
{
	public class StateManager : System.Windows.Forms.Form, IMasterSwitch, IFUSEvents
	{

	#region Delegate Definitions

	/// <summary>
	/// Signatures matching the event handlers below, so each handler can post itself back onto the
	/// form's thread through BeginInvoke. CallDeviceConnected serves both DeviceConnected and
	/// DeviceDisconnected, which share its signature.
	/// </summary>
	private delegate void CallChangeEnumList(string devicePortName);
	private delegate void CallDeviceConnected(object sender, System.EventArgs e);
	private delegate void CallMasterSwitchCallBack(object sender, DevicePollingEventArgs e);
	private delegate void CallOnPrintJobChange(object sender, ManagementObject printJob);
	private delegate void CallOnPrinterJobChange(object sender, PrintJobChangeEventArgs e);
	private delegate bool CallServiceEventingCallback(EventingPacket.SubPacket packet);

	#endregion

	#region Constants

	/// <summary>
	/// Persistence key under which the SnoozedPersistance object is read at start-up and written by
	/// StoreSnoozedAlerts.
	/// </summary>
	public const string SNOOZED_PERSISTANCE = "SnoozedPersistance";

	#endregion	//End Constants

	#region Instance membership

	/// <summary>
	/// Maps a device port name to its StateDevice. Entries are added by InitializeALEDMXMLDevice
	/// and removed by ChangeEnumListRemove; most readers and writers lock its SyncRoot first.
	/// </summary>
	private Hashtable _printerList;
	private EnumerateClientDeviceList _deviceList;
	/// <summary>
	/// Count of devices whose alerts are running, read and written through IsAlertSystemOn. It
	/// rises by one per device that starts alerts and falls by one when such a device is switched
	/// off, suspended or turned off; the step from 0 to 1 starts the WMI print job monitor and the
	/// step back to 0 shuts it down.
	/// </summary>
	private int _alertSystemOn;
	/// <summary>
	/// Only stored and returned through IsNotificationSystemOn; no logic in this class reads it.
	/// </summary>
	private bool _notificationSystemOn;  
	/// <summary>
	/// True while RegisterForPrinterEvent has started a PrintJobMonitor and no
	/// UnRegisterForPrinterEvent has followed; callers test it before starting so one monitor is
	/// created per on-period.
	/// </summary>
	private bool _registeredwithPrintMonitor;
	/// <summary>
	/// Number of state devices whose device service subscription succeeded. Incremented in
	/// SubscribeToServiceEvents and decremented in RemoveServiceEventSubscription, in both cases
	/// only when the service reports success.
	/// </summary>
	private int _ledmDevicesRegisteredForEvents;

	/// <summary>
	/// Master switch manager passed in by the creator; devices are registered and unregistered with
	/// it by port name, and it calls back through MasterSwitchCallBack.
	/// </summary>
	private DevicePollingMasterSwitchManager _dpmsm;
	/// <summary>
	/// WMI-based job watcher, created by RegisterForPrinterEvent and stopped and disposed by
	/// ShutDown.
	/// </summary>
	private PrintJobMonitor _printJobMonitor;
	/// <summary>
	/// Per-printer queue watcher, created by the first RegisterForPrintQueueEvent and set back to
	/// null by ShutDown so the next registration builds a new one.
	/// </summary>
	private PrintQueueMonitor _printQueueMonitor;	
	/// <summary>
	/// Keys are WMI job ids as boxed uint, values the printer name cut from the job's Name. A
	/// printer's entries are cleared when its alerts are switched off, turned off or resumed, or
	/// when an unknown device first connects, so its later jobs are processed again.
	/// </summary>
	private Hashtable _currentWMIPrintJobs;  //used for tracking passed in WMI print jobs to make sure we handle them only once.

	/// <summary>
	/// Port name to ClientDevice for devices known to be disconnected. SuspendAllDevicePolling,
	/// ResumeAllDevicePolling and TurnOffAllDevicePolling do nothing for a port listed here, and
	/// DeviceDisconnected uses it to ignore repeat disconnect events.
	/// </summary>
	private Hashtable _trackingDisconnectedDevices;

	/// <summary>
	/// Tray UI holding the per-printer turn-on and turn-off alert entries and the alert state set
	/// from error tokens.
	/// </summary>
	private ToolBoxSysTray _systray;
	/// <summary>
	/// Snoozed alerts restored at start-up and written back by StoreSnoozedAlerts; stays null until
	/// loaded or until an AddSnoozed call creates it.
	/// </summary>
	private SnoozedPersistance _snoozedPersistance;
	/// <summary>
	/// Set to true when a connected device has no state saved under its model and port key; passed
	/// to BeginAlertsSequence for every LEDM device at start-up, and nothing in this class sets it
	/// back to false.
	/// </summary>
	private bool _calledByInstaller;

	#endregion  //End Instance Membership

	#region Constructor

	/// <summary>
	/// Builds all device state before returning: the window handle is created so later marshalling
	/// works, the tables are made, every LEDM device is initialized, and only then are the
	/// enumeration add and remove handlers attached. deviceList and its DeviceList must be
	/// non-null, since the first statement reads DeviceList.Count.
	/// </summary>
	public StateManager(EnumerateClientDeviceList deviceList, DevicePollingMasterSwitchManager DPMSM)
	{	HPDebug.DebugOutput.WriteLine("StateManager() Constructor - DeviceList count = {0}>>", HPDebug.MEDIUM_VERBOSITY, deviceList.DeviceList.Count);

		// Must be false before InitialDeviceProcessing runs, because InitializeALEDMXMLDevice may
		// set it and InitialDeviceProcessing then reads it for every device.
		_calledByInstaller = false;

		// Required for Win Form Designer support
		InitializeComponent();

		// All three tables exist before InitialDeviceProcessing, which fills _printerList and may
		// add offline devices to _trackingDisconnectedDevices.
		_printerList = new System.Collections.Hashtable();
		_currentWMIPrintJobs = new System.Collections.Hashtable();
		_trackingDisconnectedDevices = new System.Collections.Hashtable();

		// Counters start at zero; InitializeALEDMXMLDevice raises _alertSystemOn and, through
		// SubscribeToServiceEvents, _ledmDevicesRegisteredForEvents for each device that comes up
		// with alerts running.
		_alertSystemOn = 0;
		_notificationSystemOn = false;
		_registeredwithPrintMonitor = false;
		_deviceList = deviceList;

		_dpmsm = DPMSM;

		_ledmDevicesRegisteredForEvents = 0;

		// The tray is given this manager and must exist before device initialization, which adds
		// each printer to its turn-on or turn-off list.
		_systray = new ToolBoxSysTray(this);
		
		// Null here so the first RegisterForPrintQueueEvent creates the queue monitor.
		_printQueueMonitor = null;

		//Do all initial polling processing here
		//run through the device list
		InitialDeviceProcessing();

		//Register for device enum changes
		RegisterForEnumChanged(_deviceList);

		// The WMI job monitor is started here only when some device has alerts running and no
		// device service subscription succeeded. Example: two devices come up running and both
		// subscriptions succeed, so _ledmDevicesRegisteredForEvents is 2 and the monitor is not
		// started; had both failed it would be 0 and the monitor would start.
		if (_alertSystemOn > 0)
		{
			if (!_registeredwithPrintMonitor)	//if we don't call RegisterForPrinterEvent for every device.
			{
				if (_ledmDevicesRegisteredForEvents == 0)  //if we don't have any ledm iodevices
				{
					RegisterForPrinterEvent();
					_registeredwithPrintMonitor = true; 
					// Retries the service subscription for every state device;
					// SubscribeToServiceEvents skips devices that are not LEDM or are already
					// registered, and a failure is only logged.
					foreach (StateDevice sd in _printerList.Values)
					{
						// A one-element array whose single entry keeps the enum's default value.
						ServiceCommunicator.EventTypes[] types = new ServiceCommunicator.EventTypes[1];

						if (!SubscribeToServiceEvents(types, sd))
						{
							HPDebug.DebugOutput.WriteLine("StateManager constructor: Failed register " + sd.ToString() + " to the laserjet service", HPDebug.MEDIUM_VERBOSITY);
						}
					}
				}
			}
		}
		HPDebug.DebugOutput.WriteLine("StateManager() Constructor <<", HPDebug.MEDIUM_VERBOSITY);	
	}

	#endregion  //End Constructor


	#region Public Interface

	/// <summary>
	/// state of alert testing is provided by the services... 
	/// the test harness calls AlertTestingStarted and AlertTestingStopped.
	/// </summary>
	public int IsAlertSystemOn
	{
		get
		{
			return _alertSystemOn;
		}
		// The setter stores the value with no range check; each caller that decrements tests for a
		// nonzero value first.
		set
		{
			_alertSystemOn = value;
		}
	}

	public bool IsNotificationSystemOn	//only used for desktop and popup alerts
	{
		get
		{
			return _notificationSystemOn;
		} 
		set
		{
			_notificationSystemOn = value;
		}
	}

	/// <summary>
	/// Returns the field itself, so callers see and can change the same entries this class locks.
	/// </summary>
	public Hashtable GetPrinterList
	{
		get
		{
			return _printerList;
		}
	}

	/// <summary>
	/// Keys are port names; an unknown key gives null instead of throwing.
	/// </summary>
	public StateDevice GetStateDevice(String deviceRef) //Need to change this to port name...  
	{
		if (_printerList.ContainsKey(deviceRef))
		{
			return (StateDevice)_printerList[deviceRef];
		}
		return null;
	}

	#endregion

	//------------------------------------------------------------------------
	#region DEVICE INITIALIZATION
	/// <summary>
	/// Called by the constructor.
	/// Initializes every LEDM device in the device list, restores the snoozed alerts
	/// and starts the first alert check for each device.
	/// </summary>
	private void InitialDeviceProcessing()
	{
		HPDebug.DebugOutput.WriteLine("StateManager() InitialDeviceProcessing >>", HPDebug.MEDIUM_VERBOSITY);
		// Runs three passes in a set order: create every LEDM state device, restore snoozed alerts
		// onto those devices, then start each device's first alert check. Snoozes need the state
		// devices to exist, and the first check runs after they are in place. A null DeviceList
		// skips all three passes.
		Hashtable hash = _deviceList.DeviceList;

		if (hash != null)
		{
			HPDebug.DebugOutput.WriteLine("StateManager() InitialDeviceProcessing... devices retrieved from _deviceList is not null.  This is a good thing.", HPDebug.MEDIUM_VERBOSITY);

			// Non-LEDM devices are passed over here and in the last pass.
			foreach (ClientDevice dev in hash.Values)
			{
				if (dev.IsLedmDataModel)
				{
					HPDebug.DebugOutput.WriteLine("StateManager()InitialDeviceProcessing-Dana", HPDebug.MEDIUM_VERBOSITY);
					HPDebug.DebugOutput.WriteLine("InitializeALEDMXMLDevice", HPDebug.MEDIUM_VERBOSITY);
					InitializeALEDMXMLDevice(dev);
					HPDebug.DebugOutput.WriteLine("InitializeALEDMXMLDevice - Done", HPDebug.MEDIUM_VERBOSITY);
				}
			}
			HPDebug.DebugOutput.WriteLine("StateManager() InitialDeviceProcessing... done with foreach loop calling InitializeADevice().", HPDebug.MEDIUM_VERBOSITY);

			// A null result or an empty collection skips restoration; the cast throws if an object
			// of another type is stored under the key.
			_snoozedPersistance = (SnoozedPersistance)Com.HP.App.HPTools.PersistenceManager.GetObject(SNOOZED_PERSISTANCE);

			if (_snoozedPersistance != null)
			{
				ArrayList snoozedAlerts = _snoozedPersistance.CollectionOfAlerts;
				if ((snoozedAlerts != null)&&(snoozedAlerts.Count > 0))
				{
					HPDebug.DebugOutput.WriteLine("StateManager() InitialDeviceProcessing... sparray retrieved from _snoozedPersistance is not null.  This is a good thing.", HPDebug.MEDIUM_VERBOSITY);
					foreach (SnoozedPersistance.SnoozedAlertPacket packet in snoozedAlerts)
					{
						// The Hashtable indexer gives null for a missing key, so a snooze for a
						// port that is no longer listed is dropped. Snoozes for a disconnected
						// device are skipped too, though nothing here removes them from the stored
						// collection.
						StateDevice tempDevice = (StateDevice)_printerList[packet.printerID];
						if ((tempDevice != null)&&(tempDevice.DeviceConnected))
						{
							SnoozedAlertInfo snoozedAlert = new SnoozedAlertInfo(packet.printerID, packet.timeToShow, packet.timeSpanUntilShow, packet.errorCodes, packet.alertTableData);
							tempDevice.AddSnoozeAlert(snoozedAlert);
						}
					}
				}
			}

			foreach (ClientDevice dev in hash.Values)
			{
				if (dev.IsLedmDataModel)
				{
					// The cast holds because InitializeALEDMXMLDevice is the only code that adds
					// to _printerList and it adds LEDMXMLStateDevice objects. Devices that were
					// offline or failed initialization have no entry and are skipped.
					LEDMXMLStateDevice ledmDevice = (LEDMXMLStateDevice)GetStateDevice(dev.PortName);
					if (ledmDevice != null)
					{
						// _calledByInstaller is one shared flag, so if any device lacked
						// model-keyed state, every device's first check receives true.
						ledmDevice.BeginAlertsSequence(AlertTriggerMode.EventInitiated, _calledByInstaller);
					}
				}
			}
			Com.HP.App.HPAppTools.AppUtilities.RefreshMemory();
			HPDebug.DebugOutput.WriteLine("StateManager() InitialDeviceProcessing <<", HPDebug.MEDIUM_VERBOSITY);
		}
	}

	/// <summary>
	/// Creates or restores the state device of a LEDM device and registers it for alerts processing.
	/// </summary>
	/// <param name="device"> </param>
	private void InitializeALEDMXMLDevice(ClientDevice device)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() InitializeALEDMXMLDevice >>", HPDebug.MEDIUM_VERBOSITY);
		// Reads the device's XmlObjectManager and model through the ClientDevice indexer; work is
		// done only when the manager is an LedmXmlObjectManager, otherwise the method just logs
		// and returns.
		XmlObjectManager xmlObjectManager = (XmlObjectManager) device["XmlObjectManager"];
		string modelName = (string) device["Model"];
		HPDebug.DebugOutput.WriteLine("StateManager() after device", HPDebug.MEDIUM_VERBOSITY);

		if (xmlObjectManager is LedmXmlObjectManager)
		{
			// The handlers are attached before the connected test, so a device that is offline now
			// is still picked up by DeviceConnected when it appears.
			xmlObjectManager.DeviceConnected += new XmlObjectManager.DeviceConnectedEventHandler(this.DeviceConnected);
			xmlObjectManager.DeviceDisconnected += new XmlObjectManager.DeviceDisconnectedEventHandler(this.DeviceDisconnected);

			// An offline device is only recorded as disconnected; no state device is built until
			// DeviceConnected removes the record and calls this method again. Hashtable.Add throws
			// ArgumentException if the port is already recorded.
			if (!xmlObjectManager.IsDeviceConnected)
			{
				Object trackingdevice = _trackingDisconnectedDevices.SyncRoot;
				Monitor.Enter(trackingdevice);
				try
				{
					_trackingDisconnectedDevices.Add(device.PortName, device);
				}
				finally
				{
					//exit mutex
					Monitor.Exit(trackingdevice);
				}//try-catch
			}
			else
			{
				// Poll rates are stored as seconds in strings and turned into milliseconds, with 6
				// and 10 seconds when missing: no NotificationPollRate gives 6 * 1000 = 6000 ms,
				// an AlertPollRate of "15" gives 15000 ms. A non-numeric value makes int.Parse
				// throw, and the exception escapes this method before any state device is made.
				string notificationPollRate = (string) device["NotificationPollRate"];
				if (notificationPollRate == null)
				{
					HPDebug.DebugOutput.WriteLine("StateManager() InitializeALEDMXMLDevice: Notification poll rate is null - set to 6", HPDebug.MEDIUM_VERBOSITY);
					notificationPollRate = "6";
				}
				int notificationInterval = int.Parse(notificationPollRate);
				notificationInterval *= 1000;

				string alertPollRate = (string) device["AlertPollRate"];
				if (alertPollRate == null)
				{
					HPDebug.DebugOutput.WriteLine("StateManager() InitializeALEDMXMLDevice: Alert poll rate is null - set to 10", HPDebug.MEDIUM_VERBOSITY);
					alertPollRate = "10";
				}
				int alertInterval = int.Parse(alertPollRate);
				alertInterval *= 1000;

				// Saved state is looked up first under model and port. If that misses,
				// _calledByInstaller is set and a second lookup under the port alone is made, but
				// only when PersistenceManager reports an object for that port.
				LEDMXMLStateDevice stateDevice = (LEDMXMLStateDevice)PersistenceManager.GetObject(modelName, device.PortName, "LEDMXMLStateDevice");
				if (stateDevice == null)
				{
					_calledByInstaller = true;
					if (PersistenceManager.ObjectExists(device.PortName))
					{
						stateDevice = (LEDMXMLStateDevice)PersistenceManager.GetObject(device.PortName, "LEDMXMLStateDevice");
					}
				}

				// With no saved state, a new device takes its popup, tray and printing-alert
				// switches from the ClientDevice, turns alerts and both supplies alert kinds on,
				// and keeps ShowAlertsAnytime false unless the AnytimeAlerts preference can be
				// read. The (bool) casts throw if those ClientDevice values are missing, and that
				// exception is not caught here.
				if (stateDevice == null)
				{
					HPDebug.DebugOutput.WriteLine("StateManager() InitializeALEDMXMLDevice: stateDevice not persisted, initializng. ", HPDebug.MEDIUM_VERBOSITY);
					stateDevice = new LEDMXMLStateDevice(device.PortName, device.FriendlyName, device.PortName, this);
					stateDevice.Popup = (bool) device["isPopUpOn"];
					stateDevice.Systray = (bool) device["isSystrayOn"];
					stateDevice.PrintingAlerts = (bool) device["isPrintingAlertsOn"];
					stateDevice.NotificationTimerInterval = notificationInterval;
					stateDevice.AlertTimerInterval = alertInterval;
					stateDevice.AlertSystemOn = true;
					stateDevice.LEDMDevice = true;
					stateDevice.ShowAlertsAnytime = false;
					stateDevice.LEDMGuid = device.DevGuid;
					// A missing or unreadable preference is logged and the false value set above
					// is kept.
					try
					{
						stateDevice.ShowAlertsAnytime = (bool) Preferences.GetValue("AnytimeAlerts");
						HPDebug.DebugOutput.WriteLine("StateManager() InitializeALEDMXMLDevice: AnytimeAlerts set from Preferneces object to: " + stateDevice.ShowAlertsAnytime, HPDebug.MEDIUM_VERBOSITY);
					}
					catch (Exception ex)
					{
						HPDebug.DebugOutput.WriteLine("StateManager() InitializeALEDMXMLDevice: Exception thrown in prefernces acessing AnytimeAlerts: " + ex.Message, HPDebug.MEDIUM_VERBOSITY);
					}
					stateDevice.SuppliesAlertsErrors = true;
					stateDevice.SuppliesAlertsWarnings = true;
				}
				else
				{
					// Restored state keeps its saved user switches; only identity, parent, timer
					// intervals, the LEDM flag and the guid are set from the current device, so
					// the restored object points at this manager and this device.
					HPDebug.DebugOutput.WriteLine("StateManager() InitializeALEDMXMLDevice: persisted stateDevice settings retrieved. ", HPDebug.MEDIUM_VERBOSITY);
					stateDevice.DevAddress = device.PortName;
					stateDevice.DevName = device.FriendlyName;
					stateDevice.DevPort = device.PortName;
					stateDevice.Parent = this;
					stateDevice.NotificationTimerInterval = notificationInterval;
					stateDevice.AlertTimerInterval = alertInterval;
					stateDevice.LEDMDevice = true;
					stateDevice.LEDMGuid = device.DevGuid;
				}

				// Everything from here is in one try: if fetching or casting the AlertsPageMapper
				// throws, the device is neither saved nor listed, no events are hooked and the
				// counter is not touched. HasSuppliesAlertsFunctionality is set only after the
				// mapper is obtained.
				try
				{
					LedmAlertsUiElementMapper alertsMapper = (LedmAlertsUiElementMapper) xmlObjectManager.GetUiElementMapper("AlertsPageMapper");
					stateDevice.HasSuppliesAlertsFunctionality = true;

					// State is saved under model and port before the device is listed; the
					// port-only key is read above but not written here.
					PersistenceManager.SetObject(modelName, stateDevice.DevPort, "LEDMXMLStateDevice", stateDevice);
					_printerList[stateDevice.DevPort] = stateDevice;
					stateDevice.ClientDevice = device;

					// A device counts as running when alerts are on and at least one alert kind is
					// on. A running device is registered with the master switch once and shown in
					// the tray's turn-off list; any other device goes in the turn-on list.
					if ((stateDevice.AlertSystemOn)&&((stateDevice.PrintingAlerts)||(stateDevice.SuppliesAlertsErrors)||(stateDevice.SuppliesAlertsWarnings)))
					{
						if (!stateDevice.RegisteredWithMasterSwitch)
						{
							RegisterWithMasterSwitch(stateDevice.DevPort);
							stateDevice.RegisteredWithMasterSwitch = true;
						}
						_systray.AddPrinterToTurnOffAlerts(stateDevice.DevPort, stateDevice);
					}
					else
					{
						_systray.AddPrinterToTurnOnAlerts(stateDevice.DevPort, stateDevice);
					}

					// Master switch requests and error-state changes raised by the state device
					// are routed to the handlers in this class, which update master switch
					// registration and the tray.
					stateDevice.MasterSwitchRegisterEvent += new StateDevice.MasterSwitchRegisterHandler(this.stateDevice_MasterSwitchRegisterEvent);
					stateDevice.MasterSwitchUnregisterEvent += new StateDevice.MasterSwitchUnregisterHandler(this.stateDevice_MasterSwitchUnregisterEvent);
					stateDevice.NotifyDeviceIsInErrorEvent += new StateDevice.NotifyDeviceIsInErrorHandler(this.stateDevice_NotifyDeviceIsInErrorEvent);
					stateDevice.NotifyDeviceIsOutOfErrorEvent += new StateDevice.NotifyDeviceIsOutOfErrorHandler(this.stateDevice_NotifyDeviceIsOutOfErrorEvent);

					// Same running test as above. For a running device the print queue is watched,
					// the service subscription is tried, and the counter rises by one, so the
					// counter matches the running devices initialized here.
					if ((stateDevice.AlertSystemOn)&&((stateDevice.PrintingAlerts)||(stateDevice.SuppliesAlertsErrors)||(stateDevice.SuppliesAlertsWarnings)))
					{
						RegisterForPrintQueueEvent(stateDevice);
						ServiceCommunicator.EventTypes[] types = new ServiceCommunicator.EventTypes[1];
						SubscribeToServiceEvents(types, stateDevice);
						IsAlertSystemOn += 1;
					}
					// Initialized and DeviceConnected are set last, after the device is listed and
					// registered; the suspend, resume and turn-off paths test Initialized to avoid
					// repeating their work.
					stateDevice.Initialized = true;
					stateDevice.DeviceConnected = true;
				}
				catch (Exception ex)
				{
					HPDebug.DebugOutput.WriteLine("StateManager() InitializeALEDMXMLDevice: Exception, probably trying to get data from the device: {0}", 5, ex.Message);
				}
			}
		}
		HPDebug.DebugOutput.WriteLine("StateManager() InitializeALEDMXMLDevice <<", HPDebug.MEDIUM_VERBOSITY);
	}
	#endregion
	//------------------------------------------------------------------------

	//------------------------------------------------------------------------
	#region MASTER SWITCH METHODS
	/// <summary>
	/// Applies new alert settings to a device and persists them.
	/// </summary>
	/// <param name="devicePortName"> </param>
	/// <param name="AlertsOn"> </param>
	/// <param name="Popup"> </param>
	/// <param name="Systray"> </param>
	/// <param name="Desktop"> </param>
	/// <param name="SuppliesWarnings"> </param>
	/// <param name="SuppliesErrors"> </param>
	/// <param name="PrintingAlerts"> </param>
	/// <param name="ShowAnytime"> </param>
	public void UpdateAlertsSettingsForADevice(string devicePortName, 
													bool AlertsOn, 
													bool Popup, 
													bool Systray, 
													bool Desktop,
													bool SuppliesWarnings, 
													bool SuppliesErrors, 
													bool PrintingAlerts,
													bool ShowAnytime)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() UpdateAlertsSettingsForADevice >>", HPDebug.MEDIUM_VERBOSITY);
		// An unknown port is ignored apart from the memory refresh; modelName is read only for a
		// known device and is the persistence key below.
		StateDevice tempDevice = (StateDevice)_printerList[devicePortName];
		String modelName = (tempDevice != null) ? (String)tempDevice.ClientDevice["Model"] : null;

		if (tempDevice != null)
		{
			// Switching alerts off saves the setting first, then takes one off the counter if the
			// device was counted (running, with alerts and an alert kind on), unregisters, drops
			// the device's queued job ids and clears its timer and shown alerts.
			if (!AlertsOn) 
			{
				// counted is taken before AlertSystemOn is cleared, because the running test needs
				// the old value. Example: a running device with only PrintingAlerts set is
				// counted, so the counter drops from 3 to 2; a device with every alert kind off
				// was never counted and leaves it at 3.
				bool counted = (tempDevice.Initialized)&&(tempDevice.AlertSystemOn)&&((tempDevice.PrintingAlerts)||(tempDevice.SuppliesAlertsErrors)||(tempDevice.SuppliesAlertsWarnings));
				tempDevice.AlertSystemOn = AlertsOn;

				if (tempDevice.LEDMDevice)        //set persistence
				{
					PersistenceManager.SetObject(modelName, tempDevice.DevPort, "LEDMXMLStateDevice", tempDevice);
				}
				else 
				{
					PersistenceManager.SetObject(tempDevice.DevName, tempDevice.DevPort, "PLSXMLStateDevice", tempDevice);
				}

				int temp = IsAlertSystemOn;
				if ((temp!=0)&&(counted))
				{
					temp--;
					IsAlertSystemOn = temp;
					// When the last running device goes, UnRegisterForPrinterEvent stops both the
					// WMI job monitor and the print queue monitor.
					if (temp== 0 && _registeredwithPrintMonitor)
					{
						_registeredwithPrintMonitor = false;
						UnRegisterForPrinterEvent();
					}  
				}

				// Initialized is cleared only when the device was registered with the master
				// switch; otherwise it keeps its value.
				if (tempDevice.RegisteredWithMasterSwitch)
				{
					UnRegisterDeviceForMasterSwitchNotifications(tempDevice.DevPort);
					tempDevice.RegisteredWithMasterSwitch = false;
					//This is what fixes the problems
					if (tempDevice.Initialized)
					{
						tempDevice.Initialized = false;
					}
				}
				// The tray now offers to turn alerts back on for this printer.
				_systray.AddPrinterToTurnOnAlerts(tempDevice.DevPort, tempDevice);

				Object syncRoot = _currentWMIPrintJobs.SyncRoot;
				//enter mutex
				Monitor.Enter(syncRoot);
				try
				{
					// Matching job ids are gathered first and removed after the loop, because
					// removing Hashtable entries while enumerating its Keys throws
					// InvalidOperationException. Jobs match on DevName, compared with the printer
					// name ActivePrintJob stored.
					ArrayList keysToRemove = new ArrayList();
					bool printJobRemovalRequired = false;
					foreach(uint key in _currentWMIPrintJobs.Keys)
					{
						string printerName = (string)_currentWMIPrintJobs[key];
						if(printerName == tempDevice.DevName)
						{
							keysToRemove.Add(key);
							printJobRemovalRequired = true;
						}
					}
					if(printJobRemovalRequired == true)
					{
						foreach(uint jobKey in keysToRemove)
						{
							_currentWMIPrintJobs.Remove(jobKey);
						}
					}
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}//try-catch

				// The alert timer is removed, shown alerts are withdrawn and the device's polling
				// properties reset, so the next start begins with no old alerts on screen.
				tempDevice.DestroyAlertTimer();
				tempDevice.RetractAllAlerts();
				tempDevice.ResetAllAlertsPollingProperites();
			}
			else	//alerts are on
			{
				// Deltas record how each notification switch changes: 0 unchanged, 1 turned on, 2
				// turned off. Example: Popup was true and the new Popup is false, so popDelta is
				// 2; Systray false to true gives systrayDelta 1. They are passed on only in the
				// branch for a device that was already running.
				int popDelta = 0;
				int systrayDelta = 0;

				if(tempDevice.Popup)
				{
					if (!Popup)
					{
						popDelta = 2;
					}
				}
				else
				{
					if (Popup)
					{
						popDelta = 1;
					}
				}
				if(tempDevice.Systray)
				{
					if (!Systray)
					{
						systrayDelta = 2;
					}
				}
				else
				{
					if (Systray)
					{
						systrayDelta = 1;
					}
				}

				// Already running: all settings are copied and saved and a forced check is run,
				// while the counter, master switch and queue registration are left as they are
				// because the device is already counted.
				if (tempDevice.AlertSystemOn)   //if alerts are on
				{
					if ((tempDevice.PrintingAlerts)||(tempDevice.SuppliesAlertsErrors)||(tempDevice.SuppliesAlertsWarnings))
					{
						tempDevice.Popup = Popup;
						tempDevice.Systray = Systray;
						tempDevice.SuppliesAlertsWarnings = SuppliesWarnings;
						tempDevice.SuppliesAlertsErrors = SuppliesErrors;
						tempDevice.PrintingAlerts = PrintingAlerts;
						tempDevice.AlertSystemOn = AlertsOn;
						tempDevice.ShowAlertsAnytime = ShowAnytime;

						if (tempDevice.LEDMDevice)              //set persistence
						{
							PersistenceManager.SetObject(modelName, tempDevice.DevPort, "LEDMXMLStateDevice", tempDevice);
						}
						else 
						{
							PersistenceManager.SetObject(modelName, tempDevice.DevPort, "PLSXMLStateDevice", tempDevice);
						}
						tempDevice.BeginAlertsSequence(AlertTriggerMode.ForceTriggered, false);
						tempDevice.UserModifiedAlertNotificationMethod(popDelta, systrayDelta, 0);	//put it back in because once again we have to check for pendent or active alerts

						Com.HP.App.HPAppTools.AppUtilities.RefreshMemory();
						HPDebug.DebugOutput.WriteLine("StateManager() UpdateAlertsSettingsForADevice <<", HPDebug.MEDIUM_VERBOSITY);
						return;
					}
				}

				// Reached when the device was not running, either with alerts off or with no alert
				// kind on. Supplies alert kinds are kept only when the device has that
				// functionality; otherwise both are forced to false.
				tempDevice.Popup = Popup;
				tempDevice.Systray = Systray;
				tempDevice.AlertSystemOn = AlertsOn;
				tempDevice.ShowAlertsAnytime = ShowAnytime;

				if (tempDevice.HasSuppliesAlertsFunctionality)
				{
					tempDevice.SuppliesAlertsWarnings = SuppliesWarnings;
					tempDevice.SuppliesAlertsErrors = SuppliesErrors;
				}
				else
				{
					tempDevice.SuppliesAlertsWarnings = false;
					tempDevice.SuppliesAlertsErrors = false;
				}
				tempDevice.PrintingAlerts = PrintingAlerts;

				if (tempDevice.LEDMDevice)        //set persistence
				{
					PersistenceManager.SetObject(modelName, tempDevice.DevPort, "LEDMXMLStateDevice", tempDevice);
				}
				else 
				{
					PersistenceManager.SetObject(modelName, tempDevice.DevPort, "PLSXMLStateDevice", tempDevice);
				}

				// The device is counted here whatever alert kinds were chosen. The WMI job monitor
				// starts while the counter is still 0 and no monitor is registered, before the
				// counter goes to 1.
				int temp = IsAlertSystemOn;
				if ((temp == 0)&&(!_registeredwithPrintMonitor))
				{
					RegisterForPrinterEvent();
					_registeredwithPrintMonitor = true; 
				}
				temp = IsAlertSystemOn + 1;
				IsAlertSystemOn = temp;

				//Register for master switch notifications
				if (!tempDevice.RegisteredWithMasterSwitch)
				{
					//Register for target device connect/Disconnect
					RegisterWithMasterSwitch(tempDevice.DevPort);
					tempDevice.RegisteredWithMasterSwitch = true;
				}

				// The device is marked initialized, its print queue registered and its tray entry
				// switched to turn-off, and a forced check runs at once.
				if (!tempDevice.Initialized)
				{
					tempDevice.Initialized = true;
				}
				RegisterForPrintQueueEvent(tempDevice);
				_systray.AddPrinterToTurnOffAlerts(tempDevice.DevPort, tempDevice);
				tempDevice.BeginAlertsSequence(AlertTriggerMode.ForceTriggered, false);  //immediately look for any alerts after a configuration change
			}
		}
		Com.HP.App.HPAppTools.AppUtilities.RefreshMemory();

		HPDebug.DebugOutput.WriteLine("StateManager() UpdateAlertsSettingsForADevice <<", HPDebug.MEDIUM_VERBOSITY);
	}
	#endregion
	//------------------------------------------------------------------------

	//------------------------------------------------------------------------
	#region DEVICE AND SERVICE PROCESSING
	public bool SubscribeToServiceEvents(ServiceCommunicator.EventTypes[] types, StateDevice stateDevice)
	{
		// Subscribes only LEDM devices not yet registered; any other device returns false without
		// calling the service. On success the device is flagged and
		// _ledmDevicesRegisteredForEvents rises, so a second call for the same device returns
		// false and does nothing. Events arrive through ServiceEventingCallback.
		HPDebug.DebugOutput.WriteLine("StateManager:SubscribeToServiceEvents >>", HPDebug.MEDIUM_VERBOSITY);
		bool subscribed = false;

		if ((stateDevice.LEDMDevice)&&(!stateDevice.RegisteredWithService))
		{
			foreach(ServiceCommunicator.EventTypes h in types)
			{
				HPDebug.DebugOutput.WriteLine("type = {0}", HPDebug.MEDIUM_VERBOSITY, h.ToString());
			}
			{
				IHPLaserJetService HPLJService = HPLaserJetServiceWrapper.Instance();

				subscribed = HPLJService.SubscribeToEvents(stateDevice.LEDMGuid,
						types, new ServiceCommunicator.EventingCallBack(ServiceEventingCallback));

				if (subscribed)
				{
					_ledmDevicesRegisteredForEvents++;
					stateDevice.RegisteredWithService = true;
				}
			}
		}
		HPDebug.DebugOutput.WriteLine("StateManager:SubscribeToServiceEvents - success flag = {0} ", HPDebug.MEDIUM_VERBOSITY, subscribed);
		return subscribed;
	}
	/// <summary>
	/// Forwards an event-type change for an LEDM device's guid to the service with the remove flag
	/// passed through; nothing here changes the registration flag or the counter.
	/// </summary>
	public void UpdateServiceEventSubsciptions(ServiceCommunicator.EventTypes[] types, StateDevice stateDevice, bool remove)
	{
		if (stateDevice.LEDMDevice)
		{
			IHPLaserJetService HPLJService = HPLaserJetServiceWrapper.Instance();
			HPDebug.DebugOutput.WriteLine("StateManager() UpdateServiceEventSubsciptions(), adding? {0}", HPDebug.MEDIUM_VERBOSITY, remove.ToString());

			HPLJService.UpdateEventSubscription(stateDevice.LEDMGuid, types, remove);
		}
	}
	/// <summary>
	/// The service is asked to drop the subscription only for a device flagged as registered; the
	/// flag and counter change only when the service reports success, so a failed removal leaves
	/// the device registered and a later call tries again.
	/// </summary>
	public void RemoveServiceEventSubscription(StateDevice stateDevice)
	{
		IHPLaserJetService HPLJService = HPLaserJetServiceWrapper.Instance();

		if (stateDevice.RegisteredWithService)
		{
			bool removed = HPLJService.RemoveEventSubscription(stateDevice.LEDMGuid);

			if (removed)
			{
				_ledmDevicesRegisteredForEvents--;
				stateDevice.RegisteredWithService = false;
			}
		}
	}
	#endregion
	//------------------------------------------------------------------------

	//------------------------------------------------------------------------
	#region DEVICE CONNECTIVITY METHODS
	/// <summary>
	/// Called by XMLOBJECTMANAGER
	/// </summary>
	/// <param name="sender"> </param>
	/// <param name="e"> </param>
	private void DeviceDisconnected(object sender, EventArgs e)
	{
		HPDebug.DebugOutput.WriteLine("StateManager.DeviceDisconnected() DeviceDisconnected >>", HPDebug.MEDIUM_VERBOSITY);
		// From another thread the call is re-posted to the form's thread and this thread waits for
		// it; on the form's thread it does the work. A disconnect for a port already in
		// _trackingDisconnectedDevices is ignored.
		if (this.InvokeRequired)
		{
			HPDebug.DebugOutput.WriteLine("StateManager() DeviceDisconnected Has to merge threads", HPDebug.MEDIUM_VERBOSITY);

			try
			{
				IAsyncResult ipar = BeginInvoke(new CallDeviceConnected(this.DeviceDisconnected), new object[] {sender, e});
				EndInvoke(ipar);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.DeviceDisconnected() Exception occurred: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}
		else
		{
			XmlObjectManager xmlObjectManager = (XmlObjectManager) sender;

			HPDebug.DebugOutput.WriteLine("StateManager() DeviceDisconnected does not have to merge threads", HPDebug.MEDIUM_VERBOSITY);
			bool deviceKnownToBeDisconnected = _trackingDisconnectedDevices.Contains(xmlObjectManager.Device.PortName);

			if (deviceKnownToBeDisconnected)
			{
				HPDebug.DebugOutput.WriteLine("StateManager() DeviceDisconnected :: We already know that the device is disconnected.", HPDebug.MEDIUM_VERBOSITY);
			}
			else
			{
				// A port with no state device, such as one that was offline at start-up, is not
				// recorded here.
				if (_printerList.ContainsKey(xmlObjectManager.Device.PortName))
				{					
					StateDevice tempDevice;
					Object syncRoot = _printerList.SyncRoot;
					//enter mutex
					Monitor.Enter(syncRoot);
					try
					{					
						tempDevice = (StateDevice)_printerList[xmlObjectManager.Device.PortName];

						// SuspendAllDevicePolling returns early for ports already in
						// _trackingDisconnectedDevices, so it must run before the port is added
						// below. The _printerList lock it takes is already held by this thread,
						// which Monitor allows.
						SuspendAllDevicePolling(tempDevice.DevPort);

						tempDevice.DeviceConnected = false;

						Object trackingdevice = _trackingDisconnectedDevices.SyncRoot;
						Monitor.Enter(trackingdevice);
						try
						{
							_trackingDisconnectedDevices.Add(xmlObjectManager.Device.PortName, xmlObjectManager.Device);
							
							if (xmlObjectManager.Device.IsLedmDataModel)
							{
								// The service subscription is dropped so no events are handled
								// while disconnected; DeviceConnected subscribes again.
								RemoveServiceEventSubscription(tempDevice);
							}

						}
						finally
						{
							//exit mutex
							Monitor.Exit(trackingdevice);
						}//try-catch
					}
					finally
					{
						//exit mutex
						Monitor.Exit(syncRoot);
					}//try-catch
				}
			}
		}
		HPDebug.DebugOutput.WriteLine("StateManager() DeviceDisconnected <<", HPDebug.MEDIUM_VERBOSITY);
	}

	/// <summary>
	/// Called by XMLOBJECTMANAGER
	/// </summary>
	/// <param name="sender"> </param>
	/// <param name="e"> </param>
	private void DeviceConnected(object sender, EventArgs e)
	{
		HPDebug.DebugOutput.WriteLine("StateManager.DeviceConnected() DeviceConnected >>", HPDebug.MEDIUM_VERBOSITY);
		// Marshalled the same way as DeviceDisconnected; on the form's thread any exception,
		// including one from initializing the device, is caught and logged.
		if (this.InvokeRequired)
		{
			HPDebug.DebugOutput.WriteLine("StateManager() DeviceConnected Has to merge threads", HPDebug.MEDIUM_VERBOSITY);

			try
			{
				IAsyncResult ipar = BeginInvoke(new CallDeviceConnected(this.DeviceConnected), new object[] {sender, e});
				EndInvoke(ipar);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.DeviceConnected() Exception occurred: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}
		else
		{
			try
			{
				HPDebug.DebugOutput.WriteLine("StateManager() DeviceConnected does not have to merge threads", HPDebug.MEDIUM_VERBOSITY);
				XmlObjectManager xmlObjectManager = (XmlObjectManager) sender;

				//Handle the triple disconnect problem
				StateDevice tempDevice;

				// Make sure we remove this from the disconnected list!!!
				Object trackingdevice = _trackingDisconnectedDevices.SyncRoot;
				Monitor.Enter(trackingdevice);
				try
				{
					// This removal comes first: ResumeAllDevicePolling returns early for a
					// recorded port, and InitializeALEDMXMLDevice adds offline ports to the
					// record, where a second Add of the same port would throw.
					_trackingDisconnectedDevices.Remove(xmlObjectManager.Device.PortName);
				}
				finally
				{
					//exit mutex
					Monitor.Exit(trackingdevice);
				}//try-catch

				Object syncRoot = _printerList.SyncRoot;
				//enter mutex
				Monitor.Enter(syncRoot);
				try
				{	
					// The Hashtable indexer returns null for a missing key. For a missing port,
					// tempDevice is read again once the device is initialized below.
					tempDevice = (StateDevice)_printerList[xmlObjectManager.Device.PortName];

					// A known port is resumed only if it was marked disconnected, and
					// DeviceConnected is set after resuming.
					if (_printerList.Contains(xmlObjectManager.Device.PortName))
					{
						if (!tempDevice.DeviceConnected)
						{
							ResumeAllDevicePolling(xmlObjectManager.Device.PortName);
							tempDevice.DeviceConnected = true;
						}
					}
					else   //we don't know about this device. 
					{		
						// An unknown LEDM port is initialized now; if it is still offline or
						// initialization fails, tempDevice stays null and no print jobs are
						// removed below.
						if (xmlObjectManager.Device.IsLedmDataModel)    //initialize it.
						{
							InitializeALEDMXMLDevice(xmlObjectManager.Device);
							tempDevice = (StateDevice)_printerList[xmlObjectManager.Device.PortName];
						}
						//Removing print job in collection
						Object syncRoot2 = _currentWMIPrintJobs.SyncRoot;
						//enter mutex
						Monitor.Enter(syncRoot2);
						try
						{											

							ArrayList keysToRemove = new ArrayList();
							bool printJobRemovalRequired = false;						
							
							foreach(uint key in _currentWMIPrintJobs.Keys)
							{
								string printerName = (string)_currentWMIPrintJobs[key];
								if((tempDevice != null)&&(printerName == tempDevice.DevName))
								{
									keysToRemove.Add(key);
									printJobRemovalRequired = true;
								}
							}
							if(printJobRemovalRequired == true)
							{
								foreach(uint jobKey in keysToRemove)
								{
									_currentWMIPrintJobs.Remove(jobKey);
								}
							}
						}
						finally
						{
							//exit mutex
							Monitor.Exit(syncRoot2);
						}//try-catch
					}  

					//processing for event monitoring
					if (xmlObjectManager.Device.IsLedmDataModel)
					{
						// The _printerList lock is entered a second time by the same thread;
						// Monitor counts re-entry, and the matching Exit calls keep it balanced. A
						// listed LEDM device without a service subscription gets one here, which
						// covers devices whose subscription DeviceDisconnected removed.
						Object printerlist = _printerList.SyncRoot;
						//enter mutex
						Monitor.Enter(printerlist);
						try
						{
							if (_printerList.Contains(xmlObjectManager.Device.PortName))
							{
								tempDevice = (StateDevice)_printerList[xmlObjectManager.Device.PortName];
								if (!tempDevice.RegisteredWithService)
								{
									// register with the service

									//subscribe to events on AEC changes
									ServiceCommunicator.EventTypes[] types = new ServiceCommunicator.EventTypes[1];

									SubscribeToServiceEvents( types, tempDevice);
								}
							}
						}
						finally
						{
							//exit mutex
							Monitor.Exit(printerlist);
						}//try-catch
					}
				}
				finally
				{
					//exit mutex
					Monitor.Exit(syncRoot);
				}//try-catch
			}
			catch(Exception ex)	//we can't get any xml objects !
			{
				HPDebug.DebugOutput.WriteLine("StateManager() DeviceConnected exception: {0}", HPDebug.MEDIUM_VERBOSITY, ex.Message);
			}
		}
		HPDebug.DebugOutput.WriteLine("StateManager() DeviceConnected <<", HPDebug.MEDIUM_VERBOSITY);
	}

	/// <summary>
	/// deviceDisconnected is called by DeviceDisconnected.
	/// Suspends all polling for a particular device
	/// </summary>
	/// <param name="devicePort"> </param>
	private void SuspendAllDevicePolling(string devicePort)
	{
		// Suspends a running device without changing its saved settings: the counter falls if it
		// was counted, master switch registration is dropped, and Initialized is cleared so
		// ResumeAllDevicePolling can undo it. A device that is unknown or not Initialized is left
		// alone, so repeat calls do nothing.
		HPDebug.DebugOutput.WriteLine("StateManager() SuspendAllDevicePolling >>", HPDebug.MEDIUM_VERBOSITY);

		// Do not do anything, if with determine the device is already disconnected!
		if (!_trackingDisconnectedDevices.Contains(devicePort))
		{		
			StateDevice tempDevice;   
			int temp;

			Object syncRoot = _printerList.SyncRoot;
			//enter mutex
			Monitor.Enter(syncRoot);
			try
			{
				tempDevice = null;
				if (_printerList.Contains(devicePort))
				{
					tempDevice = (StateDevice)_printerList[devicePort];
				}
				if((tempDevice != null)&&(tempDevice.Initialized))
				{
					// Only devices with alerts and an alert kind on were counted, so only they are
					// taken off the counter.
					if ((tempDevice.AlertSystemOn)&&((tempDevice.PrintingAlerts)||(tempDevice.SuppliesAlertsErrors)||(tempDevice.SuppliesAlertsWarnings)))
					{
						temp = IsAlertSystemOn;
											
						if (temp!=0)
						{
							temp--;
							IsAlertSystemOn = temp;
							if (temp== 0 && _registeredwithPrintMonitor)
							{
								_registeredwithPrintMonitor = false;
								UnRegisterForPrinterEvent();
							}  
						}					
					}
					// Unregister for the device in the master switch

					if (tempDevice.RegisteredWithMasterSwitch)
					{
						UnRegisterDeviceForMasterSwitchNotifications(tempDevice.DevPort);
						tempDevice.RegisteredWithMasterSwitch = false;
					}

					// Timer and shown alerts are cleared only when PrintingAlerts is on; a device
					// with only supplies alerts on keeps its timer.
					if (tempDevice.PrintingAlerts)
					{
						tempDevice.DestroyAlertTimer();
						tempDevice.RetractAllAlerts();
						tempDevice.ResetAllAlertsPollingProperites();
					}
					tempDevice.Initialized = false;
				}
				else
				{
					HPDebug.DebugOutput.WriteLine("StateManager() SuspendAllDevicePolling :: Couldn't find the device to shut it down Or it has already been shutdown", HPDebug.MEDIUM_VERBOSITY);
				}//end ifelse
			}
			finally
			{
				//exit mutex
				Monitor.Exit(syncRoot);
			}//try-catch
		}
		HPDebug.DebugOutput.WriteLine("StateManager() SuspendAllDevicePolling <<", HPDebug.MEDIUM_VERBOSITY);
	}


	/// <summary>
	/// deviceConnected() is called by DeviceConnected().
	/// Resumes polling and alert processing.
	/// Corresponds to SuspendAllDevicePolling() above.
	/// </summary>
	/// <param name="devicePort"> </param>
	private void ResumeAllDevicePolling(string devicePort)
	{
		// Reverses SuspendAllDevicePolling for a device that is listed and not Initialized: a
		// running device is counted again, its print queue registered and its master switch
		// registration restored, and saved job ids for the printer are dropped so new jobs are
		// processed. No alert check is started here.
		HPDebug.DebugOutput.WriteLine("StateManager() ResumeAllDevicePolling >>", HPDebug.MEDIUM_VERBOSITY);
		if (!_trackingDisconnectedDevices.Contains(devicePort))
		{
			StateDevice tempDevice;
			int current;

			Object syncRoot = _printerList.SyncRoot;
			//enter mutex
			Monitor.Enter(syncRoot);
			try
			{		
				tempDevice = null;
				if (_printerList.Contains(devicePort))
				{
					tempDevice = (StateDevice)_printerList[devicePort];
				}
				if((tempDevice != null)&&(!tempDevice.Initialized))
				{
					if ((tempDevice.AlertSystemOn)&&((tempDevice.PrintingAlerts)||(tempDevice.SuppliesAlertsErrors)||(tempDevice.SuppliesAlertsWarnings)))
					{
						current = IsAlertSystemOn;
						// Example: counter 0 with no monitor registered, so the monitor starts and
						// the counter becomes 1; with counter 2 it simply becomes 3.
						if ((current==0)&&(!_registeredwithPrintMonitor))
						{
							RegisterForPrinterEvent();
							_registeredwithPrintMonitor = true; 
						}
						current = IsAlertSystemOn + 1;
						IsAlertSystemOn = current;
						RegisterForPrintQueueEvent(tempDevice);
					}

					// Register for master switch notifications
					if ((tempDevice.AlertSystemOn)&&((tempDevice.PrintingAlerts)||(tempDevice.SuppliesAlertsErrors)||(tempDevice.SuppliesAlertsWarnings)))
					{
						// Guarded by the same running test as the counting step, so only counted
						// devices go back on the master switch.
						if (!tempDevice.RegisteredWithMasterSwitch)
						{
							//Register for target device connect/Disconnect
							RegisterWithMasterSwitch(tempDevice.DevPort);
							tempDevice.RegisteredWithMasterSwitch = true;
						}
					}

					tempDevice.Initialized = true;

					// Removing previously processed print jobs for this printer
					Object syncRoot2 = _currentWMIPrintJobs.SyncRoot;
					//enter mutex
					Monitor.Enter(syncRoot2);
					try
					{											

						ArrayList keysToRemove = new ArrayList();
						bool printJobRemovalRequired = false;						
							
						foreach(uint key in _currentWMIPrintJobs.Keys)
						{
							string printerName = (string)_currentWMIPrintJobs[key];
							if(printerName == tempDevice.DevName)
							{
								keysToRemove.Add(key);
								printJobRemovalRequired = true;
							}
						}
						if(printJobRemovalRequired == true)
						{
							foreach(uint jobKey in keysToRemove)
							{
								_currentWMIPrintJobs.Remove(jobKey);
							}
						}

					}
					finally
					{
						//exit mutex
						Monitor.Exit(syncRoot2);
					}//try-catch
				}
				else
				{
					HPDebug.DebugOutput.WriteLine("StateManager() ResumeAllDevicePolling :: Couldn't find the device to start up. Or it has already been initialized", HPDebug.MEDIUM_VERBOSITY);
				}//end ifelse
			}
			finally
			{
				//exit mutex
				Monitor.Exit(syncRoot);
			}//try-catch
		}
		HPDebug.DebugOutput.WriteLine("StateManager() ResumeAllDevicePolling <<", HPDebug.MEDIUM_VERBOSITY);
	}


	/// <summary>
	/// Begins the polling process for one printer.
	/// Called by the OnPrintJobChange Function which gets triggered when a new print job occurs.
	/// </summary>
	/// <param name="printJob"> </param>
	private void BeginAlertsSequence(ManagementObject printJob)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() BeginAlertsSequence >>", HPDebug.MEDIUM_VERBOSITY);

		// Builds job info from the WMI job's JobId and Name, then asks Win32_Printer for the
		// printer of that name to learn its port, device id and status. The port is what finds the
		// state device in _printerList.
		PrintJobInfo thisJob = new PrintJobInfo((uint) printJob["JobId"], (string) printJob["Name"]);

		try
		{
			//escape the printer name so that it works on ordinal language stacks and can't break the query
			string printerName = thisJob.PrinterName.Replace("\\", "\\\\").Replace("\"", "\\\"");
			// Example: a printer named \\srv\Laser becomes \\\\srv\\Laser inside the quoted WQL
			// string, which WQL reads back as the original name.
			string query = string.Format("select * from Win32_Printer where Name = \"{0}\"", printerName);
			WqlObjectQuery wqlQuery = new WqlObjectQuery(query);

			using(ManagementObjectSearcher searcher = new ManagementObjectSearcher(wqlQuery))
			{
				int summation = 0;

				using(ManagementObjectCollection printers = searcher.Get())
				{
					// If several printers match, the values of the last one are kept; each
					// ManagementObject is disposed once read.
					foreach (ManagementObject mgmt in printers)
					{
						thisJob.DriverName = (string) printJob["DriverName"];
						thisJob.DevPortName = (string) mgmt["PortName"];
						thisJob.FriendlyName = (string) mgmt["DeviceID"];
						// PrinterStatus is unboxed as ushort, so a null value throws; any
						// exception in this block is rethrown wrapped and logged by
						// OnPrintJobChange.
						thisJob.PrinterStatus = PrinterStatusToEnum((ushort) mgmt["PrinterStatus"]);

						summation++;
						mgmt.Dispose();
					}
				}

				if (summation > 1)
				{
					HPDebug.DebugOutput.WriteLine("There are more than one printers return for the query - {0}", 2, wqlQuery);
				}
				if (summation < 1)
				{
					HPDebug.DebugOutput.WriteLine("No printers were found in Win32_Printer for printer query = (0).", 1, wqlQuery);
				}
			}
		}
		catch(Exception ex)
		{
			throw new Exception("Error trying to get Printer info \n {0}", ex);
		}
		//use the Portname to pass the print job off to the printer in the _printerList
		{
			// Only a listed, connected device with an alert kind on gets a check; AlertSystemOn is
			// not tested here.
			StateDevice tempDevice = (StateDevice)_printerList[thisJob.DevPortName];
			if ((tempDevice != null)&&(tempDevice.DeviceConnected))
			{
				if ((tempDevice.PrintingAlerts)||(tempDevice.SuppliesAlertsErrors)||(tempDevice.SuppliesAlertsWarnings))
				{
					HPDebug.DebugOutput.WriteLine("StateManager() BeginAlertsSequence :: We are in the green to call the device for further alerts processing", HPDebug.MEDIUM_VERBOSITY);
					tempDevice.BeginAlertsSequence(AlertTriggerMode.PrintJobInitiated, false);
				}
			}
			else
			{
				HPDebug.DebugOutput.WriteLine("StateManager() BeginAlertsSequence :: Unknown device, or device disconnected.", HPDebug.MEDIUM_VERBOSITY);
			}
			Com.HP.App.HPAppTools.AppUtilities.RefreshMemory();
			HPDebug.DebugOutput.WriteLine("StateManager() BeginAlertsSequence <<", HPDebug.MEDIUM_VERBOSITY);
		}
	}

	/// <summary>
	/// Forces an alert check for a port without a print job, with the same connected and alert-kind
	/// tests as a real job.
	/// </summary>
	public void TestHarnessPrintJobIntercept(String PortName)
	{
		StateDevice tempDevice = (StateDevice)_printerList[PortName];
		if ((tempDevice != null)&&(tempDevice.DeviceConnected))
		{
			HPDebug.DebugOutput.WriteLine("StateManager() BeginAlertsSequence :: We are in the green to call the device for further alerts processing", HPDebug.MEDIUM_VERBOSITY);
			if ((tempDevice.PrintingAlerts)||(tempDevice.SuppliesAlertsErrors)||(tempDevice.SuppliesAlertsWarnings))
			{
				tempDevice.BeginAlertsSequence(AlertTriggerMode.ForceTriggered, false);
			}
		}
	}

	/// <summary>
	/// Called by  BeginAlertsSequence()
	/// These functions convert from the two enum types in C# and vb tools to the Cusomter Interop Data Types that we experience over the air.
	/// We really should use the c# type as the parent with the interop types being derived from them.
	/// </summary>
	/// <param name="printerStatus"> </param>
	/// <returns></returns>
	private PrinterStatusType PrinterStatusToEnum(ushort printerStatus)
	{
		// Maps Win32_Printer PrinterStatus codes 1 to 7 to the matching PrinterStatusType values;
		// any other code falls back to Other. Example: 4 gives Printing, 7 gives Offline, 9 gives
		// Other.
		PrinterStatusType stateToReturn;
		switch (printerStatus)
		{
			case 1:
				stateToReturn = PrinterStatusType.Other;     
				break;
			case 2:
				stateToReturn = PrinterStatusType.Unknown;     
				break;
			case 3:
				stateToReturn = PrinterStatusType.Idle;     
				break;
			case 4:
				stateToReturn = PrinterStatusType.Printing;     
				break;
			case 5:
				stateToReturn = PrinterStatusType.Warmup;     
				break;
			case 6:
				stateToReturn = PrinterStatusType.Stopped_printing;     
				break;
			case 7:
				stateToReturn = PrinterStatusType.Offline;     
				break;
			default:
				stateToReturn = PrinterStatusType.Other;    
				break;
		}

		return stateToReturn;
	}

	/// <summary>
	/// Reading Handle creates the window handle, which InvokeRequired and BeginInvoke need even
	/// though the form is not shown.
	/// </summary>
	private void InitializeComponent() 
	{ 
		IntPtr h = Handle;
	}

	#endregion
	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	#region FUNCTIONS ENUM LIST

	private void RegisterForEnumChanged(EnumerateClientDeviceList devEnum)
	{
		// Attached after InitialDeviceProcessing, so devices already listed are handled there and
		// later additions and removals arrive through these handlers.
		HPDebug.DebugOutput.WriteLine("StateManager() RegisterForEnumChanged >>", HPDebug.MEDIUM_VERBOSITY);
		devEnum.ClientEnumerationAdditionEvent += new DeviceEnumAddEventHandler(this.EnumerationHandler_EnumAddOccurred);
		devEnum.ClientEnumerationRemoveEvent += new DeviceEnumRemoveEventHandler(this.EnumerationHandler_EnumRemoveOccurred);
		HPDebug.DebugOutput.WriteLine("StateManager() RegisterForEnumChanged <<", HPDebug.MEDIUM_VERBOSITY);

	}

	private void EnumerationHandler_EnumAddOccurred(object sender, System.EventArgs arg)
	{
		// The cast assumes the enumeration raises DevEnumEventArgs. Both branches run
		// ChangeEnumListAdd with the port name on the form's thread and only log failures.
		DevEnumEventArgs e = (DevEnumEventArgs) arg;

		HPDebug.DebugOutput.WriteLine("StateManager.EnumerationHandler_EnumAddOccurred() :: Processing an add enumeration event", HPDebug.MEDIUM_VERBOSITY);
		if (this.InvokeRequired)
		{
			try
			{
				IAsyncResult ipar = BeginInvoke(new CallChangeEnumList(ChangeEnumListAdd), new object[] {e.PortName});
				EndInvoke(ipar);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.EnumerationHandler_EnumAddOccurred() Exception occurred: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}
		else
		{
			try
			{
				ChangeEnumListAdd(e.PortName);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.EnumerationHandler_EnumAddOccurred() Exception occurred: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}
	}

	private void EnumerationHandler_EnumRemoveOccurred(object sender, System.EventArgs arg)
	{
		// Same pattern as the add handler, running ChangeEnumListRemove on the form's thread.
		DevEnumEventArgs e = (DevEnumEventArgs) arg;

		HPDebug.DebugOutput.WriteLine("StateManager.EnumerationHandler_EnumRemoveOccurred() :: Processing a remove enumeration event", HPDebug.MEDIUM_VERBOSITY);
		if (this.InvokeRequired)
		{
			try
			{
				IAsyncResult ipar = BeginInvoke(new CallChangeEnumList(ChangeEnumListRemove), new object[] {e.PortName});
				EndInvoke(ipar);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.EnumerationHandler_EnumRemoveOccurred() Exception occurred: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}
		else
		{
			try
			{
				ChangeEnumListRemove(e.PortName);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.EnumerationHandler_EnumRemoveOccurred() Exception occurred: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}
		HPDebug.DebugOutput.WriteLine("StateManager.EnumerationHandler_EnumRemoveOccurred() <<", HPDebug.MEDIUM_VERBOSITY);
	}

	//------------------------------------------------------------------------
	private void ChangeEnumListAdd(string devicePortName)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() ChangeEnumListAdd >>", HPDebug.MEDIUM_VERBOSITY);
		// dev is null when the port is not in the enumeration table, and dev.IsLedmDataModel then
		// throws; the enumeration handlers catch and log it. A port already in _printerList is not
		// initialized twice.
		Hashtable hash = _deviceList.DeviceList;

		ClientDevice dev = (ClientDevice) hash[devicePortName];

		if (_printerList.Contains(devicePortName))
		{
			HPDebug.DebugOutput.WriteLine("StateManager() ChangeEnumListAdd :: Trying to initalize the device again. This is an error.", HPDebug.MEDIUM_VERBOSITY);
		}
		else
		{
			if (dev.IsLedmDataModel)
			{
				InitializeALEDMXMLDevice(dev);
			}
		}
		HPDebug.DebugOutput.WriteLine("StateManager() ChangeEnumListAdd <<", HPDebug.MEDIUM_VERBOSITY);	
	}

	private void ChangeEnumListRemove(string devicePortName)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() ChangeEnumListRemove >>", HPDebug.MEDIUM_VERBOSITY);
		// Polling is turned off while the state device is still listed, then the tray entry is
		// removed, then handlers are detached for a recorded-disconnected device, and last the
		// subscription is dropped and the entry removed. TurnOffAllDevicePolling does nothing for
		// a recorded port, which DeviceDisconnected already suspended or which never got a state
		// device.
		TurnOffAllDevicePolling(devicePortName);
		_systray.RemovePrinterFromSystray(devicePortName);

		//If we are tracking it as missing then make sure to 
		//  1. remove it from the tracking list
		//  2. allow the enum list in the calling app to remove it
		ClientDevice dev;

		Object trackingdevice = _trackingDisconnectedDevices.SyncRoot;
		Monitor.Enter(trackingdevice);
		try
		{
			if (_trackingDisconnectedDevices.Contains(devicePortName))
			{
				dev = (ClientDevice) _trackingDisconnectedDevices[devicePortName];
				XmlObjectManager xmlObjectManager = (XmlObjectManager) dev["XmlObjectManager"];
				// Removing a newly made delegate works because delegate equality compares target
				// and method, so the handler attached earlier is removed.
				xmlObjectManager.DeviceConnected -= new XmlObjectManager.DeviceConnectedEventHandler(this.DeviceConnected);
				xmlObjectManager.DeviceDisconnected -= new XmlObjectManager.DeviceDisconnectedEventHandler(this.DeviceDisconnected);
				_trackingDisconnectedDevices.Remove(devicePortName);
			}
		}
		finally
		{
			//exit mutex
			Monitor.Exit(trackingdevice);
		}//try-catch


		Object printerlist = _printerList.SyncRoot;
		Monitor.Enter(printerlist);
		try
		{
			// Hashtable.Remove does nothing for a missing key, so it runs whether or not the port
			// was listed.
			if (_printerList.Contains(devicePortName))
				RemoveServiceEventSubscription((StateDevice)_printerList[devicePortName]);
			_printerList.Remove(devicePortName);
		}
		finally
		{
			//exit mutex
			Monitor.Exit(printerlist);
		}//try-catch
		HPDebug.DebugOutput.WriteLine("StateManager() ChangeEnumListRemove <<", HPDebug.MEDIUM_VERBOSITY);
	}
	#endregion 
	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	#region PRINTJOBMONITORING

	/// <summary>
	/// Called by InitializeALEDMXMLDevice
	/// This function registers for the print queue of a particular device.
	/// </summary>
	/// <param name="device"></param>
	private void RegisterForPrintQueueEvent(StateDevice device)
	{
		HPDebug.DebugOutput.WriteLine("State manager - device name  = {0}", HPDebug.MEDIUM_VERBOSITY, device.DevName);
		// The handler is attached only when the monitor is first created, while each call
		// registers one more printer queue with it.
		PrinterQueueInfo pqi = new PrinterQueueInfo(device.DevName, device.DevPort);
		if (_printQueueMonitor == null)
		{
			_printQueueMonitor = new PrintQueueMonitor();
			_printQueueMonitor.OnJobStatusChange += new PrintJobStatusChanged(this.OnPrinterJobChange);
		}
		_printQueueMonitor.RegisterForPrintJobInitiatedEvent(pqi);
	}
	/// <summary>
	/// Called by the AlertsOn radio button event.
	/// This function sets the PrintJob Monitoring->OnPrintChangeDelegate event to OnPrintJobChange
	/// Which is used when we receive PrintJobs, and spins off the AlertTimers for one or more viable printers
	/// </summary>
	private void RegisterForPrinterEvent()
	{
		HPDebug.DebugOutput.WriteLine("StateManager() RegisterForPrinterEvent >>", HPDebug.MEDIUM_VERBOSITY);
		try
		{
			// Each call creates a new PrintJobMonitor, so callers test _registeredwithPrintMonitor
			// first and set it only after this returns. Any failure is rethrown wrapped.
			_printJobMonitor = new PrintJobMonitor();
			_printJobMonitor.PrintJobChange += new PrintJobEventHandler(this.OnPrintJobChange);
			_printJobMonitor.StartTracking();
		}
		catch(Exception e)
		{
			throw new Exception("Caught exception in RegisterForPrinterEvent", e);		
		}	
		HPDebug.DebugOutput.WriteLine("StateManager() RegisterForPrinterEvent <<", HPDebug.MEDIUM_VERBOSITY);	
	}

	/// <summary>
	/// Called by the AlertsOff radio button event
	/// This function stops the PrintJbMonitoring process.
	/// Turns it off.
	/// </summary>
	private void UnRegisterForPrinterEvent()
	{
		HPDebug.DebugOutput.WriteLine("StateManager() UnRegisterForPrinterEvent >>", HPDebug.MEDIUM_VERBOSITY);
		// ShutDown stops the queue monitor too, so every printer's queue registration is lost;
		// ResumeAllDevicePolling and UpdateAlertsSettingsForADevice register queues again.
		ShutDown();
		HPDebug.DebugOutput.WriteLine("StateManager() UnRegisterForPrinterEvent <<", HPDebug.MEDIUM_VERBOSITY);
	}

	/// <summary>
	/// Called by the print queue monitor when a job status changes
	/// </summary>
	/// <param name="sender"> </param>
	/// <param name="e"> </param>
	private void OnPrinterJobChange(object sender, PrintJobChangeEventArgs e)
	{
		if (this.InvokeRequired)
		{
			try
			{
				IAsyncResult ipar = BeginInvoke(new CallOnPrinterJobChange(this.OnPrinterJobChange), new object[] {sender, e});
				EndInvoke(ipar);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.OnPrintJobChange() Exception occurred: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}
		else
		{
			// Events without PrinterInfo are ignored. The queue info's port picks the state
			// device, and there is no job-id check on this path, so each status change for a
			// connected device with an alert kind on starts a check.
			if (e.PrinterInfo != null)
			{
				PrinterQueueInfo pqi = e.PrinterInfo;
				HPDebug.DebugOutput.WriteLine("Receive printer job change for {0}", HPDebug.MEDIUM_VERBOSITY, pqi.SpoolerName);
				StateDevice tempDevice = (StateDevice)_printerList[e.PrinterInfo.PortName];
				if ((tempDevice != null)&&(tempDevice.DeviceConnected))
				{
					if ((tempDevice.PrintingAlerts)||(tempDevice.SuppliesAlertsErrors)||(tempDevice.SuppliesAlertsWarnings))
					{
						HPDebug.DebugOutput.WriteLine("StateManager() BeginAlertsSequence :: We are in the green to call the device for further alerts processing", HPDebug.MEDIUM_VERBOSITY);
						tempDevice.BeginAlertsSequence(AlertTriggerMode.PrintJobInitiated, false);
					}
				}
			}
		}
	}
	/// <summary>
	/// Called by the WMI PrintJob Monitoring section when a new print job change is sent.
	/// </summary>
	/// <param name="sender"> </param>
	/// <param name="printJob"> </param>
	private void OnPrintJobChange(object sender, ManagementObject printJob)
	{
		// Marshals to the form's thread, then hands the job to ActivePrintJob; exceptions from the
		// printer lookup are logged here and not passed back to the monitor.
		if (this.InvokeRequired)
		{
			try
			{
				IAsyncResult ipar = BeginInvoke(new CallOnPrintJobChange(this.OnPrintJobChange), new object[] {sender, printJob});
				EndInvoke(ipar);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.OnPrintJobChange() Exception occurred: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}
		else
		{
			try
			{
				ActivePrintJob(printJob);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.OnPrintJobChange() Exception when calling ActivePrintJob(): {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}	
		HPDebug.DebugOutput.WriteLine("StateManager.OnPrintJobChange() <<", HPDebug.MEDIUM_VERBOSITY + 1);
		HPDebug.DebugOutput.WriteLine(string.Empty, HPDebug.MEDIUM_VERBOSITY + 1);

	}

	/// <summary>
	/// Begin processing the job.
	/// </summary>
	/// <param name="printJob"></param>
	private void ActivePrintJob(System.Management.ManagementObject printJob)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() ActivePrintJob >>", HPDebug.MEDIUM_VERBOSITY+1);
		// JobId is unboxed as uint and the same type is stored as the key, so Contains matches
		// later events for this job.
		uint jobIdentification = (uint)printJob["JobId"];
		string printerName = (string) printJob["Name"];
		// WMI reports a job's Name as the printer name, a comma, then the job number. Only the
		// part before the first comma is kept, so "Office Printer, 12" becomes "Office Printer". A
		// Name with no comma is kept whole.
		int comma = printerName.IndexOf(",");
		if (comma >= 0)
			printerName = printerName.Substring(0, comma);

		HPDebug.DebugOutput.WriteLine("Checking to see if printJob is already being processed", HPDebug.MEDIUM_VERBOSITY + 1);

		Object syncRoot = _currentWMIPrintJobs.SyncRoot;
		//enter mutex
		Monitor.Enter(syncRoot);
		try
		{
			// The test and the Add run under one lock, so several events for the same job id start
			// at most one alert sequence. The id is stored before BeginAlertsSequence, so a job
			// whose printer lookup throws is still recorded and not tried again.
			if(_currentWMIPrintJobs.Contains(jobIdentification))
			{
				HPDebug.DebugOutput.WriteLine("***** WE KNOW ABOUT THE PRINT JOB ALREADY. DUMPING !!!!!", HPDebug.MEDIUM_VERBOSITY + 1);
				HPDebug.DebugOutput.WriteLine("***** Printer Name: {0}", HPDebug.MEDIUM_VERBOSITY + 1, printerName);
				HPDebug.DebugOutput.WriteLine("As well as the Printer Job: {0} !!!!!", HPDebug.MEDIUM_VERBOSITY + 1, jobIdentification);
			}
			else
			{
				HPDebug.DebugOutput.WriteLine("Adding Print Job {0} for {1} to Hashtable and continuing processing", HPDebug.MEDIUM_VERBOSITY + 1, jobIdentification, printerName);
				_currentWMIPrintJobs.Add(jobIdentification, printerName);
				BeginAlertsSequence(printJob);
			}
		}
		finally
		{
			//exit mutex
			Monitor.Exit(syncRoot);
		}//try-catch
		HPDebug.DebugOutput.WriteLine("StateManager() ActivePrintJob <<", HPDebug.MEDIUM_VERBOSITY + 1);
	}

	public void ShutDown()
	{
		// Stops both monitors. The queue monitor field is set to null so the next
		// RegisterForPrintQueueEvent builds a new one. The job monitor is disposed even when
		// stopping it threw, and the field keeps that object until RegisterForPrinterEvent
		// replaces it.
		if (_printQueueMonitor != null)
		{
			try
			{
				_printQueueMonitor.OnJobStatusChange -= new PrintJobStatusChanged(this.OnPrinterJobChange);
				_printQueueMonitor.Stop();
				_printQueueMonitor = null;
			}
			catch(Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("PrintJobManager:Print Queue Monitor exception: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}

		if (_printJobMonitor != null)
		{
			try
			{
				_printJobMonitor.PrintJobChange -= new PrintJobEventHandler(this.OnPrintJobChange);
				_printJobMonitor.StopListening();
			}
			catch(Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("PrintJobManager:Print Job Monitor exception: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}

			//this probably should be done by the print job monitor...
			_printJobMonitor.Dispose();
		}
	}
	#endregion
	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	#region COMMON MASTERSWITCH PROCESSING
	protected void RegisterWithMasterSwitch(string devPortName)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() RegisterWithMasterSwitch >>", HPDebug.MEDIUM_VERBOSITY);
		// Callers test RegisteredWithMasterSwitch first and set it afterwards, so each device is
		// registered at most once at a time.
		_dpmsm.Register(devPortName, this);
		HPDebug.DebugOutput.WriteLine("StateManager() RegisterWithMasterSwitch <<", HPDebug.MEDIUM_VERBOSITY);
	}
	public void MasterSwitchCallBack(object sender, DevicePollingEventArgs e)
	{
		HPDebug.DebugOutput.WriteLine("StateManager.MasterSwitchCallBack() >>", HPDebug.MEDIUM_VERBOSITY);
		if (this.InvokeRequired)
		{
			HPDebug.DebugOutput.WriteLine("StateManager.MasterSwitchCallBack() Has to merge threads", HPDebug.MEDIUM_VERBOSITY);
			try
			{
				IAsyncResult ipar = BeginInvoke(new CallMasterSwitchCallBack(this.MasterSwitchCallBack), new object[] {sender, e});
				EndInvoke(ipar);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager.MasterSwitchCallBack() Exception occurred: {0}", HPDebug.HIGH_VERBOSITY, ex.Message);
			}
		}
		else
		{
			HPDebug.DebugOutput.WriteLine("StateManager.MasterSwitchCallBack() does not have to merge threads", HPDebug.MEDIUM_VERBOSITY);
			// e.DeviceRef is used as the port key, so it must match the port name given to
			// Register.
			TurnOffAllDevicePolling(e.DeviceRef); 
		}
		HPDebug.DebugOutput.WriteLine("StateManager.MasterSwitchCallBack() <<", HPDebug.MEDIUM_VERBOSITY);
	}
	/// <summary>
	/// TurnsOFF alert testing for a selected device after the master switch is created
	/// does not preserve state information, sned should not retrigger new master switch creation
	/// </summary>
	/// <param name="devicePort"> </param>
	protected void TurnOffAllDevicePolling(string devicePort)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() TurnOffAllDevicePolling >>", HPDebug.MEDIUM_VERBOSITY);
		// Do not do anything, if we determine the device is already disconnected!
		if (!_trackingDisconnectedDevices.Contains(devicePort))
		{
			// Unlike SuspendAllDevicePolling, this clears AlertSystemOn and saves the device, so
			// the off state is persisted. The counter falls when any alert kind is on, without
			// testing AlertSystemOn, and the tray then offers to turn alerts back on.
			StateDevice tempDevice = null;
			string modelName;
			int temp;

			Object syncRoot = _printerList.SyncRoot;
			//enter mutex
			Monitor.Enter(syncRoot);
			try
			{
				if (_printerList.Contains(devicePort))
				{
					tempDevice = (StateDevice)_printerList[devicePort];
				}
				if ((tempDevice!=null)&&(tempDevice.Initialized))
				{
					// Read before the device changes and used as the persistence key for LEDM and
					// other devices alike.
					modelName = (string)tempDevice.ClientDevice["Model"];

					if ((tempDevice.PrintingAlerts)||(tempDevice.SuppliesAlertsErrors)||(tempDevice.SuppliesAlertsWarnings))
					{
						temp = IsAlertSystemOn;
											
						if (temp!=0)
						{
							temp--;
							IsAlertSystemOn = temp;
							if (temp== 0 && _registeredwithPrintMonitor)
							{
								_registeredwithPrintMonitor = false;
								UnRegisterForPrinterEvent();
							}  
						}					
						_systray.AddPrinterToTurnOnAlerts(tempDevice.DevPort, tempDevice);
					}

					ArrayList keysToRemove = new ArrayList();
					bool printJobRemovalRequired = false;

					// Removing print jobs in collection for this printer
					Object syncRoot2 = _currentWMIPrintJobs.SyncRoot;
					//enter mutex
					Monitor.Enter(syncRoot2);
					try
					{											



						foreach(uint key in _currentWMIPrintJobs.Keys)
						{
							string printerName = (string)_currentWMIPrintJobs[key];
							if(printerName == tempDevice.DevName)
							{
								keysToRemove.Add(key);
								printJobRemovalRequired = true;
							}
						}
						if(printJobRemovalRequired == true)
						{
							foreach(uint jobKey in keysToRemove)
							{
								_currentWMIPrintJobs.Remove(jobKey);
							}
						}

					}
					finally
					{
						//exit mutex
						Monitor.Exit(syncRoot2);
					}//try-catch

					// Cleanup runs only when the device has an AlertTimer, so a device that never
					// started one skips retraction.
					if (tempDevice.AlertTimer != null)
					{
						tempDevice.DestroyAlertTimer();
						tempDevice.RetractAllAlerts();
						tempDevice.ResetAllAlertsPollingProperites();
					}
	
					tempDevice.AlertSystemOn = false;
					// Unregister for the device in the master switch
					if (tempDevice.RegisteredWithMasterSwitch)
					{
						UnRegisterDeviceForMasterSwitchNotifications(tempDevice.DevPort);
						tempDevice.RegisteredWithMasterSwitch = false;
					}

					if (tempDevice.LEDMDevice)              //set persistence
					{
						PersistenceManager.SetObject(modelName, tempDevice.DevPort, "LEDMXMLStateDevice", tempDevice);
					}
					else 
					{
						PersistenceManager.SetObject(modelName, tempDevice.DevPort, "PLSXMLStateDevice", tempDevice);
					}

					// With Initialized false, later calls here or to SuspendAllDevicePolling do
					// nothing; ResumeAllDevicePolling would mark it initialized again but, with
					// AlertSystemOn now false, would not count or register it.
					tempDevice.Initialized = false;
				}
				else
				{
					HPDebug.DebugOutput.WriteLine("StateManager() TurnOffAllDevicePolling :: Couldn't find the device to shut it down Or it has already been shutdown", HPDebug.MEDIUM_VERBOSITY);
				}//end ifelse
			}
			finally
			{
				//exit mutex
				Monitor.Exit(syncRoot);
			}//try-catch
		}
		HPDebug.DebugOutput.WriteLine("StateManager() TurnOffAllDevicePolling <<", HPDebug.MEDIUM_VERBOSITY);
	}
	/// <summary>
	/// Counterpart of RegisterWithMasterSwitch; callers clear RegisteredWithMasterSwitch after
	/// calling.
	/// </summary>
	private void UnRegisterDeviceForMasterSwitchNotifications(string devAddress)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() UnRegisterDeviceForMasterSwitchNotifications >>", HPDebug.MEDIUM_VERBOSITY);
		_dpmsm.UnRegister(devAddress, this);
		HPDebug.DebugOutput.WriteLine("StateManager() UnRegisterDeviceForMasterSwitchNotifications <<", HPDebug.MEDIUM_VERBOSITY);
	}

	private void stateDevice_MasterSwitchRegisterEvent(object sender, EventArgs e)
	{
		// The event argument carries the port name in Info; an unknown port is ignored and the
		// flag keeps a repeated request from registering twice.
		string portName = ((MasterSwitchEventArgs)e).Info;
		StateDevice tempDevice = ((StateDevice)_printerList[portName]);
		
		if(tempDevice != null)
		{
			if (!tempDevice.RegisteredWithMasterSwitch)
			{
				RegisterWithMasterSwitch(tempDevice.DevPort);
				tempDevice.RegisteredWithMasterSwitch = true;
			}
		}
	}

	private void stateDevice_MasterSwitchUnregisterEvent(object sender, EventArgs e)
	{
		// Same lookup as the register handler; unregisters only a device currently flagged as
		// registered.
		string portName = ((MasterSwitchEventArgs)e).Info;
		StateDevice tempDevice = ((StateDevice)_printerList[portName]);
		
		if(tempDevice != null)
		{
			if (tempDevice.RegisteredWithMasterSwitch)
			{
				UnRegisterDeviceForMasterSwitchNotifications(tempDevice.DevPort);
				tempDevice.RegisteredWithMasterSwitch = false;
			}
		}
	}


	#endregion
	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	#region ALERT HANDLING
	private void stateDevice_NotifyDeviceIsInErrorEvent(object sender, EventArgs e)
	{
		// Passes the error token from a state device to the tray, which sets the alert state; the
		// out-of-error handler below clears it with its own token.
		AlertToken tempToken = ((ErrorEventArgs)e).Token;
		_systray.SetAlertState(tempToken);
	}

	private void stateDevice_NotifyDeviceIsOutOfErrorEvent(object sender, EventArgs e)
	{
		AlertToken tempToken = ((ErrorEventArgs)e).Token;
		_systray.ClearAlertState(tempToken);
	}
	#endregion
	//------------------------------------------------------------------------

	//------------------------------------------------------------------------
	#region FUS PROCESSING

	public void FUSCallBack(object sender, DevicePollingEventArgs e)
	{
		HPDebug.DebugOutput.WriteLine("StateManager() FUSCallBack >>", HPDebug.MEDIUM_VERBOSITY);

		//We just want to suspend all polling for the particular device
		//We need to hold on to the info about it being in error so that we can turn it off later
		string devPort;

		// Applies the polling state to every listed device: true resumes each, false suspends
		// each. Resume and Suspend change device fields and the counter but add or remove no
		// _printerList entries, so the enumeration over Values is not disturbed.
		foreach (StateDevice tempDevice in _printerList.Values)
		{
			devPort = tempDevice.DevPort;
			if(e.PollingState == true)
			{
				// Resumes polling for a particular port
				ResumeAllDevicePolling(devPort);			
			}
			else if(e.PollingState == false)
			{
				//Suspends all polling for a given port AND destroys error states
				SuspendAllDevicePolling(devPort);
			}
		}
		HPDebug.DebugOutput.WriteLine("StateManager() FUSCallBack <<", HPDebug.MEDIUM_VERBOSITY);
	}
	#endregion
	//------------------------------------------------------------------------

	#region Snoozed Alert Functions

	/// <summary>
	/// Called when toolbox is exiting
	/// </summary>
	public void StoreSnoozedAlerts()
	{
		// Writes the snoozed collection under SNOOZED_PERSISTANCE, then reads it back; a non-null
		// read is logged as success.
		Com.HP.App.HPTools.PersistenceManager.SetObject(SNOOZED_PERSISTANCE, _snoozedPersistance);

		SnoozedPersistance tempSP = (SnoozedPersistance)Com.HP.App.HPTools.PersistenceManager.GetObject(SNOOZED_PERSISTANCE);
		if (tempSP != null)
		{
			HPDebug.DebugOutput.WriteLine("StateManager.StoreSnoozedAlerts(): Success in storing SnoozedPersistance object.",
				HPDebug.MEDIUM_VERBOSITY);
		}
		else
		{
			HPDebug.DebugOutput.WriteLine("StateManager.StoreSnoozedAlerts(): Attempt to store SnoozedPersistance object failed.",
				HPDebug.MEDIUM_VERBOSITY);

		}
	}

	public void AddSnoozedAlert(String DevID, DateTime SpecificTimeToShow, TimeSpan TimeSpanTillShow, short[] ErrorCodes)
	{
		// Creates the collection on first use, adds the alert and saves at once.
		if (_snoozedPersistance == null)
		{
			_snoozedPersistance = new SnoozedPersistance();
		}
		_snoozedPersistance.AddAlert(DevID, SpecificTimeToShow, TimeSpanTillShow, ErrorCodes);

		StoreSnoozedAlerts();
	}
	public void RemoveSnoozedAlert(String DevID, DateTime SpecificTimeToShow, TimeSpan TimeSpanTillShow, short[] ErrorCodes)
	{
		// Does nothing when no collection exists; otherwise removes the alert and saves.
		if (_snoozedPersistance != null)
		{
			_snoozedPersistance.RemoveAlert(DevID, SpecificTimeToShow, TimeSpanTillShow, ErrorCodes);

			StoreSnoozedAlerts();
		}
	}

	public void AddSnoozedLEDMAlert(String DevID, DateTime SpecificTimeToShow, TimeSpan TimeSpanTillShow, AlertTableData alertTableData)
	{
		if (_snoozedPersistance == null)
		{
			_snoozedPersistance = new SnoozedPersistance();
		}
		// Unlike AddSnoozedAlert this does not save; the LEDM alert reaches storage on the next
		// StoreSnoozedAlerts call.
		_snoozedPersistance.AddAlert(DevID, SpecificTimeToShow, TimeSpanTillShow, alertTableData);
	}
	public void RemoveSnoozedLEDMAlert(String DevID, DateTime SpecificTimeToShow, TimeSpan TimeSpanTillShow, AlertTableData alertTableData)
	{
		if (_snoozedPersistance != null)
		{
			_snoozedPersistance.RemoveAlert(DevID, SpecificTimeToShow, TimeSpanTillShow, alertTableData);

			StoreSnoozedAlerts();
		}
	}
	#endregion

	#region Service Callbacks


	public bool ServiceEventingCallback(EventingPacket.SubPacket packet)
	{
		// Called by the device service; the result tells whether the event was taken. From another
		// thread it is re-posted and true is returned only when marshalling and waiting finished
		// without exception. On the form's thread it returns true even when handling threw, as the
		// exception is only logged.
		HPDebug.DebugOutput.WriteLine("StateManager: ServiceEventingCallback - Toolbox called into by the Service...", HPDebug.MEDIUM_VERBOSITY);

		bool success = false;

		if (this.InvokeRequired)
		{
			HPDebug.DebugOutput.WriteLine("StateManager: ServiceEventingCallback - Invoke required.", HPDebug.MEDIUM_VERBOSITY);

			try
			{
				IAsyncResult ipar = BeginInvoke(new CallServiceEventingCallback(this.ServiceEventingCallback), new object[] {packet}); 
				EndInvoke(ipar);

				success = true;
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager() ServiceEventingCallback :: Exception occurred1: {0}", 
					HPDebug.HIGH_VERBOSITY, ex.Message);
			}

		}
		else
		{
			HPDebug.DebugOutput.WriteLine("StateManager: ServiceEventingCallback - Invoke not required.", HPDebug.MEDIUM_VERBOSITY);

			try
			{
				StateDevice tempStateDevice = null;
				
				Object syncRoot = _printerList.SyncRoot;
				//enter mutex
				Monitor.Enter(syncRoot);
				try
				{	
					// The guid match runs under the _printerList lock and the first matching
					// device is used; the alert check below runs after the lock is released.
					foreach (StateDevice sd in _printerList.Values)
					{
						if (sd.LEDMGuid == packet.DeviceGuid)
						{	
							tempStateDevice = sd;
							break;
						}
					}
				}
				finally
				{
					//exit mutex
					Monitor.Exit(syncRoot);
				}//try-catch
				if (tempStateDevice != null)
					{
						if (tempStateDevice.DeviceConnected)
						{
							HPDebug.DebugOutput.WriteLine("StateManager() ServiceEventingCallback :: We are in the GREEN to call the device for further alerts processing", 
								HPDebug.MEDIUM_VERBOSITY);

							// Only alert-table change events start a check, and only when an alert
							// kind is on; other event types are accepted and ignored.
							if ((packet.EventType == EventingPacket.SubPacket.EventTypes.EventAlertTableAddedOrRemoved) 
								&&( (tempStateDevice.PrintingAlerts)||(tempStateDevice.SuppliesAlertsErrors)||(tempStateDevice.SuppliesAlertsWarnings)))
							{
								HPDebug.DebugOutput.WriteLine("StateManager() ServiceEventingCallback :: Call begin alerts sequence",
									HPDebug.MEDIUM_VERBOSITY);
								tempStateDevice.BeginAlertsSequence(AlertTriggerMode.EventInitiated, false);
							}
						}
						else
						{
							HPDebug.DebugOutput.WriteLine("StateManager() ServiceEventingCallback :: We are in RED for alerts processing.  tempStateDevice.IsDeviceConnected is false!", 
								HPDebug.MEDIUM_VERBOSITY);
						}
					}
					else
					{
						HPDebug.DebugOutput.WriteLine("StateManager() ServiceEventingCallback :: We are in RED for alerts processing.  tempStateDevice is null!", 
							HPDebug.MEDIUM_VERBOSITY);
					}
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("StateManager() ServiceEventingCallback :: Exception occurred2: {0}", 
					HPDebug.HIGH_VERBOSITY, ex.Message);
			}

			success = true;
		}

		return success;
	}  
		  

	#endregion
	
	/// <summary>
	/// The Dispose method disposes of the resources held by the form.
	/// </summary>
	/// <param name="disposing"> true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		// For each LEDM device in the enumeration list the service subscription is removed and the
		// state device disposed, even when removal throws. Then the job monitor is disposed and
		// base.Dispose called; an exception outside the per-device try is logged by the outer
		// catch and base.Dispose is not reached.
		Hashtable hash = _deviceList.DeviceList;

		try
		{
			if (hash != null)
			{
				XmlObjectManager xmlObjectManager;

				StateDevice tempStateDevice;

				foreach (ClientDevice dev in hash.Values)
				{
					if (dev.IsLedmDataModel)
					{
						xmlObjectManager = (XmlObjectManager) dev["XmlObjectManager"];
						// The port name is the key; a device that was never initialized has no
						// entry and nothing is disposed for it.
						tempStateDevice = (StateDevice)_printerList[xmlObjectManager.Device.PortName];
						try
						{
							if (tempStateDevice != null)
							{
								// Unregister to the service
								if (tempStateDevice.RegisteredWithService)
								{
									RemoveServiceEventSubscription(tempStateDevice);
								}
							} 
						}
						catch (Exception ex)
						{
							HPDebug.DebugOutput.WriteLine("StateManager.Dispose() Exception caught: " + ex.Message, HPDebug.MEDIUM_VERBOSITY);
						}
						finally
						{
							if(tempStateDevice != null)
								tempStateDevice.Dispose();
						}
					}
				}	// foreach (ClientDevice dev in hash.Values)
			}	// if (hash != null)

			if (_printJobMonitor != null)
			{
				_printJobMonitor.Dispose();
			}
			base.Dispose (disposing);
		}
		catch (Exception ex)
		{
			HPDebug.DebugOutput.WriteLine("StateManager.Dispose() Exception caught: " + ex.Message, HPDebug.MEDIUM_VERBOSITY);
		}
	}

}//End.  Class StateManager
}//End.  Namespace Com.HP.App.Alerts
