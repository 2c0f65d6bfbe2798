/*
 * Workflow manager proxy that registers itself as its own callback handler and leaves every
 * callback empty, so calls go out to the service while incoming notifications are dropped.
 */
using Talrelia.Exceptions;
using Talrelia.Services;
using SubscriptionServices;
using System.Collections.Generic;

namespace Talrelia.Services
{
    public class WorkflowManagerSendOnlyProxy : WorkflowManagerServiceProxy, IWorkflowManagerServiceEvents
    {
        public WorkflowManagerSendOnlyProxy(string endpointConfigurationName)
        {
            Initialize(this, endpointConfigurationName);
        }

        public WorkflowManagerSendOnlyProxy(string endpointConfigurationName, string remoteAddress)
        {
            // Appends the service path, as the base proxy's remote-address constructor does, so
            // callers pass only the host address.
            Initialize(this, endpointConfigurationName, remoteAddress + "/WorkflowManagerService");
        }

        public void ErrorNotification(ErrorNotificationInfo info) { }

        public void HubEndpointListChanged(List<SubscriptionEndpoint> validHubEndpointAddresses) { }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName) { }
    }
}
