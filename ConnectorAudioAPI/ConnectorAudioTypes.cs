/*
 * Defines the WCF data contracts and the subscription service contract for the Connector's audio
 * setup. Clients send a complete ConnectorAudioSettings through RequestSetAudioSettings.
 * AudioStateEvent carries a settings object tagged with a hub id, through the subscription
 * machinery whose callback contract is ISubscriptionEvent.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using SubscriptionServices;

namespace ConnectorAudioAPI
{
    [DataContract]
    public enum ConnectorAudioScenario
    {
        /// <summary>
        /// UserDefined is the only scenario defined, with value 0.
        /// </summary>
        [EnumMember] UserDefined = 0
    }

    [DataContract]
    public enum ConnectorStreamDescriptionType
    {
        [EnumMember] ScenarioName = 0
    }

    /// <summary>The Connector's whole audio setup; EQ values are signed steps, HPF values index the filter frequencies.</summary>
    [DataContract]
    public class ConnectorAudioSettings
    {
        [DataMember] public ConnectorAudioScenario Scenario;
        [DataMember] public ConnectorStreamDescriptionType Stream1Description;
        [DataMember] public string Stream1UserDefinedText;
        [DataMember] public ConnectorStreamDescriptionType Stream2Description;
        [DataMember] public string Stream2UserDefinedText;
        [DataMember] public bool SpeakerOn;
        /// <summary>
        /// Volume, gain and compression are plain bytes, so the type allows 0 to 255. Any narrower
        /// range is left to the receiving side.
        /// </summary>
        [DataMember] public byte SpeakerVolume;
        [DataMember] public sbyte SpeakerEqHi;
        [DataMember] public sbyte SpeakerEqLo;
        [DataMember] public byte SpeakerHpf;
        [DataMember] public byte IntMicCompression;
        [DataMember] public byte IntMicGain;
        [DataMember] public sbyte IntMicEqHi;
        [DataMember] public sbyte IntMicEqLo;
        [DataMember] public byte IntMicHpf;
        [DataMember] public byte ExtMicCompression;
        [DataMember] public byte ExtMicGain;
        [DataMember] public sbyte ExtMicEqHi;
        [DataMember] public sbyte ExtMicEqLo;
        [DataMember] public byte ExtMicHpf;
    }

    [DataContract]
    public class AudioStateEvent : EventBase
    {
        [DataMember] public ConnectorAudioSettings Settings;

        /// <summary>
        /// Stores the settings reference as given, so a null settings object is carried through
        /// unchanged.
        /// </summary>
        public AudioStateEvent(string hubUid, ConnectorAudioSettings settings)
            : base(hubUid)
        {
            Settings = settings;
        }
    }

    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface IConnectorAudioAPISubscriptionService : ISubscriptionService
    {
        /// <summary>
        /// One-way: the call returns without waiting for the service, and nothing is returned to
        /// the caller, including service-side failures.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RequestSetAudioSettings(ConnectorAudioSettings settings);
    }
}
