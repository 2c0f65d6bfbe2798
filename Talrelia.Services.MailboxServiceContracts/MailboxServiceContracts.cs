/*
 * Declares the WCF mailbox contracts: operations for a message to everyone and replies by message
 * id, one callback event when the message to everyone changes, and a subscription contract that
 * joins them with ISubscriptionService and IServiceStatus.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Talrelia.Services
{
    [ServiceContract]
    public interface IMailboxService
    {
        [OperationContract]
        void ClearMessageSentToEveryone();

        [OperationContract]
        void SendMessageToEveryone(string message, bool alert);

        [OperationContract]
        string GetMessageSentToEveryone();

        [OperationContract]
        void ReplyToMessages(List<int> messageIds, string message, bool alert);
    }

    [ServiceContract]
    public interface IMailboxServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void MessageSentToEveryoneChanged(string message);
    }

    /// <summary>
    /// Names IMailboxServiceEvents as the callback contract, so subscribers receive
    /// MessageSentToEveryoneChanged on their duplex channel.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IMailboxServiceEvents))]
    public interface IMailboxSubscriptionService : IMailboxService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(MailBoxServiceSubscriptionTopics topic, string subscriberName);
    }

    /// <summary>
    /// The only topic, and its name matches no event here.
    /// </summary>
    public enum MailBoxServiceSubscriptionTopics
    {
        ServiceAvailabilityAndConfiguration
    }
}
