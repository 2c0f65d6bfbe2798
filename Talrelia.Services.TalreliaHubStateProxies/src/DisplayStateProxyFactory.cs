/*
 * Lets generic subscription code build DisplayStateProxy instances through the
 * ISubscriptionServiceProxyFactory interface. The proxy's constructors are internal, so code
 * outside this assembly gets proxies through this factory. Each overload passes its arguments
 * unchanged to the matching constructor.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SubscriptionServices;

namespace Talrelia.Services {
    public class DisplayStateProxyFactory : ISubscriptionServiceProxyFactory< DisplayStateProxy > {
        /// <summary>
        /// The three overloads differ only in how the endpoint is given: a configuration name, a
        /// configuration name plus a remote address string, or an explicit Binding and
        /// EndpointAddress.
        /// </summary>
        public DisplayStateProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List< string > eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails) {
            return new DisplayStateProxy(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails);
        }

        public DisplayStateProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List< string > eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails) {
            return new DisplayStateProxy(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails);
        }

        public DisplayStateProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List< string > eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails) {
            return new DisplayStateProxy(hubUid, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails);
        }
    }
}
