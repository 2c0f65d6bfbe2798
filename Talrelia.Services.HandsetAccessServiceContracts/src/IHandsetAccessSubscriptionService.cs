/*
 * Combines the query, subscription and status contracts, and sends updates to clients through the
 * IHandsetAccessServiceEvents callback contract.
 */
using System.ServiceModel;

namespace Talrelia.Services
{
    [ServiceContract(Namespace = "http://schemas.vendor.example/2010/04", CallbackContract = typeof(IHandsetAccessServiceEvents))]
    public interface IHandsetAccessSubscriptionService:IHandsetAccessService, ISubscriptionService, IServiceStatus
    {
        /// <summary>
        /// This call is one-way, so the caller gets no confirmation that the subscription
        /// succeeded.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Subscribe(HandsetAccessServiceSubscriptionTopics topic, string subscriberName);
    }
}
