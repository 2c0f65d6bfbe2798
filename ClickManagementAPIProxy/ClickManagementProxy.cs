/*
 * Client side of the click management service. The factory builds ClickManagementProxy, whose
 * constructor is internal, so callers outside this assembly go through the factory. The proxy
 * exposes three of the service's operations through IClickManagementProxy. Subscription, callback
 * and connection settings pass straight to SubscriptionServiceProxyBase.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ClickManagementAPI;
using SubscriptionServices;

namespace ClickManagementAPIProxy
{
    public interface IClickManagementProxy
    {
        ReceiverLicenseInstallInfo InstallReceiverLicense(byte[] file, string filename);

        bool DeleteReceverLicense(string receiverUID, DateTime fromDateTime, DateTime toDateTime);

        void ConfigureReceiver(bool isDynamic, int channel);
    }

    public class ClickManagementAPIProxyFactory
    {
        public IClickManagementProxy CreateInstance(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
        {
            return new ClickManagementProxy(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails);
        }
    }

    /// <summary>Proxy to a Click hub's management service.</summary>
    public class ClickManagementProxy : SubscriptionServiceProxyBase<IClickManagementSubscriptionService>, IClickManagementProxy
    {
        internal ClickManagementProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails)
        {
        }

        public ReceiverLicenseInstallInfo InstallReceiverLicense(byte[] file, string filename)
        {
            // Each method passes its own name, read at run time, and its arguments to the base
            // class's Invoke. The method names here match the contract's operation names, spelling
            // included, so renaming one here alone changes the name that is sent.
            return Invoke<ReceiverLicenseInstallInfo>(MethodBase.GetCurrentMethod().Name, file, filename);
        }

        public bool DeleteReceverLicense(string receiverUID, DateTime fromDateTime, DateTime toDateTime)
        {
            return Invoke<bool>(MethodBase.GetCurrentMethod().Name, receiverUID, fromDateTime, toDateTime);
        }

        public void ConfigureReceiver(bool isDynamic, int channel)
        {
            Invoke(MethodBase.GetCurrentMethod().Name, isDynamic, channel);
        }
    }
}
