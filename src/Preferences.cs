using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Com.HP.App.HPAppTools
{
    /// <summary>
    /// The program's settings, read from one settings file. Each value has a type (bool, int,
    /// string or path) and comes back typed; a path is made absolute against the settings file's
    /// folder. A name that is not in the file gives null.
    /// </summary>
    public static class Preferences
    {
        static Hashtable _values = new Hashtable();

        public static void Load(string settingsFile)
        {
            Hashtable values = new Hashtable();
            string folder = Path.GetDirectoryName(Path.GetFullPath(settingsFile));
            XmlDocument doc = new XmlDocument();
            doc.Load(settingsFile);
            foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("Value"))
            {
                string text = element.InnerText.Trim();
                object value;
                switch (element.GetAttribute("type"))
                {
                    case "bool":
                        value = bool.Parse(text);
                        break;
                    case "int":
                        value = int.Parse(text);
                        break;
                    case "path":
                        value = Path.GetFullPath(Path.Combine(folder, text));
                        break;
                    default:
                        value = text;
                        break;
                }
                values[element.GetAttribute("name")] = value;
            }
            _values = values;
        }

        public static object GetValue(string name)
        {
            return _values[name];
        }
    }
}
