/*
 * Contract for one device's alert state under a StateManager parent: device identity and version,
 * flags for supply-alert and notification settings, an alert timer and a notification timer with
 * their intervals, and snooze timing. Callers drive it through the alert-sequence, timer and
 * retraction methods. It reports master-switch registration, error entry and exit, and polling
 * changes through events. Because it is IDisposable, owners must dispose it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Security.Authentication;

using Microsoft.Win32;
using Com.HP.HPXML;
using Com.HP.HPLIP;
using Com.HP.HPLIP.Configuration;
using Com.HP.HPLIP.Messaging.DeviceEvent;
using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.Alerts
{
    internal interface IStateDevice : IDisposable 
    {
        void BeginAlertsSequence(AlertTriggerMode mode, bool wait);
        ClientDevice ClientDevice { get; set; }
        Form CreateAlertInfoAndExecute(AlertToken token);
        void CreateAlertTimer();
        void CreateSnoozeTimer();
        void DestroyAlertTimer();
        void DestroySnoozeTimer();
        string DevAddress { get; set; }
        string DevName { get; set; }
        string DevPort { get; set; }
        /// <summary>
        /// Has the ISerializable.GetObjectData shape, but the interface does not inherit
        /// ISerializable, so callers reach it through this contract.
        /// </summary>
        void GetObjectData(SerializationInfo info, StreamingContext context);
        bool HasSuppliesAlertsFunctionality { get; set; }
        bool AlertSystemOn { get; set; }
        bool DeviceConnected { get; set; }
        bool Initialized { get; set; }
        bool LEDMDevice { get; set; }
        bool Popup { get; set; }
        bool PrintingAlerts { get; set; }
        bool RegisteredWithMasterSwitch { get; set; }
        bool SuppliesAlertsErrors { get; set; }
        bool SuppliesAlertsWarnings { get; set; }
        bool Systray { get; set; }
        Timer AlertTimer { get; set; }
        bool AlertTimerActive { get; set; }
        int AlertTimerInterval { get; set; }
        Timer NotificationTimer { get; set; }
        bool NotificationTimerActive { get; set; }
        int NotificationTimerInterval { get; set; }
        /// <summary>
        /// Standard event-handler signature, so it can be attached to a timer's Tick event.
        /// </summary>
        void OnAlertTimerTick(object sender, EventArgs e);
        StateManager Parent { get; set; }
        void RebootReactivationOfSnoozedAlerts(ArrayList actualAlerts);
        bool ReinitalizeSnoozedAlertsState { get; set; }
        void ResetAllAlertsPollingProperites();
        void RetractAllAlerts();
        void SnoozeTimerTick(object sender, EventArgs e);
        /// <summary>
        /// Notification choices arrive as int values, not bool, one per channel.
        /// </summary>
        void UserModifiedAlertNotificationMethod(int Popup, int Systray, int Desktop);
        Version Version { get; set; }
        /// <summary>
        /// Handler delegate types are nested in StateDevice, so this contract depends on that
        /// class.
        /// </summary>
        event StateDevice.MasterSwitchRegisterHandler MasterSwitchRegisterEvent;
        event StateDevice.MasterSwitchUnregisterHandler MasterSwitchUnregisterEvent;
        event StateDevice.NotifyDeviceIsInErrorHandler NotifyDeviceIsInErrorEvent;
        event StateDevice.NotifyDeviceIsOutOfErrorHandler NotifyDeviceIsOutOfErrorEvent;
        event StateDevice.PollingSwitchHandler PollingSwitchEvent;
    }
}
