using System.Runtime.Serialization;

namespace Talrelia.Services {
    [DataContract]
    public enum HubFeatureAvailabilityState {
        [EnumMember]
        Disconnected,
        [EnumMember]
        Closed,
        [EnumMember]
        Open,

        // names other parts use for the same states (not sent)
        Unknown = Disconnected,
        Null = Disconnected,
        NoHub = Disconnected,
        NotAvailable = Closed,
        Available = Open,
        AbleToPerform = Open
    }
}
