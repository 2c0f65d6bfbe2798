/*
 * Contracts for the microphone service. Clients choose a session type through
 * IMicrophoneSubscriptionService and can close the microphone. Subscribers then get capability,
 * session-type and open/closed events through the ISubscriptionEvent callback.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using SubscriptionServices;

namespace APIInterfaces.Microphone
{
    /// <summary>
    /// The first member has the value 0, so an unset field reads as None.
    /// </summary>
    [DataContract]
    public enum MicrophoneSessionType
    {
        [EnumMember] None,
        [EnumMember] Latched,
        [EnumMember] MomentaryHold
    }

    [DataContract]
    public class MicrophoneCapabilitiesEvent : EventBase
    {
        /// <summary>
        /// Carries only the hub UID that EventBase takes.
        /// </summary>
        public MicrophoneCapabilitiesEvent(string hubUid) : base(hubUid) { }
    }

    [DataContract]
    public class MicrophoneSessionStateEvent : EventBase
    {
        public MicrophoneSessionStateEvent(string hubUid, MicrophoneSessionType sessionType) : base(hubUid)
        {
            SessionType = sessionType;
        }

        [DataMember] public MicrophoneSessionType SessionType { get; private set; }
    }

    [DataContract]
    public class MicrophoneStateEvent : EventBase
    {
        public MicrophoneStateEvent(string hubUid, bool isOpen) : base(hubUid)
        {
            IsOpen = isOpen;
        }

        /// <summary>
        /// Reports whether the microphone is open.
        /// </summary>
        [DataMember] public bool IsOpen { get; private set; }
    }

    /// <summary>Served at &lt;hub&gt;microphones.</summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface IMicrophoneSubscriptionService : ISubscriptionService
    {
        [OperationContract]
        APIMethodInvocationResult SetMicrophoneSession(MicrophoneSessionType sessionType);

        /// <summary>
        /// Returns void, so the caller gets no result for the close.
        /// </summary>
        [OperationContract]
        void CloseMicrophone();
    }
}
