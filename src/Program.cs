using System;
using System.IO;
using System.Windows.Forms;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// The start: loads the settings (the file named by the first argument, else
    /// StatusAlerts.settings.xml beside the program), builds the printer list, the master switch
    /// manager and the StateManager, and runs until the tray's Exit.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string settings = (args.Length > 0) ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StatusAlerts.settings.xml");
            Preferences.Load(settings);
            DebugOutput.WriteLine("Program: settings from {0}", 3, settings);

            EnumerateClientDeviceList deviceList = new EnumerateClientDeviceList((string)Preferences.GetValue("PrintersFolder"));
            DevicePollingMasterSwitchManager dpmsm = new DevicePollingMasterSwitchManager();
            StateManager stateManager = new StateManager(deviceList, dpmsm);

            Application.Run();

            stateManager.StoreSnoozedAlerts();
            stateManager.Dispose();
            deviceList.Close();
            DebugOutput.WriteLine("Program: exit", 3);
        }
    }
}
