// Stand-in for the LEDM device library (Com.HP.HPXML) and for the printer itself: the printer is
// one XML file (see printers/ for samples). The object manager reads the file whenever it is
// asked, and watches its "connected" attribute to raise DeviceConnected and DeviceDisconnected.
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.HPXML.DD.LEDMObjects;
using Com.HP.HPXML.Mapper;

namespace Com.HP.HPXML
{
    public class XmlObjectManager
    {
        public delegate void DeviceConnectedEventHandler(object sender, EventArgs e);
        public delegate void DeviceDisconnectedEventHandler(object sender, EventArgs e);

        public event DeviceConnectedEventHandler DeviceConnected;
        public event DeviceDisconnectedEventHandler DeviceDisconnected;

        ClientDevice _device;
        string _printerFile;
        string _password;
        bool _connected;
        Timer _watch;

        public XmlObjectManager(ClientDevice device, string printerFile)
        {
            _device = device;
            _printerFile = printerFile;
            _connected = ReadConnected(false);
            _watch = new Timer(Watch, null, 1000, 1000);
        }

        public ClientDevice Device { get { return _device; } }

        public string PrinterFile { get { return _printerFile; } }

        /// <summary>
        /// The device password the program gives; null until the user enters one.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public bool IsDeviceConnected { get { return ReadConnected(_connected); } }

        public object GetUiElementMapper(string name)
        {
            if (name == "AlertsPageMapper")
            {
                return new LedmAlertsUiElementMapper(Printer());
            }
            return null;
        }

        public object GetNewSettableUiElementMapper(string name)
        {
            if (name == "OCVPageElementMapper")
            {
                return new OCVPageElementMapper(this);
            }
            return null;
        }

        /// <summary>
        /// Stops watching the printer.
        /// </summary>
        public void Close()
        {
            _watch.Dispose();
        }

        /// <summary>
        /// Reads the printer's file; a file being written is read again a moment later.
        /// </summary>
        public XmlElement Printer()
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(_printerFile);
                    return doc.DocumentElement;
                }
                catch (Exception)
                {
                    if (attempt == 4)
                    {
                        throw;
                    }
                    Thread.Sleep(50);
                }
            }
        }

        bool ReadConnected(bool unreadable)
        {
            try
            {
                return Printer().GetAttribute("connected") != "false";
            }
            catch (Exception)
            {
                return unreadable;
            }
        }

        void Watch(object state)
        {
            if (!Monitor.TryEnter(_watch))
            {
                return;
            }
            try
            {
                bool connected = ReadConnected(_connected);
                if (connected != _connected)
                {
                    _connected = connected;
                    if (connected && (DeviceConnected != null))
                    {
                        DeviceConnected(this, EventArgs.Empty);
                    }
                    else if (!connected && (DeviceDisconnected != null))
                    {
                        DeviceDisconnected(this, EventArgs.Empty);
                    }
                }
            }
            finally
            {
                Monitor.Exit(_watch);
            }
        }
    }

    public class LedmXmlObjectManager : XmlObjectManager
    {
        public LedmXmlObjectManager(ClientDevice device, string printerFile)
            : base(device, printerFile)
        {
        }

        public object GetTreeObject(Type type)
        {
            if (type == typeof(hpLedmProductConfigDyn))
            {
                return new hpLedmProductConfigDyn(Printer());
            }
            return null;
        }
    }
}
