/*
 * Client-side proxy for an audio action service: each public operation forwards its call to the
 * base class's Invoke or Invoke<T>, passing the calling method's own name (read through
 * reflection) and its arguments in order. Operations with results return whatever Invoke<T>
 * yields, typed as the method's return type. The class keeps no state of its own. The connection
 * and the callback instance for service events are handed to the base class by the constructors.
 */
using System.Collections.Generic;

namespace Talrelia.Services
{
    public class AudioActionServiceProxy :
        SubscriptionServiceProxyBase<IAudioActionSubscriptionService, IAudioActionServiceEvents>,
        IAudioActionServiceProxy
    {
        /// <summary>
        /// Runs only the base class's parameterless constructor, so no callback instance or
        /// endpoint is set here; a subclass must supply them afterwards, as the send-only proxy
        /// does through Initialize.
        /// </summary>
        public AudioActionServiceProxy()
        {
            
        }

        public AudioActionServiceProxy(IAudioActionServiceEvents callbackInstance, string endpointConfigurationName)
                : base(callbackInstance, endpointConfigurationName)
        {

        }

        /// <summary>
        /// Appends the service path to remoteAddress, so callers give only the base address:
        /// "host:8000" becomes "host:8000/AudioActionService". A null remoteAddress yields
        /// "/AudioActionService", because C# string concatenation treats null as empty.
        /// </summary>
        public AudioActionServiceProxy(IAudioActionServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
                : base(callbackInstance, endpointConfigurationName, remoteAddress + "/AudioActionService")
        {

        }

        public void Enable(bool isEnabled)
        {
            // The operation name comes from the current method's name at run time, so renaming
            // this method or any sibling changes the name passed to Invoke.
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, isEnabled);
        }

        public void StartAudioAction(MicrophoneButtonType buttonType)
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, buttonType);
        }

        public void StopAudioAction()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void ClearMicrophoneQueue()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void CloseMicrophone()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public bool OpenMicrophoneOfMessageSender(Talrelia.Data.Message message)
        {
            // The message object is passed whole, and the bool returned is Invoke<bool>'s result
            // unchanged.
            return Invoke<bool>(System.Reflection.MethodInfo.GetCurrentMethod().Name, message);
        }

        public bool OpenMicrophoneFromQueue(int audioUsageId)
        {
            return Invoke<bool>(System.Reflection.MethodInfo.GetCurrentMethod().Name, audioUsageId);
        }

        public bool OpenMicrophoneOfIdentity(int identityId)
        {
            return Invoke<bool>(System.Reflection.MethodInfo.GetCurrentMethod().Name, identityId);
        }

        public AudioActionServiceStatus GetServiceStatus()
        {
            return Invoke<AudioActionServiceStatus>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }


        public bool IsAsyncMicSupported()
        {
            return Invoke<bool>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public Talrelia.Data.Session GetCurrentAudioSession()
        {
            return Invoke<Talrelia.Data.Session>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public Talrelia.Data.AudioAction GetCurrentAudioAction()
        {
            return Invoke<Talrelia.Data.AudioAction>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public List<Talrelia.Data.AudioAction> GetAudioActions()
        {
            return Invoke<List<Talrelia.Data.AudioAction>>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public List<Talrelia.Data.AudioUsage> GetAudioUsages()
        {
            return Invoke<List<Talrelia.Data.AudioUsage>>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public Talrelia.Data.AudioUsage GetCurrentAudioUsage()
        {
            return Invoke<Talrelia.Data.AudioUsage>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public List<Talrelia.Data.AudioUsage> GetMicrophoneQueue()
        {
            return Invoke<List<Talrelia.Data.AudioUsage>>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public List<Talrelia.Data.AudioUsage> GetPreviousSpeakers()
        {
            return Invoke<List<Talrelia.Data.AudioUsage>>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
        
        public List<string> GetQueueLines(bool forEditing)
        {
            return Invoke<List<string>>(System.Reflection.MethodInfo.GetCurrentMethod().Name, forEditing);
        }

        public void UpdateQueueLines(List<string> queueLines)
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, queueLines);
        }

        public void RemoveFromMicrophoneQueue(List<int> audioUsageIds)
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, audioUsageIds);
        }

        #region Service status

        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return Invoke<ServiceInitialisationStatus>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Because this member is declared with new, a call through a base-class reference reaches
        /// the base member, not this forwarding method. The same holds for the other new members
        /// below.
        /// </summary>
        public new System.Version GetServiceVersion()
        {
            return Invoke<System.Version>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }



        #endregion


        #region ISubscriptionService Members


        public new void SubscribeToOtherServices()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        #endregion


        #region IComponent Members



        public new void OpenService()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public new void UnsubscribeAll()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public new void CloseService()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        #endregion

        #region IServiceSubscription Members

        /// <summary>
        /// Typed overload that limits topics to AudioActionServiceSubscriptionTopics. The explicit
        /// base. prefix sends the call to the base class's Subscribe rather than back to this
        /// overload.
        /// </summary>
        public void Subscribe(AudioActionServiceSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe(topic, subscriberName);
        }
        #endregion

    }
}
