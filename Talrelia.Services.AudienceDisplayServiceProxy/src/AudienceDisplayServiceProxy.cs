/*
 * Client-side proxy for the audience display service. Each public operation passes its own name,
 * read by reflection, and its arguments, packed into an object array, to the Invoke helpers
 * inherited from SubscriptionServiceProxyBase; the typed Invoke<T> is used where a result comes
 * back. An IAudienceDisplayServiceEvents callback instance is handed to the base through a
 * constructor or Initialize. AudienceDisplayServiceSendOnlyProxy hands in itself as that callback,
 * and every event method on it throws NotImplementedException. Constructors that take a remote
 * address append /AudienceDisplayService to it before passing it on.
 */
namespace Talrelia.Services
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    using Talrelia.Data;

    using APIInterfaces.Display;

    //---------------------------------------------------------------------
    /// <summary>
    /// The audience display service proxy.
    /// </summary>
    //---------------------------------------------------------------------
    public class AudienceDisplayServiceProxy : SubscriptionServiceProxyBase<IAudienceDisplaySubscriptionService, IAudienceDisplayServiceEvents>, IAudienceDisplayServiceProxy
    {
        //-----------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="AudienceDisplayServiceProxy"/> class.
        /// </summary>
        // //-----------------------------------------------------------------
        public AudienceDisplayServiceProxy()
            : base()
        {
        }

        //-----------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="AudienceDisplayServiceProxy"/> class.
        /// </summary>
        /// <param name="callbackInstance"></param>
        /// <param name="endpointConfigurationName"></param>
        //-----------------------------------------------------------------
        public AudienceDisplayServiceProxy(IAudienceDisplayServiceEvents callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName) 
        {
        }

        //-----------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="AudienceDisplayServiceProxy"/> class.
        /// </summary>
        /// <param name="callbackInstance"></param>
        /// <param name="endpointConfigurationName"></param>
        /// <param name="remoteAddress"></param>
        //-----------------------------------------------------------------
        public AudienceDisplayServiceProxy(IAudienceDisplayServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress + "/AudienceDisplayService") 
        {
        }

        /// <summary>
        /// Every forwarding method follows the same pattern, so a new operation can be added by
        /// copying one and matching its argument array to its parameter list.
        /// </summary>
        public void SendMessagesToAudienceDisplay(List<Message> messages)
        {
            // GetCurrentMethod().Name yields this method's own name, so renaming the method
            // changes the string handed to Invoke. The list is placed in the array as a single
            // element, not spread into separate arguments.
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messages });
        }

        public void SendVoteResultToAudienceDisplay(List<ResponseSummary> responseSummaries)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { responseSummaries });
        }

        /// <summary>
        /// Operations with no parameters still pass an array, just an empty one with length zero,
        /// rather than null.
        /// </summary>
        public void SendClearToAudienceDisplay()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public void SendVoteActionNameToAudienceDisplay(string voteActionName)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { voteActionName });
        }

        public void SendAudioUsageToAudienceDisplay(AudioUsage audioUsage)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { audioUsage });
        }

        /// <summary>
        /// The id is a value type, so it is boxed into the object array; Invoke receives an object,
        /// not an int.
        /// </summary>
        public void SendAudioUsageClearToAudienceDisplay(int audioUsageId)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { audioUsageId });
        }

        public MessagesAudienceDisplayOptions GetMessagesAudienceDisplayOptions()
        {
            // The generic Invoke<T> is used only where the method returns a value; the void
            // operations call the non-generic Invoke and discard nothing.
            return this.Invoke<MessagesAudienceDisplayOptions>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public List<MessageAudienceDisplayQueue> GetAnimatedMessagesAudienceDisplayQueue()
        {
            return this.Invoke<List<MessageAudienceDisplayQueue>>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public List<MessageAudienceDisplay> GetUnanimatedMessagesAudienceDisplayStatus()
        {
            return this.Invoke<List<MessageAudienceDisplay>>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// A null messageId is allowed by the nullable parameter type.
        /// </summary>
        public MessageAudienceDisplay GetUnanimatedMessageAudienceDisplayStatus(int? messageId)
        {
            // When messageId is null, boxing the int? gives a null reference, so the array still
            // has one element, but that element is null.
            return this.Invoke<MessageAudienceDisplay>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageId });
        }

        public void SendUnanimatedMessagesToAudienceDisplay(List<int> messageIds)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageIds });
        }

        public void SendUnanimatedTextToAudienceDisplay(string messageText)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageText });
        }

        /// <summary>
        /// Argument order in the array must match the parameter order here: first messageIds, then
        /// afterSequenceNo. A null afterSequenceNo is boxed as a null element, for example { ids,
        /// null }.
        /// </summary>
        public void AddMessagesToAnimationQueue(List<int> messageIds, int? afterSequenceNo)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageIds, afterSequenceNo });
        }

        public void RemoveMessagesFromAnimationQueue(List<int> messageIds)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageIds });
        }

        public void RemoveAllMessagesFromAnimationQueue()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// Before and after are separate operations rather than a flag, so each sends its own
        /// method name with a plain int sequence number.
        /// </summary>
        public void MoveMessagesInAnimationQueueBefore(List<int> messageIds, int beforeSequenceNo)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageIds, beforeSequenceNo });
        }

        public void MoveMessagesInAnimationQueueAfter(List<int> messageIds, int afterSequenceNo)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { messageIds, afterSequenceNo });
        }

        public void ResetMessagesAudienceDisplayAnimation()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// The bool result is produced by Invoke&lt;bool&gt;; this method adds no handling of its
        /// own around it.
        /// </summary>
        public bool IsMessagesAnimationPlaying()
        {
            return this.Invoke<bool>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public void PlayMessagesAnimation()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public void PauseMessagesAnimation()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public void SendDisplayHoldingSlideToAudienceDisplay()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public void SendDisplaySpeakerToAudienceDisplay(bool displaySpeaker, bool displaySpeakerNotes)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { displaySpeaker, displaySpeakerNotes });
        }

        public void SendDisplayAudioInformationToAudienceDisplay(bool displayAudioInformation)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { displayAudioInformation });
        }

        public AudioAudienceDisplayData GetAudioAudienceDisplayData()
        {
            return this.Invoke<AudioAudienceDisplayData>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public void ChangeMessagesAudienceDisplayAnimation(MessagesAudienceDisplayPresentation presentation)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { presentation });
        }

        /// <summary>
        /// The ratio is sent as a double with no range check here, so whatever value the caller
        /// gives, including zero or negative, reaches Invoke unchanged.
        /// </summary>
        public void UpdateMessagesAnimationSpeedRatio(double speedRatio)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { speedRatio });
        }

        public double GetMessagesAnimationSpeedRatio()
        {
            return this.Invoke<double>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public MessagesAudienceDisplayPresentation GetMessagesAudienceDisplayPresentation()
        {
            return this.Invoke<MessagesAudienceDisplayPresentation>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public void ChangeIsMessageSenderDisplayed(bool isMessageSenderDisplayed, bool notesDisplayed)
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { isMessageSenderDisplayed, notesDisplayed });
        }

        /// <summary>
        /// Unlike the other Send and Display operations, this one returns a bool, taken straight
        /// from Invoke&lt;bool&gt;.
        /// </summary>
        public bool DisplayScores(List<ScoreInformation> scores)
        {
            return this.Invoke<bool>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { scores });
        }
        
        public void CloseModalDisplay()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        #region IServiceStatus Members

        /// <summary>
        /// The IServiceStatus members are forwarded by name through Invoke, just like the display
        /// operations.
        /// </summary>
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return this.Invoke<ServiceInitialisationStatus>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public Version GetServiceVersion()
        {
            // Version here is System.Version, brought in by the using System directive.
            return this.Invoke<Version>(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public void SubscribeToOtherServices()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        #endregion IServiceStatus Members

        #region ISubscriptionService Members

        /// <summary>
        /// Despite the lifecycle wording, this only forwards a parameterless call named OpenService
        /// through Invoke; it does not open anything locally.
        /// </summary>
        public void OpenService()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// Like OpenService and CloseService, this is a plain forwarded call with an empty argument
        /// array.
        /// </summary>
        public void UnsubscribeAll()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        public void CloseService()
        {
            this.Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, new object[] { });
        }

        /// <summary>
        /// The new modifier hides the base Subscribe for calls made through this type and fixes the
        /// topic to AudienceDisplayServiceSubscriptionTopics. A call made through a base-class
        /// reference still reaches the base member directly.
        /// </summary>
        public new void Subscribe(AudienceDisplayServiceSubscriptionTopics topic, string subscriberName)
        {
            // Subscribe goes to base.Subscribe rather than through Invoke, so it does not use the
            // reflected-name pattern the other members follow.
            base.Subscribe(topic, subscriberName);
        }

        #endregion ISubscriptionService Members

    }

    /// <summary>
    /// The proxy is also its own callback object, so it can be built from an endpoint name alone,
    /// with no separate events implementation.
    /// </summary>
    public class AudienceDisplayServiceSendOnlyProxy : AudienceDisplayServiceProxy, IAudienceDisplayServiceEvents
    {
        /// <summary>
        /// No base constructor is named, so the parameterless AudienceDisplayServiceProxy
        /// constructor runs first, and Initialize runs after it.
        /// </summary>
        public AudienceDisplayServiceSendOnlyProxy(string endpointConfigurationName)
        {
           // The explicit cast states which interface this is passed as. It always succeeds
           // because the class implements IAudienceDisplayServiceEvents.
           Initialize((IAudienceDisplayServiceEvents)this, endpointConfigurationName);
        }

        public AudienceDisplayServiceSendOnlyProxy(string endpointConfigurationName, string remoteAddress)
        {
            // The suffix is appended here as in the three-argument base constructor. For example,
            // "base" becomes "base/AudienceDisplayService"; a null remoteAddress gives just
            // "/AudienceDisplayService", and a trailing slash on the input gives two slashes.
            Initialize((IAudienceDisplayServiceEvents)this, endpointConfigurationName, remoteAddress + "/AudienceDisplayService");
        }

        /// <summary>
        /// Each callback on this class throws NotImplementedException, so any event delivered to
        /// this instance raises that exception inside the handler.
        /// </summary>
        public void IsMessageSenderDisplayedChanged(bool isMessageSenderDisplayed, bool senderNotesDisplayed)
        {
            throw new NotImplementedException();
        }

        public void UnanimatedMessagesSentToAudienceDisplay(List<MessageAudienceDisplay> unanimatedMessageAudienceDisplays)
        {
            throw new NotImplementedException();
        }

        public void UnanimatedTextSentToAudienceDisplay(string messageText)
        {
            throw new NotImplementedException();
        }

        public void MessagesAddedToAnimationQueue(List<MessageAudienceDisplayQueue> messagesAdded)
        {
            throw new NotImplementedException();
        }

        public void MessagesRemovedFromAnimationQueue(List<MessageAudienceDisplayQueue> messagesRemoved)
        {
            throw new NotImplementedException();
        }

        public void AllMessagesRemovedFromAnimationQueue()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The dictionary maps int keys to int values, carrying the resequencing as pairs rather
        /// than a list.
        /// </summary>
        public void MessagesResequencedInAnimationQueue(Dictionary<int, int> messagesSequenceNos)
        {
            throw new NotImplementedException();
        }

        public void MessagesAudienceDisplayAnimationReset()
        {
            throw new NotImplementedException();
        }

        public void MessagesAnimationPlaying()
        {
            throw new NotImplementedException();
        }

        public void MessagesAnimationPaused()
        {
            throw new NotImplementedException();
        }

        public void MessagesAnimationSpeedRatioUpdated(double speedRatio)
        {
            throw new NotImplementedException();
        }

        public void MessagesAudienceDisplayAnimationChanged(MessagesAudienceDisplayPresentation presentation)
        {
            throw new NotImplementedException();
        }

        public void VoteResultSentToAudienceDisplay(List<ResponseSummary> responseSummaries)
        {
            throw new NotImplementedException();
        }

        public void ClearSentToAudienceDisplay()
        {
            throw new NotImplementedException();
        }

        public void DisplayHoldingSlideSentToAudienceDisplay()
        {
            throw new NotImplementedException();
        }

        public void VoteActionNameSentToAudienceDisplay(string voteActionName)
        {
            throw new NotImplementedException();
        }

        public void AudioUsageSentToAudienceDisplay(Talrelia.Data.AudioUsage audioUsage)
        {
            throw new NotImplementedException();
        }

        public void AudioUsageClearSentToAudienceDisplay(int audioUsageId)
        {
            throw new NotImplementedException();
        }

        public void DisplaySpeakerSentToAudienceDisplay(AudioAudienceDisplayData audioAudienceDisplayData)
        {
            throw new NotImplementedException();
        }

        public void DisplayAudioInformationSentToAudienceDisplay(AudioAudienceDisplayData audioAudienceDisplayData)
        {
            throw new NotImplementedException();
        }

        public void AudioActionSentToAudienceDisplay(AudioAction audioAction)
        {
            throw new NotImplementedException();
        }

        public void AudioActionClearSentToAudienceDisplay(int actionId)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// These handlers exist to satisfy IAudienceDisplayServiceEvents; none of them stores or
        /// forwards the data it is given.
        /// </summary>
        public void ModalMessageChanged(string modalMessage)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// The last callback takes the status and a service name, and throws like the rest.
        /// </summary>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            throw new NotImplementedException();
        }
    }

}
