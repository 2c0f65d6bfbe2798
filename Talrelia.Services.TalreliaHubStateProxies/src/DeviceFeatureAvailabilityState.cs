/*
 * Names the device states a display proxy reports: whether the device is free, used by this app's
 * feature or used by another app. The aliases below share values with those four states.
 */
using System.Runtime.Serialization;

namespace Talrelia.Services {

    [DataContract]
    public enum DeviceFeatureAvailabilityState {
        [EnumMember]
        Unknown,
        [EnumMember]
        DeviceIsAvailable,
        [EnumMember]
        ThisAppFeatureIsUsingDevice,
        [EnumMember]
        AnotherAppFeatureIsUsingDevice,

        // names other parts use for the same states (not sent)
        Null = Unknown,
        /// <summary>
        /// Each alias equals a member above, so comparing against an alias is the same as comparing
        /// against that member.
        /// </summary>
        OK = DeviceIsAvailable,
        NotAvailable = DeviceIsAvailable,
        Available = ThisAppFeatureIsUsingDevice,
        Blocked = AnotherAppFeatureIsUsingDevice,
        AbleToPerform = DeviceIsAvailable
    }
}
