// Stand-in for the Windows print spooler (Com.HP.App.HPLibHelper): a printer's queue is the
// folder named after its port in the "PrintQueuesFolder" setting, and a file appearing there is
// a print job starting. Also the WMI print-job monitor, which runs nowhere but on Windows: it
// starts and stops and raises nothing.
using System;
using System.Collections;
using System.IO;
using System.Management;
using System.Threading;
using Com.HP.App.HPAppTools;

namespace Com.HP.App.HPLibHelper
{
    public delegate void PrintJobEventHandler(object sender, ManagementObject printJob);
    public delegate void PrintJobStatusChanged(object sender, PrintJobChangeEventArgs e);

    public class PrintJobMonitor
    {
        public event PrintJobEventHandler PrintJobChange;

        public void StartTracking()
        {
        }

        public void StopListening()
        {
        }

        public void Dispose()
        {
        }
    }

    public class PrinterQueueInfo
    {
        string _spoolerName;
        string _portName;

        public PrinterQueueInfo(string spoolerName, string portName)
        {
            _spoolerName = spoolerName;
            _portName = portName;
        }

        public string SpoolerName { get { return _spoolerName; } }
        public string PortName { get { return _portName; } }
    }

    public class PrintJobChangeEventArgs : EventArgs
    {
        PrinterQueueInfo _printerInfo;

        public PrintJobChangeEventArgs(PrinterQueueInfo printerInfo)
        {
            _printerInfo = printerInfo;
        }

        public PrinterQueueInfo PrinterInfo { get { return _printerInfo; } }
    }

    public class PrintQueueMonitor
    {
        public event PrintJobStatusChanged OnJobStatusChange;

        /// <summary>
        /// Each watched queue with the job files already seen in it, keyed by port.
        /// </summary>
        Hashtable _queues = Hashtable.Synchronized(new Hashtable());
        Timer _watch;

        class Queue
        {
            public PrinterQueueInfo info;
            public string folder;
            public Hashtable seen = new Hashtable();
        }

        public PrintQueueMonitor()
        {
            _watch = new Timer(Watch, null, 1000, 1000);
        }

        public void RegisterForPrintJobInitiatedEvent(PrinterQueueInfo pqi)
        {
            Queue queue = new Queue();
            queue.info = pqi;
            queue.folder = Path.Combine((string)Preferences.GetValue("PrintQueuesFolder"), pqi.PortName);
            Directory.CreateDirectory(queue.folder);
            foreach (string file in Directory.GetFiles(queue.folder))
            {
                queue.seen[file] = file;
            }
            _queues[pqi.PortName] = queue;
        }

        public void Stop()
        {
            _watch.Dispose();
            _queues.Clear();
        }

        void Watch(object state)
        {
            if (!Monitor.TryEnter(_watch))
            {
                return;
            }
            try
            {
                foreach (Queue queue in new ArrayList(_queues.Values))
                {
                    foreach (string file in Directory.GetFiles(queue.folder))
                    {
                        if (!queue.seen.ContainsKey(file))
                        {
                            queue.seen[file] = file;
                            Console.WriteLine("PrintQueueMonitor: job {0} on {1}", Path.GetFileName(file), queue.info.PortName);
                            if (OnJobStatusChange != null)
                            {
                                OnJobStatusChange(this, new PrintJobChangeEventArgs(queue.info));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("PrintQueueMonitor: {0}", ex.Message);
            }
            finally
            {
                Monitor.Exit(_watch);
            }
        }
    }
}
