/*
 * Adds the duplex callback INumericVoteActionServiceEvents to the control operations; one-way
 * Subscribe registers a named subscriber for one topic.
 */
using System.ServiceModel;
namespace Talrelia.Services
{
    [ServiceContract(Namespace = "http://www.vendor.example/2010/07", CallbackContract = typeof(INumericVoteActionServiceEvents))]
    public interface INumericVoteActionSubscriptionService : INumericVoteActionService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(NumericVoteActionServiceSubscriptionTopics topic, string subscriberName);
    }
}
