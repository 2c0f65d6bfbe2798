/*
 * Declares the WCF contracts and data types for driving an audience display. Clients call
 * IAudienceDisplayService to send messages, vote results, scores, audio details and slides to the
 * screen, and to manage a sequenced animation queue of messages.
 * IAudienceDisplaySubscriptionService adds subscription and status operations to that contract. It
 * binds IAudienceDisplayServiceEvents as the duplex callback contract, which the service uses to
 * push matching change notifications back to connected clients. The audio and options classes
 * below are the payloads that some of these operations return or pass through callbacks.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;
using Talrelia.ServiceModel;
using APIInterfaces.Display;
using System.Runtime.Serialization;

namespace Talrelia.Services
{
    #region Contracts
    // define the service contract for the subscription service:
    [ServiceContract(Namespace = "http://www.vendor.example/2010/12", CallbackContract = typeof(IAudienceDisplayServiceEvents))]
    public interface IAudienceDisplaySubscriptionService : IAudienceDisplayService, ISubscriptionService, IServiceStatus
    {
        /// <summary>
        /// Declared with new, so it hides an inherited Subscribe member and takes a typed topic
        /// instead. Because it is one-way, the caller returns once the message is sent, gets no
        /// reply, and sees no fault raised while the subscription is being processed.
        /// </summary>
        [OperationContract(IsOneWay=true)]
        new void Subscribe(AudienceDisplayServiceSubscriptionTopics topic, string subscriberName);
    }

    /// <summary>
    /// These are the topics a subscriber can pass to Subscribe. Several names match callbacks in
    /// IAudienceDisplayServiceEvents, such as VoteResultSentToAudienceDisplay and
    /// ModalMessageChanged, but others do not, such as MessagesSentToAudienceDisplay. The values
    /// are implicit and follow declaration order, so inserting a member shifts the numbers of every
    /// member after it.
    /// </summary>
    public enum AudienceDisplayServiceSubscriptionTopics
    {
        ClearSentToAudienceDisplay,
        DisplayHoldingSlideSentToAudienceDisplay,
        DisplayAudioInformationSentToAudienceDisplay,
        MessagesAudienceDisplayAnimationUpdated,
        MessagesAudienceDisplayOptionsUpdated,
        MessagesRemovedFromAudienceDisplay,
        MessagesResequenced,
        MessagesSentToAudienceDisplay,
        VoteActionNameSentToAudienceDisplay,
        VoteResultSentToAudienceDisplay,
        ModalMessageChanged
    }

    /// <summary>
    /// The ServiceKnownType attributes register these identity types with the serializer for every
    /// operation in this contract. Without them, an instance of one of them sent where a base type
    /// is declared would fail to deserialize.
    /// </summary>
    [ServiceContract(Namespace = "http://www.vendor.example/2012/06")]
    [ServiceKnownType(typeof(APIInterfaces.DeviceIdentity))]
    [ServiceKnownType(typeof(APIInterfaces.IndexIdentity))]
    [ServiceKnownType(typeof(APIInterfaces.SmartcardIdentity))]
    [ServiceKnownType(typeof(APIInterfaces.UsernamePasswordIdentity))]
    public interface IAudienceDisplayService
    {
        /// <summary>
        /// This is request-reply by default, so the caller waits for the bool result.
        /// CloseModalDisplay below also waits for the reply, even though it returns void.
        /// </summary>
        [OperationContract]
        bool DisplayScores(List<ScoreInformation> scores);
        [OperationContract]
        void CloseModalDisplay();
        [OperationContract(IsOneWay = false)]
        MessagesAudienceDisplayOptions GetMessagesAudienceDisplayOptions();
        [OperationContract(IsOneWay = true)]
        void ChangeIsMessageSenderDisplayed(bool isMessageSenderDisplayed, bool notesDisplayed);
        /// <summary>
        /// Getters set IsOneWay = false explicitly, although that is the default. A one-way
        /// operation cannot return a value.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        List<Talrelia.Data.MessageAudienceDisplayQueue> GetAnimatedMessagesAudienceDisplayQueue();
        [OperationContract(IsOneWay = false)]
        List<Talrelia.Data.MessageAudienceDisplay> GetUnanimatedMessagesAudienceDisplayStatus();
        [OperationContract(IsOneWay = false)]
        Talrelia.Data.MessageAudienceDisplay GetUnanimatedMessageAudienceDisplayStatus(int? messageId);
        [OperationContract(IsOneWay = true)]
        void SendUnanimatedMessagesToAudienceDisplay(List<int> messageIds);
        [OperationContract(IsOneWay = true)]
        void SendUnanimatedTextToAudienceDisplay(string messageText);
        /// <summary>
        /// The sequence number is nullable, while the Move operations below take a required
        /// sequence number as their anchor.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void AddMessagesToAnimationQueue(List<int> messageIds, int? afterSequenceNo);
        [OperationContract(IsOneWay = true)]
        void RemoveMessagesFromAnimationQueue(List<int> messageIds);
        [OperationContract(IsOneWay = true)]
        void RemoveAllMessagesFromAnimationQueue();
        [OperationContract(IsOneWay = true)]
        void MoveMessagesInAnimationQueueBefore(List<int> messageIds, int beforeSequenceNo);
        [OperationContract(IsOneWay = true)]
        void MoveMessagesInAnimationQueueAfter(List<int> messageIds, int afterSequenceNo);
        [OperationContract(IsOneWay = true)]
        void ResetMessagesAudienceDisplayAnimation();
        [OperationContract(IsOneWay = false)]
        bool IsMessagesAnimationPlaying();
        [OperationContract(IsOneWay = true)]
        void PlayMessagesAnimation();
        [OperationContract(IsOneWay = true)]
        void PauseMessagesAnimation();
        [OperationContract(IsOneWay = true)]
        void ChangeMessagesAudienceDisplayAnimation(MessagesAudienceDisplayPresentation presentation);
        [OperationContract(IsOneWay = true)]
        void UpdateMessagesAnimationSpeedRatio(double speedRatio);
        [OperationContract(IsOneWay = false)]
        double GetMessagesAnimationSpeedRatio();
        [OperationContract(IsOneWay = false)]
        MessagesAudienceDisplayPresentation GetMessagesAudienceDisplayPresentation();
        /// <summary>
        /// The Send operations are one-way, so callers get no confirmation. Connected clients learn
        /// the outcome only through the matching callbacks, for example
        /// VoteResultSentToAudienceDisplay.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendVoteResultToAudienceDisplay(List<ResponseSummary> responseSummaries);
        [OperationContract(IsOneWay = true)]
        void SendClearToAudienceDisplay();
        [OperationContract(IsOneWay = true)]
        void SendDisplayHoldingSlideToAudienceDisplay();
        [OperationContract(IsOneWay = true)]
        void SendVoteActionNameToAudienceDisplay(string voteActionName);
        [OperationContract(IsOneWay = true)]
        void SendAudioUsageToAudienceDisplay(AudioUsage audioUsage);
        [OperationContract(IsOneWay = true)]
        void SendAudioUsageClearToAudienceDisplay(int audioUsageId);
        [OperationContract(IsOneWay = true)]
        void SendDisplaySpeakerToAudienceDisplay(bool displaySpeaker, bool displaySpeakerNotes);
        [OperationContract(IsOneWay = true)]
        void SendDisplayAudioInformationToAudienceDisplay(bool displayAudioInformation);
        /// <summary>
        /// Returns the same AudioAudienceDisplayData object that the
        /// DisplayAudioInformationSentToAudienceDisplay callback delivers. Unlike
        /// SendDisplayAudioInformationToAudienceDisplay, which sets a single flag, this gives a
        /// client the whole audio state.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        AudioAudienceDisplayData GetAudioAudienceDisplayData();
    }

    /// <summary>
    /// The service invokes these members on each client's callback channel. Clients implement them
    /// to stay in step with changes made by other callers.
    /// </summary>
    [ServiceContract(Namespace = "http://www.vendor.example/2012/06")]
    public interface IAudienceDisplayServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void IsMessageSenderDisplayedChanged(bool isMessageSenderDisplayed, bool senderNotesDisplayed);
        /// <summary>
        /// This is the only two-way callback in the contract. The service side waits for each
        /// client to return from it before going on, so a slow or blocked client delays the caller
        /// on the service side.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void UnanimatedMessagesSentToAudienceDisplay(List<MessageAudienceDisplay> unanimatedMessageAudienceDisplays);
        [OperationContract(IsOneWay = true)]
        void UnanimatedTextSentToAudienceDisplay(string messageText);
        [OperationContract(IsOneWay = true)]
        void MessagesAddedToAnimationQueue(List<MessageAudienceDisplayQueue> messagesAdded);
        [OperationContract(IsOneWay = true)]
        void MessagesRemovedFromAnimationQueue(List<MessageAudienceDisplayQueue> messagesRemoved);
        [OperationContract(IsOneWay = true)]
        void AllMessagesRemovedFromAnimationQueue();
        /// <summary>
        /// Carries the new sequence numbers for the queued messages as int pairs, so a client can
        /// update its queue order without fetching the whole queue again.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MessagesResequencedInAnimationQueue(Dictionary<int, int> messagesSequenceNos);
        [OperationContract(IsOneWay = true)]
        void MessagesAudienceDisplayAnimationReset();
        [OperationContract(IsOneWay = true)]
        void MessagesAnimationPlaying();
        [OperationContract(IsOneWay = true)]
        void MessagesAnimationPaused();
        [OperationContract(IsOneWay = true)]
        void MessagesAnimationSpeedRatioUpdated(double speedRatio);
        [OperationContract(IsOneWay = true)]
        void MessagesAudienceDisplayAnimationChanged(MessagesAudienceDisplayPresentation presentation);
        [OperationContract(IsOneWay = true)]
        void VoteResultSentToAudienceDisplay(List<ResponseSummary> responseSummaries);
        [OperationContract(IsOneWay = true)]
        void ClearSentToAudienceDisplay();
        [OperationContract(IsOneWay = true)]
        void DisplayHoldingSlideSentToAudienceDisplay();
        [OperationContract(IsOneWay = true)]
        void VoteActionNameSentToAudienceDisplay(string voteActionName);
        /// <summary>
        /// Sends the full audio state rather than the single flag passed to
        /// SendDisplayAudioInformationToAudienceDisplay.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DisplayAudioInformationSentToAudienceDisplay(AudioAudienceDisplayData audioAudienceDisplayData);
        [OperationContract(IsOneWay = true)]
        void ModalMessageChanged(string modalMessage);
    }

    /// <summary>
    /// Selects the layout for the animated messages. This value is set by
    /// ChangeMessagesAudienceDisplayAnimation, returned by GetMessagesAudienceDisplayPresentation,
    /// and reported in MessagesAudienceDisplayOptions.AnimationType.
    /// </summary>
    public enum MessagesAudienceDisplayPresentation
    {
        SinglePaged,
        MultiTvCredits
    }

    #endregion

    #region Audio
    /// <summary>
    /// With DataContract on an enum, only members marked EnumMember are serialized. A new state
    /// added without the attribute would fail when a value holding it is sent.
    /// </summary>
    [DataContract]
    public enum MicSessionDisplayState
    {
        [EnumMember]
        Closed,
        [EnumMember]
        UserRequestMicAvailable,
        [EnumMember]
        UserRequestQueueAvailable
    }
    /// <summary>
    /// Only properties marked DataMember go over the wire. A property added without the attribute
    /// stays at its default on the receiving side.
    /// </summary>
    [DataContract]
    public class AudioAudienceDisplayData
    {
        [DataMember]
        public bool DisplayAudioInformation {get; set;}
        [DataMember]
        public MicSessionDisplayState MicSession { get; set; }
        [DataMember]
        public bool MicrophoneInUse { get; set; }
        [DataMember]
        public bool DisplaySpeaker { get; set; }
        [DataMember]
        public bool DisplaySpeakerNotes { get; set; }
        /// <summary>
        /// Typed as Person, so Person must be serializable by the data contract serializer for this
        /// class to be sent.
        /// </summary>
        [DataMember]
        public Person Speaker { get; set; }
    }
    #endregion
    #region Messages
    /// <summary>
    /// Has no DataContract attribute, so the data contract serializer treats it as a plain type and
    /// serializes all of its public read/write properties. This is the return type of
    /// GetMessagesAudienceDisplayOptions.
    /// </summary>
    public class MessagesAudienceDisplayOptions
    {
        public bool IsSenderNameDisplayed {get; set;}
        public bool IsSenderNoteDisplayed {get; set;}
        public bool IsMessageNoDisplayed {get; set;}
        public bool IsPriorityDisplayed {get; set;}
        public bool IsAnimationPlaying {get; set;}
        public bool IsAnimationLooping { get; set; }
        /// <summary>
        /// A double, like the value passed to UpdateMessagesAnimationSpeedRatio.
        /// </summary>
        public double AnimationSpeed { get; set; }
        public MessagesAudienceDisplayPresentation AnimationType { get; set; }
        
    }

    #endregion
}
