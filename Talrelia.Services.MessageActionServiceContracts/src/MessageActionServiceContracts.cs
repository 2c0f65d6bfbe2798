/*
 * WCF data and service contracts for a messaging service: a serialisable status snapshot holding
 * per-hub feature statuses, fixed folder ids, a contract for session control and message and
 * folder operations, and a callback contract that pushes change notifications.
 * IMessageActionSubscriptionService joins the operations to topic subscription over a duplex
 * channel, so a client calls Subscribe and then receives IMessageActionServiceEvents calls for
 * that topic. The status types define value equality: every field is compared, and hub statuses
 * are compared in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization;

using Talrelia.Data;

namespace Talrelia.Services
{
    /// <summary>
    /// Status snapshot sent by GetServiceStatus and ServiceStatusChanged.
    /// </summary>
    [DataContract]
    public class MessageActionServiceStatus : IEquatable<MessageActionServiceStatus>
    {
        /// <summary>
        /// DataContractSerializer does not run constructors when it deserialises, so these defaults
        /// apply only to instances built in code.
        /// </summary>
        public MessageActionServiceStatus()
        {
            HubFeatureStatuses = new List<TextMessagingHubFeatureStatus>();
            ActionOpen = false;
        }

        [DataMember]
        public bool ActionOpen { get; set; }

        [DataMember]
        public bool LockedToDisplay { get; set; }

        [DataMember]
        public bool BlockedByModalFeature { get; set; }

        [DataMember]
        public List<TextMessagingHubFeatureStatus> HubFeatureStatuses { get; set; }

        /// <summary>
        /// Returns true only when all three flags match and both hub lists have equal length with
        /// pairwise equal items in the same order; SequenceEqual uses
        /// TextMessagingHubFeatureStatus.Equals through IEquatable. The same hubs in a different
        /// order count as unequal. other and both HubFeatureStatuses lists must be non-null,
        /// because each is dereferenced.
        /// </summary>
        public bool Equals(MessageActionServiceStatus other)
        {
            if (ActionOpen.Equals(other.ActionOpen) &&
                LockedToDisplay.Equals(other.LockedToDisplay) &&
                BlockedByModalFeature.Equals(other.BlockedByModalFeature) &&
                HubFeatureStatuses.SequenceEqual(other.HubFeatureStatuses))
                return true;

            return false;
        }
    }

    [DataContract]
    public class TextMessagingHubFeatureStatus : IEquatable<TextMessagingHubFeatureStatus>
    {
        /// <summary>
        /// A new hub status starts unlicensed, with hub availability Unknown and device
        /// availability OK, until a caller sets these fields.
        /// </summary>
        public TextMessagingHubFeatureStatus(string hubUid)
        {
            HubUid = hubUid;
            FeatureLicenced = false;
            HubFeatureAvailability = HubFeatureAvailabilityState.Unknown;
            DeviceFeatureAvailability = DeviceFeatureAvailabilityState.OK;
        }

        [DataMember]
        public string HubUid { get; set; }

        [DataMember]
        public bool FeatureLicenced { get; set; }

        [DataMember]
        public HubFeatureAvailabilityState HubFeatureAvailability { get; set; }

        [DataMember]
        public DeviceFeatureAvailabilityState DeviceFeatureAvailability { get; set; }

        /// <summary>
        /// HubUid is compared with string.Equals, which is ordinal and case-sensitive, so this
        /// instance's HubUid must be non-null; the two enum states must also match exactly.
        /// </summary>
        public bool Equals(TextMessagingHubFeatureStatus other)
        {
            if (HubUid.Equals(other.HubUid) &&
                FeatureLicenced.Equals(other.FeatureLicenced) &&
                HubFeatureAvailability.Equals(other.HubFeatureAvailability) &&
                DeviceFeatureAvailability.Equals(other.DeviceFeatureAvailability))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Numbering starts at 1, so Inbox = 1, DisplayQueue = 2 and Archived = 3, and zero is not a
    /// member.
    /// </summary>
    [DataContract]
    public enum FixedMessageFolderIDs
    {
        [EnumMember]
        Inbox = 1,
        [EnumMember]
        DisplayQueue,
        [EnumMember]
        Archived
    }

    #region MessageActionService Service

    /// <summary>
    /// Operations marked IsOneWay = true return to the caller as soon as the message is sent, with
    /// no result and no fault. The others wait for a reply.
    /// </summary>
    [ServiceContract(Namespace = "http://www.messaging.example/2010/07")]
    public interface IMessageActionService
    {
        [OperationContract(IsOneWay = false)]
        MessageActionServiceStatus GetServiceStatus();
        [OperationContract(IsOneWay = true)]
        void StartMessaging();
        [OperationContract(IsOneWay = true)]
        void StopMessaging();

        [OperationContract(IsOneWay = true)]
        void LockToDevice(bool locked);

        #region Messaging Actions

        [OperationContract(IsOneWay = false)]
        MessageAction GetCurrentMessageAction();

        #endregion Messaging Actions

        #region Messages

        [OperationContract(IsOneWay = false)]
        List<Message> GetMessages();

        [OperationContract(IsOneWay = false)]
        Message GetMessage(int messageId);

        [OperationContract(IsOneWay = false)]
        List<Message> GetMessagesInFolder(int messageFolderId);

        /// <summary>
        /// Being one-way, the caller learns nothing here about ids that were not found or deletes
        /// that failed.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DeleteMessages(List<int> messageIds);

        [OperationContract(IsOneWay = true)]
        void UpdateMessages(List<Message> messages);

        #endregion Messages

        #region Message Folders

        [OperationContract(IsOneWay = true)]
        void UpdateMessageFolder(MessageFolder messageFolder);

        [OperationContract(IsOneWay = true)]
        void DeleteMessageFolder(int messageFolderId);

        [OperationContract(IsOneWay = false)]
        List<MessageFolder> GetMessageFolders();

        /// <summary>
        /// Request-reply, so the caller blocks until the service answers.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool IsMessageFolderEmpty(int messageFolderId);

        [OperationContract(IsOneWay = true)]
        void ArchiveMessagesThenDeleteMessageFolder(int messageFolderIdToBeDeleted);

        [OperationContract(IsOneWay = true)]
        void MoveMessages(List<int> messageIds, int toMessageFolderId);

        #endregion Message Folders
    }

    #endregion MessageActionService Service

    #region MessageActionService Events Callback Service

    /// <summary>
    /// Callback contract implemented by subscribers. Every operation is one-way, so a slow
    /// subscriber does not hold up the service while it handles a notification.
    /// </summary>
    [ServiceContract(Namespace = "http://www.messaging.example/2010/07")]
    public interface IMessageActionServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void ServiceStatusChanged(MessageActionServiceStatus status);

        [OperationContract(IsOneWay = true)]
        void MessagingSessionStarted(Session session, List<Message> messages);
        [OperationContract(IsOneWay = true)]
        void MessagingSessionStopped();

        [OperationContract(IsOneWay = true)]
        void MessagingStarted(MessageAction action);
        [OperationContract(IsOneWay = true)]
        void MessagingStopped(int actionId);

        [OperationContract(IsOneWay = true)]
        void MessagesReceived(int actionId, List<Message> messages);

        [OperationContract(IsOneWay = true)]
        void MessagesDeleted(List<int> messageIds);

        [OperationContract(IsOneWay = true)]
        void MessagesUpdated(List<Message> messages);

        [OperationContract(IsOneWay = true)]
        void MessagesEdited(List<int> messageIds);

        [OperationContract(IsOneWay = true)]
        void MessageFoldersUpdated(List<MessageFolder> msgFolders);

        [OperationContract(IsOneWay = true)]
        void MessageFolderDeleted(int messageFolderId);

        /// <summary>
        /// Only the source folder id is nullable; the target folder id is always supplied.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MessagesMoved(List<int> messageIds, int toMessageFolderId, int? fromMessageFolderId);

        [OperationContract(IsOneWay = true)]
        void MessageActionServiceReset();
	}

    #endregion MessageActionService Events Callback Service

    #region Subscription Code

    /// <summary>
    /// No explicit values are given, so members number from ServiceStatusChanged = 0 up to
    /// MessageActionServiceReset = 11. Inserting a member renumbers the ones after it.
    /// </summary>
    public enum MessageActionServiceSubscriptionTopics
    {
        ServiceStatusChanged,

        MessagingSessionStarted,
        MessagingSessionStopped,

        MessagingStarted,
        MessagingStopped,

        MessagesReceived,
        MessagesDeleted,
        MessagesUpdated,
        MessagesEdited,

        MessageFolderDeleted,
        MessageFolderUpdated,

        MessageActionServiceReset,
    }

    /// <summary>
    /// CallbackContract makes this a duplex contract: a client binding to it must supply an
    /// IMessageActionServiceEvents implementation. It also exposes every IMessageActionService
    /// operation on the same channel.
    /// </summary>
    [ServiceContract(Namespace = "http://www.messaging.example/2010/07", CallbackContract = typeof(IMessageActionServiceEvents))]
    public interface IMessageActionSubscriptionService : IMessageActionService, ISubscriptionService, IServiceStatus
    {
        /// <summary>
        /// One-way, so the caller gets no confirmation that the subscription was registered.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Subscribe(MessageActionServiceSubscriptionTopics topic, string subscriberName);
    }
	#endregion Subscription Code
}
