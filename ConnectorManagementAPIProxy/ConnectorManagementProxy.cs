/*
 * Gives clients a typed proxy for the Connector management service. Because the proxy's
 * constructor is internal, code outside this assembly obtains one through the factory, which
 * passes every argument straight through. Each proxy method forwards its own name and arguments to
 * the inherited Invoke of SubscriptionServiceProxyBase. That base also holds the subscription set
 * up from the hub id, subscriber name, callback object and event type names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ConnectorManagementAPI;
using SubscriptionServices;

namespace ConnectorManagementAPIProxy
{
    public class ConnectorManagementAPIProxyFactory
    {
        public ConnectorManagementProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
        {
            // No caching: each call builds a new proxy, and so a separate subscription.
            return new ConnectorManagementProxy(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails);
        }
    }

    public class ConnectorManagementProxy : SubscriptionServiceProxyBase<IConnectorManagementAPISubscriptionService>
    {
        /// <summary>
        /// Internal, so the factory is the only way in from other assemblies.
        /// </summary>
        internal ConnectorManagementProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails)
        {
        }

        public void RequestIdentificationMode(uint handsetUID, IdentificationMode mode)
        {
            // GetCurrentMethod().Name yields this wrapper's own name, here
            // "RequestIdentificationMode". Renaming a wrapper therefore changes the operation name
            // passed to Invoke, so each wrapper's name must stay equal to its contract operation.
            Invoke(MethodBase.GetCurrentMethod().Name, handsetUID, mode);
        }

        public void RequestAlarmMode(AlarmState mode)
        {
            Invoke(MethodBase.GetCurrentMethod().Name, mode);
        }

        public void RequestChangeNetworkID(uint basestationUID, int networkID)
        {
            Invoke(MethodBase.GetCurrentMethod().Name, basestationUID, networkID);
        }

        public void RequestChangeRadioSequence(uint basestationUID, int radioSequence)
        {
            Invoke(MethodBase.GetCurrentMethod().Name, basestationUID, radioSequence);
        }

        public void RequestReindex(uint handsetUID, int index)
        {
            Invoke(MethodBase.GetCurrentMethod().Name, handsetUID, index);
        }

        public void RequestPowerOff()
        {
            // No arguments follow the name, matching the parameterless contract operation.
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void PurgeDisconnectedHandsets()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public SatelliteConfigurationResult ConfigureSatelliteAddresses(List<Uri> addresses)
        {
            // The generic Invoke passes back the service's result, so this is the only wrapper
            // that returns a value.
            return Invoke<SatelliteConfigurationResult>(MethodBase.GetCurrentMethod().Name, addresses);
        }
    }
}
