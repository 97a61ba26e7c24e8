using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Com.HP.App.HPAppTools
{
    /// <summary>
    /// Reads, from OcvVerificationTypes.xml in the root directory, the verification values of one
    /// printer model: per colour the verification type (key BLACK, CYAN, ...) and whether its
    /// serial number is sent reversed (key BLACKSSN, ...). The model is found by its name, else
    /// by its base model name; an unknown model has no values.
    /// </summary>
    public class OcvVerificationTypeFinder
    {
        Hashtable _values;

        public OcvVerificationTypeFinder(string rootDir, string baseModelName, string modelName)
        {
            _values = new Hashtable();
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(rootDir, "OcvVerificationTypes.xml"));
            XmlElement model = null;
            foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("Model"))
            {
                if (element.GetAttribute("name") == modelName)
                {
                    model = element;
                    break;
                }
                if ((model == null) && (element.GetAttribute("name") == baseModelName))
                {
                    model = element;
                }
            }
            if (model != null)
            {
                foreach (XmlElement value in model.GetElementsByTagName("Value"))
                {
                    string text = value.InnerText.Trim();
                    _values[value.GetAttribute("key")] = (value.GetAttribute("type") == "bool") ? (object)bool.Parse(text) : text;
                }
            }
        }

        public Hashtable Values { get { return _values; } }
    }
}
