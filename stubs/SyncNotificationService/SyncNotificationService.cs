// Stand-in for the sync notification server, which can't be had here:
// it records each subscriber's callback under its firm code and calls Notify() back on "notify FIRM".
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Leap.Timesheet.Synchronisation.Receiver.ServerSyncNotificationService;

namespace SyncNotificationServiceStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SyncNotificationService : ISyncNotificationService
    {
        private readonly Dictionary<int, List<ISyncNotificationServiceCallback>> m_Subscribers = new Dictionary<int, List<ISyncNotificationServiceCallback>>();

        public void TimesheetSubscribe(int iFirmCode, Guid sInstanceGuid)
        {
            Subscribe("Timesheet", iFirmCode, sInstanceGuid);
        }

        public void AccountingSubscribe(int iFirmCode, Guid sInstanceGuid)
        {
            Subscribe("Accounting", iFirmCode, sInstanceGuid);
        }

        public bool Ping()
        {
            return true;
        }

        private void Subscribe(string subscription, int iFirmCode, Guid sInstanceGuid)
        {
            ISyncNotificationServiceCallback callback = OperationContext.Current.GetCallbackChannel<ISyncNotificationServiceCallback>();
            lock (m_Subscribers)
            {
                if (!m_Subscribers.ContainsKey(iFirmCode))
                {
                    m_Subscribers[iFirmCode] = new List<ISyncNotificationServiceCallback>();
                }
                m_Subscribers[iFirmCode].Add(callback);
            }
            Console.WriteLine("{0} subscription: firm {1}, id {2}", subscription, iFirmCode, sInstanceGuid);
        }

        // Calls Notify() on each callback of the firm, drops those that fail or are no longer open; returns how many were reached
        public int Notify(int iFirmCode)
        {
            List<ISyncNotificationServiceCallback> callbacks;
            lock (m_Subscribers)
            {
                if (!m_Subscribers.TryGetValue(iFirmCode, out callbacks))
                {
                    return 0;
                }
                callbacks = new List<ISyncNotificationServiceCallback>(callbacks);
            }

            int reached = 0;
            foreach (ISyncNotificationServiceCallback callback in callbacks)
            {
                try
                {
                    if (((ICommunicationObject)callback).State != CommunicationState.Opened)
                    {
                        throw new CommunicationObjectFaultedException();
                    }
                    callback.Notify();
                    reached++;
                }
                catch (Exception)
                {
                    lock (m_Subscribers)
                    {
                        m_Subscribers[iFirmCode].Remove(callback);
                    }
                }
            }
            return reached;
        }

        // Hosts the service at the address of the "TcpBinding" client endpoint in the config
        public static ServiceHost Open(SyncNotificationService service)
        {
            Uri address = new DuplexChannelFactory<ISyncNotificationService>(new InstanceContext(service), "TcpBinding").Endpoint.Address.Uri;
            ServiceHost host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(ISyncNotificationService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }

        public static void Main()
        {
            SyncNotificationService service = new SyncNotificationService();
            ServiceHost host = Open(service);
            Console.WriteLine("Listening at {0}", host.Description.Endpoints[0].Address);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ');
                int iFirmCode;
                if (words.Length == 2 && words[0] == "notify" && int.TryParse(words[1], out iFirmCode))
                {
                    Console.WriteLine("Reached {0}", service.Notify(iFirmCode));
                }
            }
            host.Abort();
        }
    }
}
