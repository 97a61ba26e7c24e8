/*
 * Tracks the installed printers by watching a folder of printer XML files. Each file is read into
 * a ClientDevice keyed by port, whose property bag gets the model names, a shared view processor,
 * a copy of the settings and its own object manager. A one-second timer compares the folder with
 * the files already known and adds or removes printers, raising the matching event on the timer
 * thread. Files present at construction are added without events, and Close stops the timer and
 * closes each printer's object manager.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.HPXML;

namespace Com.HP.App.HPToolkit.HPDevice
{
    /// <summary>
    /// Both events are raised with DevEnumEventArgs, so handlers cast the EventArgs to read the
    /// port.
    /// </summary>
    public delegate void DeviceEnumAddEventHandler(object sender, EventArgs e);
    public delegate void DeviceEnumRemoveEventHandler(object sender, EventArgs e);

    public class DevEnumEventArgs : EventArgs
    {
        string _portName;

        public DevEnumEventArgs(string portName)
        {
            _portName = portName;
        }

        public string PortName { get { return _portName; } }
    }

    /// <summary>
    /// The installed printers, one per printer file in the printers folder, keyed by port. The
    /// folder is watched: a new file adds a printer and a deleted one removes it, each with its
    /// event, raised on the watch thread.
    /// </summary>
    public class EnumerateClientDeviceList
    {
        /// <summary>
        /// The settings every printer's property bag takes from the settings file.
        /// </summary>
        static readonly string[] DeviceSettings = { "ProductPath", "NotificationPollRate", "AlertPollRate", "isPopUpOn", "isSystrayOn", "isPrintingAlertsOn", "suppliesFraudInfoURL", "directIESOLink", "suppliesReturnAndRecyclingURL", "DefaultAlertPicture", "iconURL" };

        string _folder;
        /// <summary>
        /// Synchronized because the watch thread adds and removes entries while other threads may
        /// read DeviceList.
        /// </summary>
        Hashtable _deviceList;
        /// <summary>
        /// Maps each file path read so far to its port. It also serves as the lock that keeps two
        /// watch passes from running at once.
        /// </summary>
        Hashtable _portOfFile;
        ViewProcessor _viewProcessor;
        Timer _watch;

        public event DeviceEnumAddEventHandler ClientEnumerationAdditionEvent;
        public event DeviceEnumRemoveEventHandler ClientEnumerationRemoveEvent;

        public EnumerateClientDeviceList(string printersFolder)
        {
            _folder = printersFolder;
            _deviceList = Hashtable.Synchronized(new Hashtable());
            _portOfFile = new Hashtable();
            // One view processor, built from the "StringTable" setting, is shared by every
            // printer.
            _viewProcessor = new ViewProcessor((string)Preferences.GetValue("StringTable"));
            // Creates the folder when it is missing, so the file listing below cannot fail on a
            // first run; it does nothing when the folder exists.
            Directory.CreateDirectory(_folder);
            foreach (string file in Directory.GetFiles(_folder, "*.xml"))
            {
                Add(file);
            }
            // First fires after one second, then every second after that.
            _watch = new Timer(Watch, null, 1000, 1000);
        }

        public Hashtable DeviceList { get { return _deviceList; } }

        /// <summary>
        /// Stops watching the folder and the printers.
        /// </summary>
        public void Close()
        {
            _watch.Dispose();
            foreach (ClientDevice device in _deviceList.Values)
            {
                ((XmlObjectManager)device["XmlObjectManager"]).Close();
            }
        }

        ClientDevice Add(string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                XmlElement printer = doc.DocumentElement;
                string ledm = printer.GetAttribute("ledm");
                // Only an attribute of exactly "false" marks a non-LEDM printer. A missing
                // attribute reads as empty and counts as LEDM.
                ClientDevice device = new ClientDevice(printer.GetAttribute("port"), printer.GetAttribute("name"), printer.GetAttribute("model"), printer.GetAttribute("guid"), ledm != "false");
                device["Model"] = device.ModelName;
                device["BaseModelName"] = printer.GetAttribute("baseModel");
                device["ViewProcessor"] = _viewProcessor;
                // The settings are copied into the bag when the printer is added.
                foreach (string name in DeviceSettings)
                {
                    device[name] = Preferences.GetValue(name);
                }
                device["XmlObjectManager"] = new LedmXmlObjectManager(device, file);
                // The file is recorded only once the whole read has succeeded, which is why a file
                // that failed is seen as new again on the next pass.
                _portOfFile[file] = device.PortName;
                _deviceList[device.PortName] = device;
                DebugOutput.WriteLine("EnumerateClientDeviceList: printer {0} on port {1}", 3, device.FriendlyName, device.PortName);
                return device;
            }
            catch (Exception ex)
            {
                // A file that is still being written is read again on the next pass.
                DebugOutput.WriteLine("EnumerateClientDeviceList: cannot read {0}: {1}", 3, file, ex.Message);
                return null;
            }
        }

        void Watch(object state)
        {
            // Skips this tick when the previous pass still holds the lock, since timer callbacks
            // can overlap when a pass takes longer than a second.
            if (!Monitor.TryEnter(_portOfFile))
            {
                return;
            }
            try
            {
                // Any exception is logged and the pass ends, so the timer keeps going and the next
                // tick tries again.
                WatchFolder();
            }
            catch (Exception ex)
            {
                DebugOutput.WriteLine("EnumerateClientDeviceList: watch failed: {0}", 3, ex.Message);
            }
            finally
            {
                Monitor.Exit(_portOfFile);
            }
        }

        void WatchFolder()
        {
            // New files are handled before deleted ones within the same pass.
            foreach (string file in Directory.GetFiles(_folder, "*.xml"))
            {
                if (!_portOfFile.ContainsKey(file))
                {
                    ClientDevice device = Add(file);
                    if ((device != null) && (ClientEnumerationAdditionEvent != null))
                    {
                        ClientEnumerationAdditionEvent(this, new DevEnumEventArgs(device.PortName));
                    }
                }
            }
            // Iterates over a copy of the keys, because removing from a Hashtable while
            // enumerating it throws.
            foreach (string file in new ArrayList(_portOfFile.Keys))
            {
                if (!File.Exists(file))
                {
                    string port = (string)_portOfFile[file];
                    _portOfFile.Remove(file);
                    ClientDevice device = (ClientDevice)_deviceList[port];
                    _deviceList.Remove(port);
                    ((XmlObjectManager)device["XmlObjectManager"]).Close();
                    DebugOutput.WriteLine("EnumerateClientDeviceList: printer on port {0} removed", 3, port);
                    if (ClientEnumerationRemoveEvent != null)
                    {
                        ClientEnumerationRemoveEvent(this, new DevEnumEventArgs(port));
                    }
                }
            }
        }
    }
}
