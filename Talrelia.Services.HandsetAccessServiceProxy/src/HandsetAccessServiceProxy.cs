/*
 * Typed client for the handset access service: each operation forwards to the base class's Invoke,
 * passing its own method name, read by reflection, and any arguments, and returns the result cast
 * to the declared type. The send-only subclass registers itself as its own callback object, and
 * each callback method it defines throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    public class HandsetAccessServiceProxy : SubscriptionServiceProxyBase<IHandsetAccessSubscriptionService, IHandsetAccessServiceEvents>, IHandsetAccessServiceProxy
    {
        #region COMMON_PROXY_CODE

        /// <summary>
        /// Does no setup itself, so Initialize must be called later, as the send-only subclass does
        /// in its constructor.
        /// </summary>
        public HandsetAccessServiceProxy()
        {
        }

        public HandsetAccessServiceProxy(IHandsetAccessServiceEvents callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
        }

        /// <summary>
        /// The given remote address gets the service path segment appended here, so callers pass
        /// only the base address.
        /// </summary>
        public HandsetAccessServiceProxy(IHandsetAccessServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress + "/HandsetAccessService")
        {
        }

        #endregion

        #region IHandsetAccessSubscriptionService

        public void Subscribe(HandsetAccessServiceSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe(topic, subscriberName);
        }

        #endregion

        #region IHandsetAccessService

        public List<DeviceCountInfo> GetDeviceCounts()
        {
            // The name passed is the string "GetDeviceCounts", so renaming this method changes
            // what Invoke receives; every forwarding method below relies on the same pattern.
            return base.Invoke<List<DeviceCountInfo>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public List<AccessPoint> GetAccessPoints()
        {
            return base.Invoke<List<AccessPoint>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public List<QueryIdentityAvailabilityResponse> QueryIdentityAvailability(List<Identity> identities)
        {
            // The identity list is passed through unchanged as the single argument.
            return base.Invoke<List<QueryIdentityAvailabilityResponse>>(System.Reflection.MethodBase.GetCurrentMethod().Name, identities);
        }

        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return base.Invoke<ServiceInitialisationStatus>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public Version GetServiceVersion()
        {
            return base.Invoke<Version>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        #endregion

        #region IServiceStatus

        public void SubscribeToOtherServices()
        {
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public void OpenService()
        {
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public void UnsubscribeAll()
        {
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public void CloseService()
        {
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
        #endregion

    }

    public class HandsetAccessServiceSendOnlyProxy : HandsetAccessServiceProxy, IHandsetAccessServiceEvents, IServiceStatusEvents
    {
        public HandsetAccessServiceSendOnlyProxy(string endpointConfigurationName)
        {
            // The proxy passes itself as the callback instance here because C# does not allow this
            // in a base constructor initializer.
            Initialize(this, endpointConfigurationName);
        }

        public void DeviceCountsUpdated(List<DeviceCountInfo> deviceCounts)
        {
            // Any callback that does reach this proxy fails loudly rather than being silently
            // dropped.
            throw new NotSupportedException("A send-only proxy does not receive callbacks.");
        }

        public void AccessPointListUpdated(List<AccessPoint> accessPoints)
        {
            throw new NotSupportedException("A send-only proxy does not receive callbacks.");
        }
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            throw new NotSupportedException("A send-only proxy does not receive callbacks.");
        }
    }
}
