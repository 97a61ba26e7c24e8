using System;
using System.IO;
using System.Windows.Forms;
using Com.HP.App.Alerts;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;

namespace StatusAlerts.Tests
{
    /// <summary>
    /// A copy of the program's settings, strings and sample printers in a temporary folder,
    /// joined as Program joins them.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public readonly string Folder;
        public EnumerateClientDeviceList DeviceList;
        public DevicePollingMasterSwitchManager Dpmsm;
        public StateManager StateManager;

        public Sandbox()
        {
            Folder = Path.Combine(Path.GetTempPath(), "statusalerts-" + Guid.NewGuid().ToString("N"));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Folder, "printers"));
            foreach (string file in Directory.GetFiles(bin, "*.xml"))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            foreach (string file in Directory.GetFiles(Path.Combine(bin, "printers")))
            {
                File.Copy(file, Path.Combine(Folder, "printers", Path.GetFileName(file)));
            }
            Preferences.Load(Path.Combine(Folder, "StatusAlerts.settings.xml"));
        }

        /// <summary>
        /// Sets one value of the sandbox's settings file and reads the file again.
        /// </summary>
        public void Set(string name, string value)
        {
            string settings = Path.Combine(Folder, "StatusAlerts.settings.xml");
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(settings);
            System.Xml.XmlElement element = (System.Xml.XmlElement)doc.SelectSingleNode("//Value[@name='" + name + "']");
            element.InnerText = value;
            doc.Save(settings);
            Preferences.Load(settings);
        }

        public string Printer(string name)
        {
            return Path.Combine(Folder, "printers", name + ".xml");
        }

        /// <summary>
        /// Changes a printer's file as a user editing it would.
        /// </summary>
        /// <summary>
        /// Rewrites a printer file; a write that the program's own reads of it block (mono checks
        /// sharing within the process) is tried again a moment later.
        /// </summary>
        public void Edit(string name, Func<string, string> change)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    File.WriteAllText(Printer(name), change(File.ReadAllText(Printer(name))));
                    return;
                }
                catch (IOException) when (attempt < 4)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        public StateManager Start()
        {
            DeviceList = new EnumerateClientDeviceList((string)Preferences.GetValue("PrintersFolder"));
            Dpmsm = new DevicePollingMasterSwitchManager();
            StateManager = new StateManager(DeviceList, Dpmsm);
            return StateManager;
        }

        /// <summary>
        /// Stops like the tray's Exit does; the windows close as they do when the program ends.
        /// </summary>
        public void Stop()
        {
            foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
            {
                form.Close();
            }
            if (StateManager != null)
            {
                StateManager.StoreSnoozedAlerts();
                StateManager.Dispose();
                DeviceList.Close();
                StateManager = null;
            }
        }

        /// <summary>
        /// Runs the message loop until the condition holds or the time is up.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 8000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            Stop();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
