/*
 * Declares the WCF workflow manager contracts: operations that connect to default endpoints and
 * set or get the hub endpoint list, a one-way event when that list changes, and a subscription
 * contract that joins them with ISubscriptionService and IServiceStatus. It also declares
 * ErrorNotificationInfo in Talrelia.Exceptions as a data contract type.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SubscriptionServices;

namespace Talrelia.Services
{
    [ServiceContract]
    public interface IWorkflowManagerService
    {
        [OperationContract]
        void ConnectToDefaultEndpoints();

        /// <summary>
        /// The list is set as plain address strings but read back as SubscriptionEndpoint objects.
        /// </summary>
        [OperationContract]
        void SetHubEndpointList(List<string> hubEndpointAddresses);

        [OperationContract]
        List<SubscriptionEndpoint> GetHubEndpointList();
    }

    [ServiceContract]
    public interface IWorkflowManagerServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void HubEndpointListChanged(List<SubscriptionEndpoint> validHubEndpointAddresses);
    }

    [ServiceContract(CallbackContract = typeof(IWorkflowManagerServiceEvents))]
    public interface IWorkflowManagerSubscriptionService : IWorkflowManagerService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(WorkflowManagerServiceSubscriptionTopics topic, string subscriberName);
    }

    public enum WorkflowManagerServiceSubscriptionTopics
    {
        HubEndpointListChanged,
        // the names the subscribers (Talrelia.Services.MultipleChoiceVoteActionService, Talrelia.Services.MailboxService) use for the same topic
        ProcessServiceEvents = HubEndpointListChanged,
        Availability = HubEndpointListChanged
    }
}

namespace Talrelia.Exceptions
{
    /// <summary>
    /// An error a service reports to its clients.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class ErrorNotificationInfo
    {
    }
}
