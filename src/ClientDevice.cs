using System;
using System.Collections;

namespace Com.HP.App.HPToolkit.HPDevice
{
    /// <summary>
    /// One installed printer: its names, port and guid, and a property bag holding its object
    /// manager, view processor and settings. A key that is not in the bag gives null.
    /// </summary>
    public class ClientDevice
    {
        string _portName;
        string _friendlyName;
        string _modelName;
        string _devGuid;
        bool _isLedmDataModel;
        Hashtable _properties;

        public ClientDevice(string portName, string friendlyName, string modelName, string devGuid, bool isLedmDataModel)
        {
            _portName = portName;
            _friendlyName = friendlyName;
            _modelName = modelName;
            _devGuid = devGuid;
            _isLedmDataModel = isLedmDataModel;
            _properties = new Hashtable();
        }

        public object this[string key]
        {
            get { return _properties[key]; }
            set { _properties[key] = value; }
        }

        public string PortName { get { return _portName; } }
        public string FriendlyName { get { return _friendlyName; } }
        public string ModelName { get { return _modelName; } }
        public string DevGuid { get { return _devGuid; } }
        public bool IsLedmDataModel { get { return _isLedmDataModel; } }
    }
}
