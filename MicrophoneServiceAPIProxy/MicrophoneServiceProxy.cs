/*
 * Client proxy for a hub's microphone subscription service. The factory builds a proxy over a
 * given binding and address, and each method forwards a call of the same name to the service
 * channel through the base class's reflective Invoke.
 */
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using APIInterfaces;
using APIInterfaces.Microphone;
using SubscriptionServices;

namespace MicrophoneServiceAPIProxy
{
    public class MicrophoneServiceProxyFactory
    {
        public MicrophoneServiceProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress)
        {
            return new MicrophoneServiceProxy(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress);
        }
    }

    public class MicrophoneServiceProxy : SubscriptionServiceProxyBase<IMicrophoneSubscriptionService>
    {
        /// <summary>
        /// Always passes false for retrying, so if the first subscribe fails the owner gets one
        /// FaultedEvent and the proxy makes no further attempt.
        /// </summary>
        internal MicrophoneServiceProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, false)
        {
        }

        public APIMethodInvocationResult SetMicrophoneSession(MicrophoneSessionType sessionType)
        {
            // The current method's name selects the service operation. If this method is renamed
            // and the contract operation is not, Invoke's First finds no match and throws
            // InvalidOperationException.
            return Invoke<APIMethodInvocationResult>(MethodBase.GetCurrentMethod().Name, sessionType);
        }

        public void CloseMicrophone()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }
    }
}
