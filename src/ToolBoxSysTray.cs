using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// The tray icon: one menu entry per printer that turns its alerts off or on, and Exit. The
    /// icon shows an error while any printer reports an error alert.
    /// </summary>
    public class ToolBoxSysTray
    {
        StateManager _owner;
        NotifyIcon _notifyIcon;
        ContextMenu _menu;
        MenuItem _exit;
        /// <summary>
        /// The menu entry of each printer, keyed by port.
        /// </summary>
        Hashtable _printerItems;
        /// <summary>
        /// The alerts that put the tray into its error state, keyed by their text.
        /// </summary>
        Hashtable _errorAlerts;

        public ToolBoxSysTray(StateManager owner)
        {
            _owner = owner;
            _printerItems = new Hashtable();
            _errorAlerts = new Hashtable();
            _menu = new ContextMenu();
            _exit = new MenuItem("Exit", new EventHandler(OnExit));
            _menu.MenuItems.Add(_exit);
            _notifyIcon = new NotifyIcon();
            _notifyIcon.ContextMenu = _menu;
            _notifyIcon.Icon = SystemIcons.Application;
            _notifyIcon.Text = "Printer status alerts";
            _notifyIcon.Visible = true;
        }

        public void AddPrinterToTurnOffAlerts(string devPort, StateDevice device)
        {
            SetPrinterItem(devPort, "Turn alerts off for " + device.DevName, false);
        }

        public void AddPrinterToTurnOnAlerts(string devPort, StateDevice device)
        {
            SetPrinterItem(devPort, "Turn alerts on for " + device.DevName, true);
        }

        public void RemovePrinterFromSystray(string devPort)
        {
            MenuItem item = (MenuItem)_printerItems[devPort];
            if (item != null)
            {
                _menu.MenuItems.Remove(item);
                _printerItems.Remove(devPort);
            }
        }

        public void SetAlertState(AlertToken token)
        {
            _errorAlerts[token.ToString()] = token;
            ShowState();
        }

        public void ClearAlertState(AlertToken token)
        {
            _errorAlerts.Remove(token.ToString());
            ShowState();
        }

        public bool InErrorState { get { return _errorAlerts.Count > 0; } }

        /// <summary>
        /// The entry's tag tells whether clicking it turns the printer's alerts on.
        /// </summary>
        void SetPrinterItem(string devPort, string text, bool turnOn)
        {
            MenuItem item = (MenuItem)_printerItems[devPort];
            if (item == null)
            {
                item = new MenuItem(text, new EventHandler(OnPrinterItem));
                _menu.MenuItems.Add(_menu.MenuItems.IndexOf(_exit), item);
                _printerItems[devPort] = item;
            }
            item.Text = text;
            item.Tag = new object[] { devPort, turnOn };
            DebugOutput.WriteLine("ToolBoxSysTray: {0}", 3, text);
        }

        /// <summary>
        /// Turns the printer's alerts off or on, keeping its other settings.
        /// </summary>
        void OnPrinterItem(object sender, EventArgs e)
        {
            object[] tag = (object[])((MenuItem)sender).Tag;
            string devPort = (string)tag[0];
            StateDevice device = _owner.GetStateDevice(devPort);
            if (device != null)
            {
                _owner.UpdateAlertsSettingsForADevice(devPort, (bool)tag[1], device.Popup, device.Systray, false,
                    device.SuppliesAlertsWarnings, device.SuppliesAlertsErrors, device.PrintingAlerts, device.ShowAlertsAnytime);
            }
        }

        void ShowState()
        {
            _notifyIcon.Icon = InErrorState ? SystemIcons.Error : SystemIcons.Application;
            _notifyIcon.Text = InErrorState ? "Printer status alerts - a printer needs attention" : "Printer status alerts";
        }

        void OnExit(object sender, EventArgs e)
        {
            DebugOutput.WriteLine("ToolBoxSysTray: Exit", 3);
            _notifyIcon.Visible = false;
            Application.Exit();
        }
    }
}
