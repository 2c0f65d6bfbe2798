/*
 * Creates subscription proxies for the audio connector service and sends audio-settings requests
 * through them. A factory hands out proxies through three overloads, each passing its arguments
 * unchanged to the matching proxy constructor, which passes them on to the subscription base
 * class. The proxy sends each request by giving the base class's Invoke the calling method's name
 * and an array of its arguments.
 */
namespace ConnectorAudioAPIProxy
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using ConnectorAudioAPI;
    using SubscriptionServices;  

    /// <summary>
    /// Code outside this assembly must obtain proxies through this factory, because every proxy
    /// constructor is internal.
    /// </summary>
    public class ConnectorAudioProxyFactory : ISubscriptionServiceProxyFactory<ConnectorAudioProxy>
    {
        #region ISubscriptionServiceProxyFactory Members

        /// <summary>
        /// This overload takes only an endpoint configuration name. The next adds a remote address
        /// string, and the third replaces both with a Binding and an EndpointAddress object.
        /// </summary>
        public ConnectorAudioProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
        {        
            return (new ConnectorAudioProxy(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails));
        }

        public ConnectorAudioProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
        {

            return (new ConnectorAudioProxy(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails));
        }

        public ConnectorAudioProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
        {
            return (new ConnectorAudioProxy(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails));
        }

        #endregion
    }

    /// <summary>
    /// Each constructor adds no logic of its own, so all connection and subscription behaviour
    /// comes from the base class.
    /// </summary>
    public class ConnectorAudioProxy : SubscriptionServiceProxyBase<IConnectorAudioAPISubscriptionService>, IConnectorAudioProxy
    {    
        #region Constructors
      
        internal ConnectorAudioProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails)
        {}
        
        internal ConnectorAudioProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails)
        {}

        internal ConnectorAudioProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails)
        {}
              
        #endregion

        #region Public Methods

        public void RequestSetAudioSettings(ConnectorAudioSettings settings)
        {
            // The name is read at run time rather than written as a literal, so the string Invoke
            // receives is always this method's own name, and renaming the method changes what is
            // sent.
            string methodName = MethodBase.GetCurrentMethod().Name;
            // The array holds the arguments in the method's parameter order. Here that is only the
            // settings object, which is passed even when it is null.
            Object[] parameters = { settings };
            Invoke(methodName, parameters);
        }

        #endregion
    }
}
