//------------------------------------------------------------------------------
//
//    WARNING
//
//    Changes to this file may cause incorrect behaviour and may be lost if
//    the code is regenerated.
//
//------------------------------------------------------------------------------

using System.Collections.Generic;
using System.Reflection;

namespace Talrelia.Services
{
    using System;
    
    
    /// <summary>
    /// WorkflowManagerServiceProxy client which facilitates communication to and from the service.
    /// </summary>
    public class WorkflowManagerServiceProxy : SubscriptionServiceProxyBase<IWorkflowManagerSubscriptionService, IWorkflowManagerServiceEvents>, IWorkflowManagerServiceProxy
    {
        /// <summary>
        /// Initializes a new instance of the WorkflowManagerServiceProxy class.
        /// </summary>
        public WorkflowManagerServiceProxy()
        {
        }

        /// <summary>
        /// Initializes a new instance of the WorkflowManagerServiceProxy class.
        /// </summary>
        /// <param name="callbackInstance">Callback events for WorkflowManagerServiceProxyProxy.</param>
        /// <param name="endpointConfigurationName">Used for creating the Service Proxy connection.</param>
        public WorkflowManagerServiceProxy(IWorkflowManagerServiceEvents callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WorkflowManagerServiceProxy class.
        /// </summary>
        /// <param name="callbackInstance">Callback events for WorkflowManagerServiceProxyProxy.</param>
        /// <param name="endpointConfigurationName">Used for creating the Service Proxy connection.</param>
        /// <param name="remoteAddress">Used for creating the Service Proxy connection.</param>
        public WorkflowManagerServiceProxy(IWorkflowManagerServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress + "/WorkflowManagerService")
        {
        }

        /// <summary>
        /// Call to start a default set of subscriptions to EventAggregators Service.
        /// </summary>
        public void ConnectToDefaultEndpoints()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Manually set the HubEndpoint locations
        /// </summary>
        /// <param name="hubEndpointAddresses">List of URI's of other Hubs hosting EventAggregator services</param>
        public void SetHubEndpointList(List<string> hubEndpointAddresses)
        {
            Invoke(MethodBase.GetCurrentMethod().Name, hubEndpointAddresses);
        }

        /// <summary>
        /// Allow clients to query the Servers EndpointManager for the known list of Endpoints.
        /// <returns>List of all subscription endpoints. </returns>
        /// </summary>
        public List<SubscriptionServices.SubscriptionEndpoint> GetHubEndpointList()
        {
            return Invoke<List<SubscriptionServices.SubscriptionEndpoint>>(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Provides the servers service initialisation state.
        /// If a service uses the legacy IService interface then all services will be reported as InstanceCreated, even if the service is closed.
        /// If a service uses the IServiceV2 interface then each service's initialisation state will be reported correctly.
        /// </summary>
        /// <returns>The minimum ServiceInitialisationStatus of all EventAggregator IService objects - If all are InstanceCreated then InstanceCreated is returned even if all services are closed.</returns>
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return Invoke<ServiceInitialisationStatus>(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Return the version of this service
        /// </summary>
        /// <returns>The service Version</returns>
        public Version GetServiceVersion()
        {
            return Invoke<Version>(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Call to start a default set of subscriptions to other services.
        /// </summary>
        public void SubscribeToOtherServices()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Call to aggregate all Opening Instance Methods on applicable services within this process.
        /// </summary>
        public void OpenService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Removes all remote subscriptions
        /// </summary>
        public void UnsubscribeAll()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Call to aggregate all Closing Instance Methods on applicable services within this process.
        /// </summary>
        public void CloseService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Subscribe tp a EventAggregator Service Topic.
        /// </summary>
        /// <param name="topic">Service Topic</param>
        /// <param name="subscriberName">Subscriber name instansiating the Service Topic</param>
        public void Subscribe(WorkflowManagerServiceSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe((Enum)topic, subscriberName);
        }
    }
}
