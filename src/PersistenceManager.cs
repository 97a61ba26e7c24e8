using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPTools
{
    /// <summary>
    /// Saves objects to files under the "PersistenceFolder" setting. A key of several names is a
    /// path of folders, so GetObject(model, port, type) reads model/port/type and
    /// ObjectExists(port) tells whether anything is saved under the port.
    /// </summary>
    public static class PersistenceManager
    {
        static readonly object _lock = new object();

        public static object GetObject(string key)
        {
            return Read(key);
        }

        public static object GetObject(string portName, string typeName)
        {
            return Read(portName, typeName);
        }

        public static object GetObject(string modelName, string portName, string typeName)
        {
            return Read(modelName, portName, typeName);
        }

        public static bool ObjectExists(string key)
        {
            string path = PathOf(key);
            return File.Exists(path) || Directory.Exists(path);
        }

        public static void SetObject(string key, object value)
        {
            Write(value, key);
        }

        public static void SetObject(string modelName, string portName, string typeName, object value)
        {
            Write(value, modelName, portName, typeName);
        }

        static string PathOf(params string[] names)
        {
            string path = (string)Com.HP.App.HPAppTools.Preferences.GetValue("PersistenceFolder");
            foreach (string name in names)
            {
                string part = (name == null) ? "_" : name;
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    part = part.Replace(c, '_');
                }
                path = Path.Combine(path, part);
            }
            return path;
        }

        /// <summary>
        /// Returns null when nothing is saved under the key or the saved object cannot be read.
        /// </summary>
        static object Read(params string[] names)
        {
            string path = PathOf(names);
            lock (_lock)
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                try
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        return new BinaryFormatter().Deserialize(fs);
                    }
                }
                catch (Exception ex)
                {
                    DebugOutput.WriteLine("PersistenceManager: cannot read {0}: {1}", 3, path, ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Saving null removes what is saved under the key.
        /// </summary>
        static void Write(object value, params string[] names)
        {
            string path = PathOf(names);
            lock (_lock)
            {
                if (value == null)
                {
                    File.Delete(path);
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    new BinaryFormatter().Serialize(fs, value);
                }
            }
        }
    }

    /// <summary>
    /// Marks the objects that PersistenceManager saves.
    /// </summary>
    public interface IObjectPersistence
    {
    }
}
