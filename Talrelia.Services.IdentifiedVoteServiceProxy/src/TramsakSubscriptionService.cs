/*
 * Proxy classes for an identified-vote subscription service: each operation forwards to the
 * inherited Invoke with its own method name, read through reflection, and an empty argument array,
 * and Subscribe hands off to the base implementation. Constructors take a callback object for
 * service events and an endpoint configuration name, optionally with a remote address. The
 * send-only variant takes only the configuration name and registers itself as its own callback.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using Talrelia.ServiceModel;

using Talrelia.Data;

namespace Talrelia.Services
{
    public partial class IdentifiedVoteServiceSendOnlyProxy : IdentifiedVoteServiceProxy, IIdentifiedVoteServiceEvents, IServiceStatusEvents
    {
        public IdentifiedVoteServiceSendOnlyProxy(string endpointConfigurationName)
        {
            // The instance itself is passed as the event callback, which works because this class
            // implements IIdentifiedVoteServiceEvents.
            Initialize(this, endpointConfigurationName);
        }
    }

    public class IdentifiedVoteServiceProxy : SubscriptionServiceProxyBase<IIdentifiedVoteSubscriptionService, IIdentifiedVoteServiceEvents>, IIdentifiedVoteServiceProxy, IIdentifiedVoteSubscriptionService, IIdentifiedVoteService, ISubscriptionService, IServiceStatus, ISubscriptionServiceProxy
    {
        public IdentifiedVoteServiceProxy()
        {
        }

        public IdentifiedVoteServiceProxy(IIdentifiedVoteServiceEvents callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
        }

        public IdentifiedVoteServiceProxy(IIdentifiedVoteServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress + "/IdentifiedVoteService")
        {
        }

        public IdentifiedVotesOfQuestion GetAllCurrentIdentifiedVotes()
        {
            // The name comes from reflection, so renaming this method changes the operation name
            // handed to Invoke.
            return Invoke<IdentifiedVotesOfQuestion>(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return Invoke<ServiceInitialisationStatus>(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        public Version GetServiceVersion()
        {
            return Invoke<Version>(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        public void SubscribeToOtherServices()
        {
            Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        public void OpenService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        public void UnsubscribeAll()
        {
            Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        public void CloseService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name, new object[0]);
        }

        public void Subscribe(IdentifiedVoteServiceSubscriptionTopics topic, string subscriberName)
        {
            // The explicit base call reaches the inherited Subscribe; an unqualified call would
            // bind to this method and recurse.
            base.Subscribe(topic, subscriberName);
        }
    }
}
