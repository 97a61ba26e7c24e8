using System;
using System.Collections;
using System.Xml;

namespace Com.HP.App.HPToolkit
{
    /// <summary>
    /// The view side of a printer: gives the string table its texts come from.
    /// </summary>
    public class ViewProcessor
    {
        StringFactory _stringFactory;

        public ViewProcessor(string stringTableFile)
        {
            _stringFactory = new StringFactory(stringTableFile);
        }

        public StringFactory StringFactory { get { return _stringFactory; } }
    }

    /// <summary>
    /// The program's strings, read from the string table file: one String element per key.
    /// </summary>
    public class StringFactory
    {
        Hashtable _strings;

        public StringFactory(string stringTableFile)
        {
            _strings = new Hashtable();
            XmlDocument doc = new XmlDocument();
            doc.Load(stringTableFile);
            foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("String"))
            {
                _strings[element.GetAttribute("key")] = element.InnerText;
            }
        }

        /// <summary>
        /// A key missing from the table gives the key itself, so the gap shows where the text
        /// would be.
        /// </summary>
        public string GetString(string key)
        {
            string value = (string)_strings[key];
            return (value != null) ? value : key;
        }
    }
}
