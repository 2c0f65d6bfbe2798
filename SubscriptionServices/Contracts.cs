using System.Collections.Generic;
using System.ServiceModel;

namespace SubscriptionServices
{
    /// <summary>
    /// The callback contract of every hub subscription service.
    /// </summary>
    [ServiceContract]
    public interface ISubscriptionEvent
    {
        [OperationContract(IsOneWay = true)]
        void OnEvent(EventBase payload);
    }

    /// <summary>
    /// The subscription part every hub API service contract inherits.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface ISubscriptionService
    {
        /// <returns>the current state events of the subscribed types</returns>
        [OperationContract]
        List<EventBase> Subscribe(List<string> eventTypes, string subscriberName);

        [OperationContract]
        void KeepAlive();
    }
}
