/*
 * Zero is Closed, so a new MicrophonesHubFeatureStatus reports a closed microphone until the state
 * is set.
 */
using System.Runtime.Serialization;

namespace Talrelia.Services
{
    [DataContract()]
    public enum MicrophoneSessionStates
    {
        [EnumMember]
        Closed = 0,
        [EnumMember]
        Latch = 1,
        [EnumMember]
        PushToTalk = 2,
        [EnumMember]
        Queue = 3
    }
}
