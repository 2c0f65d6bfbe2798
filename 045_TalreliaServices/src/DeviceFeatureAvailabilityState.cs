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
        AnotherAppFeatureIsUsingDevice
    }
}
