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

        public void ErrorNotification(ErrorNotificationInfo info) { }

        public void HubEndpointListChanged(List<SubscriptionEndpoint> validHubEndpointAddresses) { }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName) { }
    }
}
