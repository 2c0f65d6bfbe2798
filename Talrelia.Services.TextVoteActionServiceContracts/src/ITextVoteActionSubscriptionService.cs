/*
 * Duplex contract that combines the control operations with subscription and status.
 * CallbackContract lets the service invoke ITextVoteActionServiceEvents on clients, and Subscribe
 * picks a topic.
 */
using System.ServiceModel;
using APIInterfaces;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract(Namespace = "http://www.contracts.example/2010/07", CallbackContract = typeof(ITextVoteActionServiceEvents))]
    public interface ITextVoteActionSubscriptionService : ITextVoteActionService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(TextVoteActionServiceSubscriptionTopics topic, string subscriberName);
    }
}
