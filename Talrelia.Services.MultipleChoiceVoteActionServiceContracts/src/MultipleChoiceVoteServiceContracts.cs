using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Talrelia.ServiceModel;
using Talrelia.Data;
using APIInterfaces;


namespace Talrelia.Services
{
    /// <summary>
    /// This class describes the state of the service and is what is passed back to receivers when they ask for the service's
    /// state.
    /// </summary>
    [DataContract]
    public class MultipleChoiceVoteActionServiceStatus : IEquatable<MultipleChoiceVoteActionServiceStatus>
    {
        public MultipleChoiceVoteActionServiceStatus()
        {
            HubFeatureStatuses = new List<MultipleChoiceVotingHubFeatureStatus>();
        }
        [DataMember]
        public List<MultipleChoiceVotingHubFeatureStatus> HubFeatureStatuses { get; set; }

        public bool Equals(MultipleChoiceVoteActionServiceStatus other)
        {
            return HubFeatureStatuses.SequenceEqual(other.HubFeatureStatuses);
        }
    }

    [DataContract]
    public class MultipleChoiceVotingHubFeatureStatus : IEquatable<MultipleChoiceVotingHubFeatureStatus>
    {
        public class AccessPointStatus : IEquatable<AccessPointStatus>
        {
            [DataMember]
            public string Identifier { get; set; }
            [DataMember]
            public uint? InUseAttachedDevices { get; set; }
            [DataMember]
            public string Location { get; set; }
            [DataMember]
            public uint? TotalAttachedDevices { get; set; }

            public bool Equals(AccessPointStatus other)
            {
                return string.Equals(Identifier, other.Identifier) &&
                       InUseAttachedDevices.Equals(other.InUseAttachedDevices) &&
                       string.Equals(Location, other.Location) &&
                       TotalAttachedDevices.Equals(other.TotalAttachedDevices);
            }
        }

        public MultipleChoiceVotingHubFeatureStatus(string hubUid)
        {
            this.HubUid = hubUid;
            this.FeatureLicenced = false;
            this.LicensedDeviceLimit = null;
            this.HubFeatureAvailability = HubFeatureAvailabilityState.AbleToPerform;
            this.DeviceFeatureAvailability = DeviceFeatureAvailabilityState.AbleToPerform;
            this.AccessPoints = new List<AccessPointStatus>();
        }
        [DataMember]
        public string HubUid { get; set; }
        [DataMember]
        public bool FeatureLicenced { get; set; }
        [DataMember]
        public uint? LicensedDeviceLimit { get; set; }
        [DataMember]
        public HubFeatureAvailabilityState HubFeatureAvailability { get; set; }
        [DataMember]
        public DeviceFeatureAvailabilityState DeviceFeatureAvailability { get; set; }
        [DataMember]
        public List<AccessPointStatus> AccessPoints { get; set; }

        public bool Equals(MultipleChoiceVotingHubFeatureStatus other)
        {
            return HubUid.Equals(other.HubUid) &&
                   FeatureLicenced.Equals(other.FeatureLicenced) &&
                   LicensedDeviceLimit.Equals(other.LicensedDeviceLimit) &&
                   HubFeatureAvailability.Equals(other.HubFeatureAvailability) &&
                   DeviceFeatureAvailability.Equals(other.DeviceFeatureAvailability) &&
                   AccessPoints.SequenceEqual(other.AccessPoints);
        }
    }

    /// <summary>
    /// This defines the contract for the operating methods of the UDP Vote Service
    /// </summary>
    [ServiceContract(Namespace = "http://contracts.example/2010/07")]
    public interface IMultipleChoiceVoteActionService
    {
        [OperationContract]
        MultipleChoiceVoteActionServiceStatus GetServiceStatus();

        //
        // Methods for Vote Action queries
        //
        [OperationContract]
        VoteAction GetCurrentMultipleChoiceVoteAction();

        [OperationContract]
        Question GetCurrentMultipleChoiceVoteQuestion();
        [OperationContract]
        MultipleChoiceVoteQuestionStatusFlags GetCurrentMultipleChoiceVoteQuestionStatus();

        //
        // Methods for controlling the UDP Vote Service
        //
        [OperationContract(IsOneWay = true)]
        void StartMultipleChoiceVote(string voteActionName, int QuestionID, int? _currentPollRoundId,
             OptionalIdentityType requiredIdentityOption, Dictionary<string, MultiChoiceDeviceOptionFlags> perDeviceOverrideFlags);

        [OperationContract(IsOneWay = true)]
        void StartSimulatedMultipleChoiceVote(uint handle, uint respondTimeWait, uint respondTimeMax, int questionId);

