/*
 * Shared data contracts that hub services send to their clients. FeatureStatus holds a feature's
 * licence flags and optional limits. The event classes each derive from EventBase, take the hub
 * UID as their first constructor argument, and report feature status, supported identities, modal
 * state or refused devices. InterfaceInformation, VersionConstants and IAPIInterfaceInformation
 * let a client ask a hub which API version it speaks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using SubscriptionServices;

namespace APIInterfaces
{
    /// <summary>Gives the unique ID of the hub a service runs in.</summary>
    public interface IHubUID
    {
        /// <summary>
        /// Implementations return the hub UID; the events in this namespace take a value of this
        /// kind as their hubUid argument.
        /// </summary>
        string GetHubUID();
    }

    /// <summary>Licence and availability of one hub feature.</summary>
    [DataContract]
    public class FeatureStatus
    {
        /// <summary>
        /// Only the two flags are set here, so LicensedDeviceLimit and RemainingLicenceDays stay
        /// null unless they are assigned afterwards.
        /// </summary>
        public FeatureStatus(bool licenced, bool open)
        {
            Licenced = licenced;
            Open = open;
        }

        [DataMember] public bool Licenced { get; set; }
        [DataMember] public bool Open { get; set; }
        [DataMember] public uint? LicensedDeviceLimit { get; set; }
        [DataMember] public uint? RemainingLicenceDays { get; set; }
    }

    [DataContract]
    public class FeatureStatusEvent : EventBase
    {
        /// <summary>
        /// The FeatureStatus is kept by reference, so changing that object after construction also
        /// changes what this event holds.
        /// </summary>
        public FeatureStatusEvent(string hubUid, FeatureStatus status) : base(hubUid)
        {
            Status = status;
        }

        [DataMember] public FeatureStatus Status { get; private set; }
    }

    [DataContract]
    public class SupportedIdentitiesEvent : EventBase
    {
        /// <summary>
        /// FixedIdentityType is a flags enum, so FixedIdentities can combine several kinds, e.g.
        /// Index | Port = 9, while OptionalIdentities holds a single value.
        /// </summary>
        public SupportedIdentitiesEvent(string hubUid, FixedIdentityType fixedIdentities, OptionalIdentityType optionalIdentities) : base(hubUid)
        {
            FixedIdentities = fixedIdentities;
            OptionalIdentities = optionalIdentities;
        }

        [DataMember] public FixedIdentityType FixedIdentities { get; private set; }
        [DataMember] public OptionalIdentityType OptionalIdentities { get; private set; }
    }

    /// <summary>Whether the feature holds the hub's mode, and the handle of the current mode.</summary>
    [DataContract]
    public class ModalStateEvent : EventBase
    {
        /// <summary>
        /// Both values are stored as given; the constructor does not check the handle against
        /// FeatureInUse.
        /// </summary>
        public ModalStateEvent(string hubUid, bool featureInUse, uint modeHandle) : base(hubUid)
        {
            FeatureInUse = featureInUse;
            ModeHandle = modeHandle;
        }

        [DataMember] public bool FeatureInUse { get; private set; }
        [DataMember] public uint ModeHandle { get; private set; }
    }

    /// <summary>The devices whose responses were refused because the licensed number was reached.</summary>
    [DataContract]
    public class LicensesExceededEvent : EventBase
    {
        /// <summary>
        /// The counts are stored as given and not checked against the length of refusedDeviceUIDs,
        /// which is kept by reference.
        /// </summary>
        public LicensesExceededEvent(string hubUid, int licensedDevices, int usedDevices, List<string> refusedDeviceUIDs) : base(hubUid)
        {
            LicensedDevices = licensedDevices;
            UsedDevices = usedDevices;
            RefusedDeviceUIDs = refusedDeviceUIDs;
        }

        [DataMember] public int LicensedDevices { get; private set; }
        [DataMember] public int UsedDevices { get; private set; }
        [DataMember] public List<string> RefusedDeviceUIDs { get; private set; }
    }

    /// <summary>
    /// No data members, so an instance serializes with no content.
    /// </summary>
    [DataContract]
    public class DeviceIdentitiesCollection
    {
    }

    [DataContract]
    public class InterfaceInformation
    {
        [DataMember] public Version APIVersion { get; set; }
        [DataMember] public string HubUid { get; set; }
        [DataMember] public string DisplayName { get; set; }
    }

    public static class VersionConstants
    {
        /// <summary>
        /// Version 2.0; InterfaceInformation.APIVersion is the member that carries a version of
        /// this kind to clients.
        /// </summary>
        public static readonly Version APIInterfaceVersion = new Version(2, 0);
    }

    /// <summary>Served at &lt;hub&gt;apiInformation: tells clients the hub's API version.</summary>
    [ServiceContract]
    public interface IAPIInterfaceInformation
    {
        /// <summary>
        /// Served by the hub and called through APIInterfaceInformationProxy, which opens a new
        /// channel factory for each call.
        /// </summary>
        [OperationContract]
        InterfaceInformation GetInterfaceInformation();
    }
}
