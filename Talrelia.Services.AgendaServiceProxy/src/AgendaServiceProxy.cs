/*
 * Wraps the agenda subscription service as a client proxy. Each operation reads its own method
 * name by reflection and passes that name, with any arguments, to the base class's Invoke. A
 * send-only subclass registers itself as the callback with empty event handlers, so callers can
 * send requests while events from the service are ignored.
 */
using System;
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    public class AgendaServiceProxy : SubscriptionServiceProxyBase<IAgendaSubscriptionService, IAgendaServiceEvents>, IAgendaServiceProxy
    {
        public AgendaServiceProxy() { }
        public AgendaServiceProxy(IAgendaServiceEvents callbackInstance, string endpointConfigurationName)
            : base (callbackInstance, endpointConfigurationName) { }
        public AgendaServiceProxy(IAgendaServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base (callbackInstance, endpointConfigurationName, remoteAddress + "/AgendaService") { }

        public void StartPollRound() { Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name); }
        public void StopPollRound(int pollRoundId) { Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, pollRoundId); }
        /// <summary>
        /// Forwards to the base class's Subscribe instead of going through Invoke.
        /// </summary>
        public void Subscribe(AgendaServiceSubscriptionTopics topic, string subscriberName) { base.Subscribe(topic, subscriberName); }

        public void OpenService() { Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name); }
        public void UnsubscribeAll() { Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name); }
        public void CloseService() { Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name); }
        /// <summary>
        /// The typed Invoke returns the service's reply as the requested type.
        /// </summary>
        public ServiceInitialisationStatus GetServiceInitialisationStatus() {return Invoke<ServiceInitialisationStatus>(System.Reflection.MethodBase.GetCurrentMethod().Name); }
        public System.Version GetServiceVersion() { return Invoke<System.Version>(System.Reflection.MethodBase.GetCurrentMethod().Name); }
        public void SubscribeToOtherServices() { Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name); }
    }

    public class AgendaServiceSendOnlyProxy : AgendaServiceProxy, IAgendaServiceEvents
    {
        public AgendaServiceSendOnlyProxy(string endpointConfigurationName)
        {
            // Uses the parameterless base constructor, then registers itself as the callback for
            // the given endpoint.
            Initialize(this, endpointConfigurationName);
        }

        public void PollRoundStarted(int pollRoundId) {}
        public void PollRoundStopped(int pollRoundId) { }
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName) { }
    }
}