        [OperationContract(IsOneWay = true)]
        void StopMultipleChoiceVote();

        [OperationContract(IsOneWay = true)]
        void CancelMultipleChoiceVote();

        [OperationContract(IsOneWay = true)]
        void UpdateMultipleChoiceVoteActionName(string actionName);

        [OperationContract]
        int SubmitQuestion(Question q);

        [OperationContract]
        int SubmitPollRound(PollRound p);

        [OperationContract]
        Question GetQuestion(int questionId);

        [OperationContract]
        List<ChoiceSet> GetChoiceSetsForQuestion(int questionId);
    }

    /// <summary>
    /// This defines the contract for the callback setup to supply the receivers with event information occuring within
    /// the UDP Vote Service
    /// </summary>
    [ServiceContract(Namespace = "http://contracts.example/2010/07")]
    public interface IMultipleChoiceVoteActionServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void ServiceStatusChanged(MultipleChoiceVoteActionServiceStatus status);

        /// <summary>
        /// This is the event callback for informing that a multiple choice vote has started
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MultipleChoiceVoteStarted(VoteAction action, Poll poll);

        /// <summary>
        /// This is the event callback for informing that a multiple choice vote has stopped
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MultipleChoiceVoteStopped(int actionId);

        /// <summary>
        /// This is the event callback for informing that an active UDP Vote has been cancelled
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MultipleChoiceVoteCancelled(int actionId);

        [OperationContract(IsOneWay = true)]
        void MultipleChoiceVoteFailed(int actionId, MultipleChoiceVoteFailedReason reason);

        [OperationContract(IsOneWay = true)]
        void MultipleChoiceVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses);

        [OperationContract(IsOneWay = true)]
        void MultipleChoiceVoteActionNameUpdated(string voteActionName);

        [OperationContract(IsOneWay = true)]
        void MultipleChoiceVoteQuestionSubmitted(Question question);

        [OperationContract(IsOneWay = true)]
        void MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags newStatus);
    }

    /// <summary>
    /// This defines the contract for the subscriptions portion to setup a subscribing client for receiving the event driven
    /// callbacks from the services.  Combines both versions of the real contracts needed from the service side.
    /// </summary>
    [ServiceContract(Namespace = "http://contracts.example/2010/07", CallbackContract = typeof(IMultipleChoiceVoteActionServiceEvents))]
    public interface IMultipleChoiceVoteActionSubscriptionService : IMultipleChoiceVoteActionService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics topic, string subscriberName);
    }

    // Topics a subscriber can subscribe to.
    public enum MultipleChoiceVoteActionServiceSubscriptionTopics
    {
        ServiceStatusChanged,
        MultipleChoiceVoteActionUpdated,

        MultipleChoiceVoteStarted,
        MultipleChoiceVoteStopped,
        MultipleChoiceVoteFailed,
        MultipleChoiceVoteResponsesReceived,
        MultipleChoiceVoteQuestionSubmitted,
        MultipleChoiceVoteQuestionStatusChanged,
        ServiceInitialisationStatus,

        // the names of the version the service and its clients use
        MultipleChoiceVoteCancelled = MultipleChoiceVoteStopped,
        MultipleChoiceVoteActionNameUpdated = MultipleChoiceVoteActionUpdated,
        ServiceStatus = ServiceStatusChanged,
        MultipleChoiceVoteQuestionStatusUpdated = MultipleChoiceVoteQuestionStatusChanged,
    }

    /// <summary>
    /// Used for any optional settings when starting a vote.  A bitmask of the following values.
    /// </summary>
    [DataContract, Flags]
    public enum MultiChoiceDeviceOptionFlags : int
    {
        /// <summary>
        /// This option suppresses any vote received response from the device to display caption text
        /// if the device is capable of displaying it.  
        /// </summary>
        [EnumMember]
        SuppressCaptionText = 1 << 0,
        /// <summary>
        /// This option suppresses any vote received response from the device to display choice text
        /// if the device is capable of displaying it.  This is usually intended to be sent with
        /// the suppress caption text so that nothing is displayed on the device.
        /// </summary>
        [EnumMember]
        SuppressChoiceText = 1 << 1,

        // the names the service uses
        None = 0,
        ChoiceNumbersOnlyShowOnDevice = SuppressCaptionText,
        ChoiceHideBuddyTextOnDevice = SuppressChoiceText
    }

    public enum MultipleChoiceVoteFailedReason
    {
        Unknown = 0,
        NotSupported,
        Unlicensed,
        DeviceError,
        Invalid,
        TimedOut,
        TransportError,
        HubNotAvaliable,
        InvalidArgs
    }
}
