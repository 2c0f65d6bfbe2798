/*
 * Declares the WCF contracts of the audio action service: operations a client calls, a callback
 * contract the service uses to push changes, and a duplex subscription contract that joins them. A
 * client of IAudioActionSubscriptionService calls Subscribe once per topic and then receives the
 * matching one-way notifications on its IAudioActionServiceEvents callback. One-way operations
 * return nothing and the caller does not wait for them, while the rest block until the service
 * replies.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    /// <summary>
    /// Topics a subscriber names in Subscribe; each member shares its name with a callback
    /// operation of IAudioActionServiceEvents, while MicrophoneQueueCleared has no topic of its
    /// own.
    /// </summary>
    public enum AudioActionServiceSubscriptionTopics
    {
        ServiceStatusChanged,
        AudioActionStarted,
        AudioActionStopped,
        AudioSessionStarted,
        AudioSessionStopped,
        CurrentSpeakerPersonDetailsUpdated,
        MicrophoneOpened,
        MicrophoneClosed,
        MicrophoneQueueAdded,
        MicrophoneQueueRemoved,
        MicrophoneQueueIdentityAvailabilityChanged,
        MicrophoneQueuePersonDetailsUpdated,
        PreviousSpeakerIdentityAvailabilityChanged,
        PreviousSpeakersPersonDetailsUpdated,
        MicrophoneQueueLinesUpdated,
    }


    /// <summary>
    /// The namespace becomes part of each operation's SOAP action, so changing it here or on the
    /// other two contracts breaks existing clients and callbacks.
    /// </summary>
    [ServiceContract(Namespace = "http://contracts.example/2010/07")]
    public interface IAudioActionService
    {
        #region Client Invocation Operations

        [OperationContract(IsOneWay = false)]
        AudioActionServiceStatus GetServiceStatus();

        [OperationContract(IsOneWay = false)]
        bool IsAsyncMicSupported();

        /// <summary>
        /// One-way: the caller gets neither a result nor a fault back, so success has to be checked
        /// through later queries or callbacks.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartAudioAction(MicrophoneButtonType sessionType);

        [OperationContract(IsOneWay = true)]
        void StopAudioAction();

        [OperationContract(IsOneWay = true)]
        void ClearMicrophoneQueue();

        [OperationContract(IsOneWay = false)]
        Session GetCurrentAudioSession();

        [OperationContract(IsOneWay = false)]
        AudioAction GetCurrentAudioAction();

        [OperationContract(IsOneWay = false)]
        List<AudioAction> GetAudioActions();

        [OperationContract(IsOneWay = false)]
        AudioUsage GetCurrentAudioUsage();

        [OperationContract(IsOneWay = true)]
        void CloseMicrophone();

        /// <summary>
        /// Unlike the one-way CloseMicrophone, the three open operations are request-reply and
        /// return a bool to the caller.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool OpenMicrophoneOfMessageSender(Message identity);

        [OperationContract(IsOneWay = false)]
        bool OpenMicrophoneFromQueue(int audioUsageId);

        [OperationContract(IsOneWay = false)]
        bool OpenMicrophoneOfIdentity(int identityId);

        [OperationContract(IsOneWay = false)]
        List<AudioUsage> GetAudioUsages();

        [OperationContract(IsOneWay = false)]
        List<AudioUsage> GetMicrophoneQueue();

        [OperationContract(IsOneWay = false)]
        List<AudioUsage> GetPreviousSpeakers();

        [OperationContract(IsOneWay = false)]
        List<string> GetQueueLines(bool forEditing);

        /// <summary>
        /// Returns void yet is not one-way, so the caller still waits for the service to finish and
        /// receives any fault it raises.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void UpdateQueueLines(List<string> queueLines);

        [OperationContract(IsOneWay = true)]
        void RemoveFromMicrophoneQueue(List<int> audioUsageIds);
        #endregion //Client Invocation Operations
    }


    [ServiceContract(Namespace = "http://contracts.example/2010/07")]
    public interface IAudioActionServiceEvents
        : IServiceStatusEvents
    {
        #region Event Handler Operations

        /// <summary>
        /// Every callback is one-way, so the service does not wait for a reply from a subscriber
        /// while notifying it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ServiceStatusChanged(AudioActionServiceStatus status);

        [OperationContract(IsOneWay = true)]
        void AudioActionStarted(AudioAction action);

        [OperationContract(IsOneWay = true)]
        void AudioActionStopped(int actionId);

        [OperationContract(IsOneWay = true)]
        void AudioSessionStarted(Session session);

        [OperationContract(IsOneWay = true)]
        void AudioSessionStopped();

        [OperationContract(IsOneWay = true)]
        void MicrophoneQueueCleared(int actionId);

        [OperationContract(IsOneWay = true)]
        void MicrophoneOpened(AudioUsage audioUsage);

        [OperationContract(IsOneWay = true)]
        void MicrophoneClosed(AudioUsage audioUsage);

        [OperationContract(IsOneWay = true)]
        void MicrophoneQueueAdded(List<AudioUsage> audioUsages);

        [OperationContract(IsOneWay = true)]
        void MicrophoneQueueRemoved(List<AudioUsage> audioUsages);

        [OperationContract(IsOneWay = true)]
        void MicrophoneQueueIdentityAvailabilityChanged(List<AudioUsage> audioUsages);

        [OperationContract(IsOneWay = true)]
        void PreviousSpeakerIdentityAvailabilityChanged(List<AudioUsage> audioUsages);

        [OperationContract(IsOneWay = true)]
        void CurrentSpeakerPersonDetailsUpdated(AudioUsage audioUsage);

        [OperationContract(IsOneWay = true)]
        void MicrophoneQueuePersonDetailsUpdated(List<AudioUsage> audioUsages);

        [OperationContract(IsOneWay = true)]
        void PreviousSpeakersPersonDetailsUpdated(List<AudioUsage> audioUsages);

        [OperationContract(IsOneWay = true)]
        void MicrophoneQueueLinesUpdated(List<string> queueLines);
        #endregion //Event Handler Operations
    }

    /// <summary>
    /// CallbackContract makes this contract duplex: a client must supply an
    /// IAudioActionServiceEvents implementation when connecting, and the service calls back on it.
    /// </summary>
    [ServiceContract(Namespace = "http://contracts.example/2010/07",
        CallbackContract = typeof(IAudioActionServiceEvents))]
    public interface IAudioActionSubscriptionService
        : IAudioActionService,
          ISubscriptionService,
          IServiceStatus
    {
        #region Subscription Hanling Operations

        [OperationContract(IsOneWay = true)]
        void Subscribe(AudioActionServiceSubscriptionTopics topic, string subscriberName);

        #endregion
    }
}
