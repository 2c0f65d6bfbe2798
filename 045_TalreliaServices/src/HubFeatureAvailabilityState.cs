using System.Runtime.Serialization;

namespace Talrelia.Services {
    [DataContract]
    public enum HubFeatureAvailabilityState {
        [EnumMember]
        Disconnected,
        [EnumMember]
        Closed,
        [EnumMember]
        Open
    }
}
