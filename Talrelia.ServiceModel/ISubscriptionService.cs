using System.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Subscription management common to every subscription service; it applies to the calling channel.
    /// </summary>
    [ServiceContract]
    public interface ISubscriptionService
    {
        [OperationContract]
        void UnsubscribeFromAllTopics();

        [OperationContract]
        bool AmISubscribed();
    }
}
