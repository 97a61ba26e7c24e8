// Stand-in for the device-event service (HPServiceCommunicator). It keeps the subscriptions
// and, once a second, reads the alert table of each subscribed printer's file (the file in the
// "PrintersFolder" setting whose guid matches); when the table has changed it calls the
// subscriber back with EventAlertTableAddedOrRemoved, on its own thread.
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;
using Com.HP.App.HPAppTools;

namespace HPServiceCommunicator
{
    public class ServiceCommunicator
    {
        public enum EventTypes
        {
            AlertTableChanged
        }

        public delegate bool EventingCallBack(EventingPacket.SubPacket packet);
    }

    public class EventingPacket
    {
        public class SubPacket
        {
            public enum EventTypes
            {
                EventAlertTableAddedOrRemoved
            }

            string _deviceGuid;
            EventTypes _eventType;

            public SubPacket(string deviceGuid, EventTypes eventType)
            {
                _deviceGuid = deviceGuid;
                _eventType = eventType;
            }

            public string DeviceGuid { get { return _deviceGuid; } }
            public EventTypes EventType { get { return _eventType; } }
        }
    }

    public interface IHPLaserJetService
    {
        bool SubscribeToEvents(string deviceGuid, ServiceCommunicator.EventTypes[] types, ServiceCommunicator.EventingCallBack callback);
        void UpdateEventSubscription(string deviceGuid, ServiceCommunicator.EventTypes[] types, bool remove);
        bool RemoveEventSubscription(string deviceGuid);
    }

    public static class HPLaserJetServiceWrapper
    {
        static LaserJetService _instance = new LaserJetService();

        public static IHPLaserJetService Instance()
        {
            return _instance;
        }

        class Subscription
        {
            public ServiceCommunicator.EventingCallBack callback;
            public string alertTable;
        }

        class LaserJetService : IHPLaserJetService
        {
            Hashtable _subscriptions = Hashtable.Synchronized(new Hashtable());
            Timer _watch;

            public LaserJetService()
            {
                _watch = new Timer(Watch, null, 1000, 1000);
            }

            public bool SubscribeToEvents(string deviceGuid, ServiceCommunicator.EventTypes[] types, ServiceCommunicator.EventingCallBack callback)
            {
                Subscription subscription = new Subscription();
                subscription.callback = callback;
                subscription.alertTable = AlertTableOf(deviceGuid);
                _subscriptions[deviceGuid] = subscription;
                Console.WriteLine("HPLaserJetService: subscribed {0}", deviceGuid);
                return true;
            }

            public void UpdateEventSubscription(string deviceGuid, ServiceCommunicator.EventTypes[] types, bool remove)
            {
                // There is one event type; the subscription stands until it is removed.
            }

            public bool RemoveEventSubscription(string deviceGuid)
            {
                bool subscribed = _subscriptions.ContainsKey(deviceGuid);
                _subscriptions.Remove(deviceGuid);
                Console.WriteLine("HPLaserJetService: subscription of {0} removed", deviceGuid);
                return subscribed;
            }

            void Watch(object state)
            {
                if (!Monitor.TryEnter(_watch))
                {
                    return;
                }
                try
                {
                    foreach (string guid in new ArrayList(_subscriptions.Keys))
                    {
                        Subscription subscription = (Subscription)_subscriptions[guid];
                        string table = AlertTableOf(guid);
                        if ((subscription != null) && (table != null) && (table != subscription.alertTable))
                        {
                            subscription.alertTable = table;
                            subscription.callback(new EventingPacket.SubPacket(guid, EventingPacket.SubPacket.EventTypes.EventAlertTableAddedOrRemoved));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("HPLaserJetService: {0}", ex.Message);
                }
                finally
                {
                    Monitor.Exit(_watch);
                }
            }

            /// <summary>
            /// The alert table of the printer with this guid, as text; null when no file has it
            /// or the file cannot be read now.
            /// </summary>
            static string AlertTableOf(string guid)
            {
                string folder = Preferences.GetValue("PrintersFolder") as string;
                if ((folder == null) || !Directory.Exists(folder))
                {
                    return null;
                }
                foreach (string file in Directory.GetFiles(folder, "*.xml"))
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(file);
                        if (doc.DocumentElement.GetAttribute("guid") == guid)
                        {
                            XmlElement table = doc.DocumentElement["AlertTable"];
                            return (table != null) ? table.OuterXml : "";
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return null;
            }
        }
    }
}
