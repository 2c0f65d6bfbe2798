/*
 * Client proxy for a hub's multiple-choice voting service, built on the subscription proxy base so
 * it subscribes, keeps alive and reconnects in the background. Its two methods forward calls of
 * the same name to the service channel through the base's reflective Invoke.
 */
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using APIInterfaces;
using APIInterfaces.MultiChoiceVoting;
using SubscriptionServices;

namespace MultiChoiceVotingAPIProxy
{
    /// <summary>Proxy to a hub's multiple-choice voting service.</summary>
    public class MultiChoiceVotingProxy : SubscriptionServiceProxyBase<IMultiChoiceVotingSubscriptionService>
    {
        /// <summary>
        /// Reads binding and address from the named endpoint configuration. With
        /// retryIfInitialSubscribeFails false, a failed first subscribe ends in one FaultedEvent
        /// and no further attempts.
        /// </summary>
        public MultiChoiceVotingProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails)
        {
        }

        /// <summary>
        /// Uses the same named configuration, but remoteAddress replaces the configured address.
        /// </summary>
        public MultiChoiceVotingProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails)
        {
        }

        /// <summary>
        /// Takes binding and address directly, matching the third CreateInstance overload of
        /// ISubscriptionServiceProxyFactory.
        /// </summary>
        public MultiChoiceVotingProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails)
        {
        }

        public APIMethodInvocationResult RequestOpenModalMultiChoiceVote(List<string> choices, byte minNumResponses, byte maxNumResponses,
                                                                         MultiChoiceVotingFlags flags, OptionalIdentityType requiredIdentityOption, string shortCaption)
        {
            // Invoke matches the operation by this method's name and a count of six arguments. It
            // throws while the proxy is not subscribed, and a communication or timeout error also
            // starts a resubscribe.
            return Invoke<APIMethodInvocationResult>(MethodBase.GetCurrentMethod().Name, choices, minNumResponses, maxNumResponses, flags, requiredIdentityOption, shortCaption);
        }

        public CloseModalMultiChoiceReturnValue CloseModalMultiChoiceVote(uint handle)
        {
            // The service's return value is cast to CloseModalMultiChoiceReturnValue.
            return Invoke<CloseModalMultiChoiceReturnValue>(MethodBase.GetCurrentMethod().Name, handle);
        }
    }
}
