using System;
using System.Collections;
using Microsoft.Win32;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit
{
    /// <summary>
    /// A client told when the polling of one of its printers is switched off.
    /// </summary>
    public interface IMasterSwitch
    {
        void MasterSwitchCallBack(object sender, DevicePollingEventArgs e);
    }

    /// <summary>
    /// A client told when the Windows session goes away (false) and comes back (true).
    /// </summary>
    public interface IFUSEvents
    {
        void FUSCallBack(object sender, DevicePollingEventArgs e);
    }

    public class DevicePollingEventArgs : EventArgs
    {
        string _deviceRef;
        bool _pollingState;

        public DevicePollingEventArgs(string deviceRef, bool pollingState)
        {
            _deviceRef = deviceRef;
            _pollingState = pollingState;
        }

        public string DeviceRef { get { return _deviceRef; } }
        public bool PollingState { get { return _pollingState; } }
    }

    /// <summary>
    /// Keeps the master switches registered for each printer port. Switching a port's polling off
    /// calls its switches back; a fast user switch (Windows session switch) calls every client
    /// that takes session events.
    /// </summary>
    public class DevicePollingMasterSwitchManager
    {
        Hashtable _switches;
        /// <summary>
        /// Every client that registered and takes session events; it stays here while its
        /// printers are suspended, so it hears when the session comes back.
        /// </summary>
        ArrayList _fusClients;

        public DevicePollingMasterSwitchManager()
        {
            _switches = new Hashtable();
            _fusClients = new ArrayList();
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(OnSessionSwitch);
        }

        public void Register(string devPortName, IMasterSwitch client)
        {
            lock (_switches)
            {
                ArrayList clients = (ArrayList)_switches[devPortName];
                if (clients == null)
                {
                    clients = new ArrayList();
                    _switches[devPortName] = clients;
                }
                if (!clients.Contains(client))
                {
                    clients.Add(client);
                }
                if ((client is IFUSEvents) && !_fusClients.Contains(client))
                {
                    _fusClients.Add(client);
                }
            }
            DebugOutput.WriteLine("DevicePollingMasterSwitchManager: {0} registered", 3, devPortName);
        }

        public void UnRegister(string devPortName, IMasterSwitch client)
        {
            lock (_switches)
            {
                ArrayList clients = (ArrayList)_switches[devPortName];
                if (clients != null)
                {
                    clients.Remove(client);
                    if (clients.Count == 0)
                    {
                        _switches.Remove(devPortName);
                    }
                }
            }
            DebugOutput.WriteLine("DevicePollingMasterSwitchManager: {0} unregistered", 3, devPortName);
        }

        /// <summary>
        /// Switches the polling of one printer off: each switch registered for its port is told.
        /// </summary>
        public void TurnOffPolling(string devPortName)
        {
            ArrayList clients;
            lock (_switches)
            {
                clients = (_switches[devPortName] == null) ? new ArrayList() : new ArrayList((ArrayList)_switches[devPortName]);
            }
            foreach (IMasterSwitch client in clients)
            {
                client.MasterSwitchCallBack(this, new DevicePollingEventArgs(devPortName, false));
            }
        }

        /// <summary>
        /// Tells every client that has registered and takes session events that the session went away
        /// (false) or came back (true).
        /// </summary>
        public void UserSwitched(bool active)
        {
            ArrayList clients;
            lock (_switches)
            {
                clients = new ArrayList(_fusClients);
            }
            foreach (IFUSEvents client in clients)
            {
                client.FUSCallBack(this, new DevicePollingEventArgs(null, active));
            }
        }

        void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.ConsoleDisconnect:
                case SessionSwitchReason.RemoteDisconnect:
                    UserSwitched(false);
                    break;
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                    UserSwitched(true);
                    break;
            }
        }
    }
}
