using System;
using System.ServiceModel;

using Leap.Timesheet.Synchronisation.Receiver.ServerSyncNotificationService;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.Synchronisation.Receiver
{
    public class SynchroniseListener : ISyncNotificationServiceCallback
    {
        //Declare Delegate
        public delegate void SynchroniseEventHandler(object sender, EventArgs e);

        //Declare EventHandlers
        public event SynchroniseEventHandler SynchroniseNowEvent;

        private int m_FirmCode;
        private SyncNotificationServiceClient m_Client;
        private bool m_bIsStarted = false;
        private DateTime m_StartTime = DateTime.MinValue;

        public bool IsExpired
        {
            get
            {
                bool bResult = false;

                if (DateTime.Now.Subtract(m_StartTime).TotalSeconds > 300)
                {
                    bResult = true;
                }

                return bResult;
            }
        }
                        
        // Default constructor
        public SynchroniseListener()
        {
        }

        public SynchroniseListener(int firmCode)
        {
            m_FirmCode = firmCode;
        }

        public bool Start(Guid TimesheetId)
        {
            m_Client = null;
            try
            {
                m_StartTime = DateTime.Now;

                InstanceContext context = new InstanceContext(this);

                m_Client = new SyncNotificationServiceClient(context, "TcpBinding");

                m_Client.Open();

                m_Client.TimesheetSubscribe(m_FirmCode, TimesheetId);

                m_bIsStarted = true;
            }
            catch (Exception ex)
            {
                m_bIsStarted = false;
                LogHelper.LogError("Error occured in SynchNotificationService.Start() -> ", ex);

                Stop();
            }
            return m_bIsStarted;
        }

        public bool Renew(Guid TimesheetId)
        {
            bool bResult = false;

            // Renew by start a new session
            // A non-completing TCP session is usually aborted after 5 minutes.

            SyncNotificationServiceClient oldClient = m_Client; //The subscription is calling Start() and changes the m_Client to a new one.

            bResult = Start(TimesheetId); //Start new session

            try
            {
                // Cleanup after previous session
                if (oldClient != null)
                {
                    oldClient.Close();
                }
            }
            catch
            {
            }

            return bResult;
        }

        public void Stop()
        {
            m_bIsStarted = false;
            try
            {
                if (m_Client != null)
                {
                    m_Client.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error occured in SynchNotificationService.Stop() -> ", ex);
            }

            m_Client = null;
        }

        public bool Ping()
        {
            bool bResult = false;
            try
            {
                if (m_Client != null)
                {
                    bResult = m_Client.Ping();
                }
                else
                {
                    bResult = false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Exception occured in SynchNotificationService.Ping() -> ", ex);
                bResult = false;
            }
            finally
            {
                if (bResult == false)
                {
                    LogHelper.LogError("Failed to Ping in SynchNotificationService.Ping() -> ");
                    Stop();
                }
            }
            return bResult;
        }

        //will be callbacked by the service
        public void Notify()
        {
            FireSynchroniseNowEvent();
        }

        private void FireSynchroniseNowEvent()
        {
            // Event will be null if there are no subscribers
            if (SynchroniseNowEvent != null)
            {
                // Use this to raise any event notifications to subscribers
                if (m_bIsStarted)
                {
                    SynchroniseNowEvent(this, new EventArgs());
                }
            }
        }
        
    }

    namespace ServerSyncNotificationService
    {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
        [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServerSyncNotificationService.ISyncNotificationService", CallbackContract=typeof(ISyncNotificationServiceCallback))]
        public interface ISyncNotificationService
        {
    
            [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISyncNotificationService/TimesheetSubscribe", ReplyAction="http://tempuri.org/ISyncNotificationService/TimesheetSubscribeResponse")]
            void TimesheetSubscribe(int iFirmCode, System.Guid sInstanceGuid);
    
            [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISyncNotificationService/AccountingSubscribe", ReplyAction="http://tempuri.org/ISyncNotificationService/AccountingSubscribeResponse")]
            void AccountingSubscribe(int iFirmCode, System.Guid sInstanceGuid);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ISyncNotificationService/Ping", ReplyAction = "http://tempuri.org/ISyncNotificationService/PingResponse")]
            bool Ping();
        }
    
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
        public interface ISyncNotificationServiceCallback
        {
    
            [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ISyncNotificationService/Notify")]
            void Notify();
        }
    
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        public partial class SyncNotificationServiceClient : System.ServiceModel.DuplexClientBase<ISyncNotificationService>, ISyncNotificationService
        {
    
            public SyncNotificationServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                    base(callbackInstance)
            {
            }
    
            public SyncNotificationServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                    base(callbackInstance, endpointConfigurationName)
            {
            }
    
            public SyncNotificationServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                    base(callbackInstance, endpointConfigurationName, remoteAddress)
            {
            }
    
            public SyncNotificationServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(callbackInstance, endpointConfigurationName, remoteAddress)
            {
            }
    
            public SyncNotificationServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(callbackInstance, binding, remoteAddress)
            {
            }
    
            public void TimesheetSubscribe(int iFirmCode, System.Guid sInstanceGuid)
            {
                base.Channel.TimesheetSubscribe(iFirmCode, sInstanceGuid);
            }
    
            public void AccountingSubscribe(int iFirmCode, System.Guid sInstanceGuid)
            {
                base.Channel.AccountingSubscribe(iFirmCode, sInstanceGuid);
            }

            public bool Ping()
            {
                return base.Channel.Ping();
            }
        }
    }
}
