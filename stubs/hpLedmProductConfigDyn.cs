// Stand-in for the LEDM device library: the product configuration tree of the printer file
// (its ProductConfig element).
using System.Xml;

namespace Com.HP.HPXML.DD.LEDMObjects
{
    public class hpLedmProductConfigDyn
    {
        XmlElement _config;

        public hpLedmProductConfigDyn(XmlElement printer)
        {
            _config = printer["ProductConfig"];
        }

        public bool Supported { get { return _config != null; } }

        public string MakeAndModel { get { return Attribute("makeAndModel"); } }

        public string SerialNumber { get { return Attribute("serialNumber"); } }

        string Attribute(string name)
        {
            return ((_config != null) && _config.HasAttribute(name)) ? _config.GetAttribute(name) : null;
        }
    }
}
