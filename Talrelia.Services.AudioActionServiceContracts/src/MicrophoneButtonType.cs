/*
 * Argument of StartAudioAction; its numbers do not line up with MicrophoneSessionStates, where
 * Latch is 1.
 */
using System.Runtime.Serialization;

namespace Talrelia.Services
{
    [DataContract()]
    public enum MicrophoneButtonType
    {
        [EnumMember]
        Latch = 0,
        [EnumMember]
        PTT = 1,
        [EnumMember]
        Queue = 2
    }
}
