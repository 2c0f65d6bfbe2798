/*
 * Bit flags for per-device vote overrides; 0 means no option is set.
 */
using System;
using System.Runtime.Serialization;

namespace Talrelia.Services
{
    [DataContract, Flags]
    public enum NumericVoteDeviceOptionFlags
    {
        [EnumMember]
        SuppressCaptionText = 0x01
    }
}
