/*
 * Serializable licensing and availability status of one hub, identified by HubUid, plus a list of
 * access point statuses. The constructor starts a hub as unlicensed, with null limits, Null
 * availability states and no access points. Equality compares every field, including the order of
 * access points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Talrelia.Services
{
    [DataContract]
    public class NumericVotingHubFeatureStatus : IEquatable<NumericVotingHubFeatureStatus>
    {
        public NumericVotingHubFeatureStatus(string hubUid)
        {
            HubUid = hubUid;
            FeatureLicenced = false;
            // The nullable limit and day count stay null until they are set; uint? Equals treats
            // two nulls as equal.
            LicensedDeviceLimit = null;
            RemainingLicenceDays = null;
            HubFeatureAvailability = HubFeatureAvailabilityState.Null;
            DeviceFeatureAvailability = DeviceFeatureAvailabilityState.Null;
            AccessPoints = new List<AccessPointStatus>();
        }

        [DataMember]
        public string HubUid { get; set; }

        [DataMember]
        public bool FeatureLicenced { get; set; }

        [DataMember]
        public uint? LicensedDeviceLimit { get; set; }

        [DataMember]
        public uint? RemainingLicenceDays { get; set; }

        [DataMember]
        public HubFeatureAvailabilityState HubFeatureAvailability { get; set; }

        [DataMember]
        public DeviceFeatureAvailabilityState DeviceFeatureAvailability { get; set; }

        [DataMember]
        public List<AccessPointStatus> AccessPoints { get; set; }

        /// <summary>
        /// Nested status of one access point; its device counts are nullable.
        /// </summary>
        public class AccessPointStatus : IEquatable<AccessPointStatus>
        {
            [DataMember]
            public string Identifier { get; set; }

            [DataMember]
            public uint? InUseAttachedDevices { get; set; }

            [DataMember]
            public string Location { get; set; }

            [DataMember]
            public uint? TotalAttachedDevices { get; set; }

            public bool Equals(AccessPointStatus other)
            {
                // Static string.Equals accepts null strings, and nullable Equals matches two
                // nulls, so unset fields compare as equal.
                return string.Equals(Identifier, other.Identifier) && InUseAttachedDevices.Equals(other.InUseAttachedDevices) &&
                       string.Equals(Location, other.Location) && TotalAttachedDevices.Equals(other.TotalAttachedDevices);
            }
        }

        public bool Equals(NumericVotingHubFeatureStatus other)
        {
            // HubUid uses ordinal string equality. SequenceEqual compares AccessPoints pairwise
            // through AccessPointStatus.Equals, so the same points in a different order make the
            // statuses unequal.
            return HubUid.Equals(other.HubUid) && FeatureLicenced.Equals(other.FeatureLicenced)
                   && LicensedDeviceLimit.Equals(other.LicensedDeviceLimit)
                   && RemainingLicenceDays.Equals(other.RemainingLicenceDays)
                   && HubFeatureAvailability.Equals(other.HubFeatureAvailability)
                   && DeviceFeatureAvailability.Equals(other.DeviceFeatureAvailability)
                   && AccessPoints.SequenceEqual(other.AccessPoints);
        }
    }
}
