/*
 * Data contracts that the hub's click management service sends. Some are event payloads derived
 * from EventBase, which take the hub UID in their constructors; others are plain records for
 * licence files and licence install results. Only members marked DataMember are serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SubscriptionServices;

namespace ClickManagementAPI
{
    /// <summary>What one keypad last sent.</summary>
    [DataContract]
    public class KeypadData : EventBase
    {
        public KeypadData(string hubUid) : base(hubUid) { }

        [DataMember] public int Channel { get; set; }
        [DataMember] public string UID { get; set; }
        [DataMember] public uint Index { get; set; }
        [DataMember] public byte QuestionNumber { get; set; }
        [DataMember] public string Response { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public int BatteryLevel { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public int VoteTimer { get; set; }
        [DataMember] public bool Alert { get; set; }
    }

    /// <summary>The state of the Click receiver (base station).</summary>
    [DataContract]
    public class ReceiverData : EventBase
    {
        /// <summary>
        /// The explicit contract name gives the enum a fixed serialized name, instead of one
        /// derived from its nesting in ReceiverData.
        /// </summary>
        [DataContract(Name = "ReceiverLicenseType")]
        public enum ReceiverLicenseType
        {
            [EnumMember] Dongle,
            [EnumMember] File
        }

        [DataContract(Name = "ReceiverAddressingMode")]
        public enum ReceiverAddressingMode
        {
            [EnumMember] Dynamic,
            [EnumMember] Static
        }

        public ReceiverData(string hubUid) : base(hubUid) { }

        [DataMember] public uint TrainingIndex { get; set; }
        [DataMember] public bool TrainingMode { get; set; }
        [DataMember] public bool Present { get; set; }
        [DataMember] public bool IsLicensed { get; set; }
        [DataMember] public uint LicensedHandsetLimit { get; set; }
        [DataMember] public ReceiverLicenseType LicenseType { get; set; }
        [DataMember] public string Id { get; set; }
        [DataMember] public ReceiverAddressingMode AddressingMode { get; set; }
        [DataMember] public int Channel { get; set; }
        /// <summary>
        /// Nullable, so a receiver report can carry no remaining-day count.
        /// </summary>
        [DataMember] public uint? RemainingDays { get; set; }
        [DataMember] public uint DeviceCount { get; set; }
    }

    [DataContract]
    public class VoteMode : EventBase
    {
        public VoteMode(string hubUid) : base(hubUid) { }

        [DataMember] public bool IsMultiDigit { get; set; }
    }

    /// <summary>
    /// Not an EventBase; it travels inside ReceiverFileLicenseDataEvent.Data and is registered as a
    /// known type on its own by the plugin.
    /// </summary>
    [DataContract]
    public class ReceiverFileLicenseData
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public uint LicensedHandsetLimit { get; set; }
        [DataMember] public DateTime FromDateTime { get; set; }
        [DataMember] public DateTime ToDateTime { get; set; }
    }

    /// <summary>The receiver licence files installed on the hub.</summary>
    [DataContract]
    public class ReceiverFileLicenseDataEvent : EventBase
    {
        public ReceiverFileLicenseDataEvent(string hubUid) : base(hubUid) { }

        [DataMember] public List<ReceiverFileLicenseData> Data { get; set; }
    }

    /// <summary>
    /// The return value of InstallReceiverLicense, not an event.
    /// </summary>
    [DataContract]
    public class ReceiverLicenseInstallInfo
    {
        [DataMember] public bool Succeeded { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public string ReceiverUID { get; set; }
        [DataMember] public uint NumHandsets { get; set; }
    }
}
