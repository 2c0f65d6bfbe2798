/*
 * Per-device option bits passed to StartTextVote. With SuppressCaptionText as the only defined
 * value, 0 means no override.
 */
using System;

namespace Talrelia.Services
{
    using System.Runtime.Serialization;

    [DataContract]
    [Flags]
    public enum TextVoteDeviceOptionFlags
    {
        [EnumMember]
        SuppressCaptionText = 1,
    }
}
