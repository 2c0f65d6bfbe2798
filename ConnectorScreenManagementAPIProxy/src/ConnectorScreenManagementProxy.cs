using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SubscriptionServices;
using ConnectorScreenManagementAPI;

namespace ConnectorScreenManagementAPIProxy
{
    /// <summary>This class creates instances of a proxy instance that have been bound to the WCF proxy callback</summary>
    public class ConnectorScreenManagementProxyFactory : ISubscriptionServiceProxyFactory<ConnectorScreenManagementProxy>
    {
        /// <summary>Returns an instance of the proxy ready to use in code</summary>
        /// <param name="hubId">The HUB ID to connect with</param>
        /// <param name="subscriberName">The subscriber name to assign to the proxy</param>
        /// <param name="callbackObject">The class that has implemented the WCF callback interface and should be called by the WCF framework</param>
        /// <param name="endpointConfigurationName">The name of the configured endpoint to use when creating the proxy, ensure matches the configuration in app.config, for example WSDualHttpBinding_IConnectorScreenManagementSubscription</param>
        /// <param name="eventTypeNames">List of event type names to subscribe to</param>
        /// <param name="retryIfInitialSubscribeFails">Indicates whether the proxy should retry if the intial subscribe call fails</param>
        /// <returns>A proxy that has not been opened yet but is bound to the IConnectorScreenManagementCallbackContract callback interface</returns>
        public ConnectorScreenManagementProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
        {
            return new ConnectorScreenManagementProxy(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails);
        }

        /// <summary>Returns an instance of the proxy ready to use in code, this signature allows specifying of the endpoint remote address from code</summary>
        /// <param name="hubId">The HUB ID to connect with</param>
        /// <param name="subscriberName">The subscriber name to assign to the proxy</param>
        /// <param name="callbackObject">The class that has implemented the WCF callback interface and should be called by the WCF framework</param>
        /// <param name="endpointConfigurationName">The name of the configured endpoint to use when creating the proxy, ensure matches the configuration in app.config, for example WSDualHttpBinding_IConnectorScreenManagementSubscription</param>
        /// <param name="eventTypeNames">List of event type names to subscribe to</param>
        /// <param name="remoteAddress">The URI address to use when connecting the endpoint</param>
        /// <param name="retryIfInitialSubscribeFails">Indicates whether the proxy should retry if the intial subscribe call fails</param>
        /// <returns>A proxy that has not been opened yet but is bound to the IConnectorScreenManagementCallbackContract callback interface</returns>
        public ConnectorScreenManagementProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
        {
            return new ConnectorScreenManagementProxy(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails);
        }

        /// <summary>Returns an instance of the proxy ready to use in code, this signature allows specifying of the binding details in code without reliance on app.config</summary>
        /// <param name="hubId">The HUB ID to connect with</param>
        /// <param name="subscriberName">The subscriber name to assign to the proxy</param>
        /// <param name="callbackObject">The class that has implemented the WCF callback interface and should be called by the WCF framework</param>
        /// <param name="binding">A WCF binding to use for the generated endpoint</param>
        /// <param name="eventTypeNames">List of event type names to subscribe to</param>
        /// <param name="remoteAddress">The URI address to use when connecting the endpoint</param>
        /// <param name="retryIfInitialSubscribeFails">Indicates whether the proxy should retry if the intial subscribe call fails</param>
        /// <returns>A proxy that has not been opened yet but is bound to the IConnectorScreenManagementCallbackContract callback interface</returns>
        public ConnectorScreenManagementProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
        {
            return new ConnectorScreenManagementProxy(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails);
        }
    }

    /// <summary>Class that implements the IConnectorScreenManagement WCF interface; all methods are implemented using the WCF invoke method which routes the call to the WCF plumbing</summary>
    public class ConnectorScreenManagementProxy : SubscriptionServiceProxyBase<IConnectorScreenManagementAPISubscriptionService>, IConnectorScreenManagementProxy
    {
        /// <summary>Called by the factory class in order to instantiate a new instance of the WCF proxy</summary>
        /// <param name="hubId">The HUB ID to connect with</param>
        /// <param name="subscriberName">The subscriber name to assign to the proxy</param>
        /// <param name="callbackObject">The class that has implemented the WCF callback interface and should be called by the WCF framework</param>
        /// <param name="endpointConfigurationName">The name of the configured endpoint to use when creating the proxy, ensure matches the configuration in app.config, for example WSDualHttpBinding_IConnectorScreenManagementSubscription</param>
        /// <param name="eventTypeNames">List of event type names to subscribe to</param>
        /// <param name="retryIfInitialSubscribeFails">Indicates whether the proxy should retry if the intial subscribe call fails</param>
        internal ConnectorScreenManagementProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails) { }

        /// <summary>Called by the factory class in order to instantiate a new instance of the WCF proxy</summary>
        /// <param name="hubId">The HUB ID to connect with</param>
        /// <param name="subscriberName">The subscriber name to assign to the proxy</param>
        /// <param name="callbackObject">The class that has implemented the WCF callback interface and should be called by the WCF framework</param>
        /// <param name="endpointConfigurationName">The name of the configured endpoint to use when creating the proxy, ensure matches the configuration in app.config, for example WSDualHttpBinding_IConnectorScreenManagementSubscription</param>
        /// <param name="eventTypeNames">List of event type names to subscribe to</param>
        /// <param name="remoteAddress">The URI address to use when connecting the endpoint</param>
        /// <param name="retryIfInitialSubscribeFails">Indicates whether the proxy should retry if the intial subscribe call fails</param>
        internal ConnectorScreenManagementProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails) { }

        /// <summary>Called by the factory class in order to instantiate a new instance of the WCF proxy</summary>
        /// <param name="hubId">The HUB ID to connect with</param>
        /// <param name="subscriberName">The subscriber name to assign to the proxy</param>
        /// <param name="callbackObject">The class that has implemented the WCF callback interface and should be called by the WCF framework</param>
        /// <param name="eventTypeNames">List of event type names to subscribe to</param>
        /// <param name="binding">A WCF binding to use for the generated endpoint</param>
        /// <param name="remoteAddress">The URI address to use when connecting the endpoint</param>
        /// <param name="retryIfInitialSubscribeFails">Indicates whether the proxy should retry if the intial subscribe call fails</param>
        internal ConnectorScreenManagementProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails) { }

        /// <summary>Called by external code to initiate contract "SetActiveCustomScreens" against the WCF callback</summary>
        /// <param name="homeScreen">The id or url of the default home screen to display this connector</param>
        /// <param name="linkScreen">The id or url of the custom link menu screen to display</param>
        /// <param name="linkMenuDescription">The value that specifies what is shown on the Connector dropdown menu</param>
        /// <param name="linkMenuDescriptionCustomValue">The custom value that will be shown on the Connector dropdown menu if linkMenuDescription is set to Custom</param>
        public void SetActiveCustomScreens(string homeScreen, string linkScreen, LinkMenuDescriptionType linkMenuDescription, string linkMenuDescriptionCustomValue)
        {
            Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, homeScreen, linkScreen, linkMenuDescription, linkMenuDescriptionCustomValue);
        }
    }
}
