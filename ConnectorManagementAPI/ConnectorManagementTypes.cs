/*
 * Defines the WCF data types for Connector management. Enums cover identification signalling,
 * alarm state and the outcome of satellite configuration. DeviceStatus describes one handset or
 * basestation, and four events built on EventBase carry device list changes, alarm state and the
 * satellite list, each tagged with a hub id. RegisterKnownTypes hands those four event classes to
 * KnownTypesProvider, so a new event class here would need the same kind of line.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SatelliteConnectionManager;
using SubscriptionServices;

namespace ConnectorManagementAPI
{
    [DataContract]
    public enum IdentificationMode
    {
        [EnumMember] Off = 0,
        [EnumMember] Buzz = 1,
        [EnumMember] Flash = 2,
        /// <summary>
        /// Both is 3, the bitwise OR of Buzz (1) and Flash (2), though the enum carries no Flags
        /// attribute.
        /// </summary>
        [EnumMember] Both = 3
    }

    [DataContract]
    public enum AlarmState
    {
        [EnumMember] Off = 0,
        [EnumMember] On = 1
    }

    [DataContract]
    public enum SatelliteConfigurationResult
    {
        /// <summary>
        /// Returned by ConfigureSatelliteAddresses: 0 when the addresses were accepted, otherwise
        /// the reason they were refused.
        /// </summary>
        [EnumMember] Success = 0,
        [EnumMember] NotLicenced = 1,
        [EnumMember] TooMany = 2
    }

    /// <summary>The state of one handset or basestation; the nullable members are only known while it is connected.</summary>
    [DataContract]
    public class DeviceStatus
    {
        [DataMember] public string UID;
        [DataMember] public bool? IsBaseStation;
        [DataMember] public string Basestation;
        [DataMember] public string Location;
        /// <summary>
        /// Unlike the nullable members, this flag always has a value, so a disconnected device can
        /// still be reported with its UID and last location.
        /// </summary>
        [DataMember] public bool Disconnected;
        [DataMember] public int? CurrentmA;
        [DataMember] public int? BatteryRemainingCapacitymAh;
        [DataMember] public int? BatteryTotalCapacitymAh;
        [DataMember] public int? SignalLevel;
        [DataMember] public string ConfigName;
        [DataMember] public string FirmwareVersion;
        /// <summary>
        /// Index, NetworkID and RadioSequence are the values the management requests change. The
        /// requests take int, while these fields report ushort and byte.
        /// </summary>
        [DataMember] public ushort? Index;
        [DataMember] public ushort? NetworkID;
        [DataMember] public byte? RadioSequence;
        [DataMember] public bool? IsSmartCardInserted;
        [DataMember] public bool? IsInUse;
        [DataMember] public bool? DuplicateIndex;
        [DataMember] public bool? IsCharging;
    }

    [DataContract]
    public class ConnectedHandsetStatusListUpdateEvent : EventBase
    {
        /// <summary>
        /// An incremental update: one list names devices that went away, the other devices that are
        /// new or changed. The constructor stores both list references as passed, so null or empty
        /// lists reach subscribers as given.
        /// </summary>
        [DataMember] public List<DeviceStatus> RemovedDevices;
        [DataMember] public List<DeviceStatus> ChangedDevices;

        public ConnectedHandsetStatusListUpdateEvent(string hubUid, List<DeviceStatus> removedDevices, List<DeviceStatus> changedDevices)
            : base(hubUid)
        {
            RemovedDevices = removedDevices;
            ChangedDevices = changedDevices;
        }
    }

    [DataContract]
    public class ConnectedBasestationStatusListUpdateEvent : EventBase
    {
        /// <summary>
        /// Same removed/changed shape as the handset update, but for basestations.
        /// </summary>
        [DataMember] public List<DeviceStatus> RemovedDevices;
        [DataMember] public List<DeviceStatus> ChangedDevices;

        public ConnectedBasestationStatusListUpdateEvent(string hubUid, List<DeviceStatus> removedDevices, List<DeviceStatus> changedDevices)
            : base(hubUid)
        {
            RemovedDevices = removedDevices;
            ChangedDevices = changedDevices;
        }
    }

    [DataContract]
    public class AlarmStateEvent : EventBase
    {
        /// <summary>
        /// Carries the alarm state, Off (0) or On (1), to subscribers.
        /// </summary>
        [DataMember] public AlarmState Mode;

        public AlarmStateEvent(string hubUid, AlarmState mode)
            : base(hubUid)
        {
            Mode = mode;
        }
    }

    [DataContract]
    public class SatelliteListEvent : EventBase
    {
        /// <summary>
        /// The list reference is stored as passed. Its SatelliteInfo type comes from
        /// SatelliteConnectionManager.
        /// </summary>
        [DataMember] public List<SatelliteInfo> SatelliteConnections;

        public SatelliteListEvent(string hubUid, List<SatelliteInfo> satelliteConnections)
            : base(hubUid)
        {
            SatelliteConnections = satelliteConnections;
        }
    }

    public static class ConnectorManagementService
    {
        /// <summary>
        /// Registers exactly the four event classes defined in this file, one call each.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            KnownTypesProvider.RegisterKnownType(typeof(ConnectedHandsetStatusListUpdateEvent));
            KnownTypesProvider.RegisterKnownType(typeof(ConnectedBasestationStatusListUpdateEvent));
            KnownTypesProvider.RegisterKnownType(typeof(AlarmStateEvent));
            KnownTypesProvider.RegisterKnownType(typeof(SatelliteListEvent));
        }
    }
}
