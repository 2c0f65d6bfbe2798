/*
 * Data contract holding one hub's licensing and availability for text voting. It is compared field
 * by field so that TextVoteActionServiceStatus can detect a changed status.
 */
namespace Talrelia.Services
{
using System.Runtime.Serialization;

    [DataContract]
    public class TextVotingHubFeatureStatus : System.IEquatable<TextVotingHubFeatureStatus>
    {
        /// <summary>
        /// A new status starts unlicensed with both availabilities Unknown until the caller sets
        /// the real values.
        /// </summary>
        public TextVotingHubFeatureStatus(string hubUid)
        {
            HubUid = hubUid;
            FeatureLicenced = false;
            HubFeatureAvailability = HubFeatureAvailabilityState.Unknown;
            DeviceFeatureAvailability = DeviceFeatureAvailabilityState.Unknown;
        }
        
        [DataMember]
        public string HubUid { get; set; }

        [DataMember]
        public bool FeatureLicenced { get; set; }
        
        [DataMember]
        public HubFeatureAvailabilityState HubFeatureAvailability { get; set; }

        [DataMember]
        public DeviceFeatureAvailabilityState DeviceFeatureAvailability { get; set; }

        /// <summary>
        /// All four fields must match. HubUid uses string.Equals, which is case-sensitive, so "A1"
        /// and "a1" count as different hubs.
        /// </summary>
        public bool Equals(TextVotingHubFeatureStatus other)
        {
            if (HubUid.Equals(other.HubUid))
                if (FeatureLicenced.Equals(other.FeatureLicenced))
                    return HubFeatureAvailability.Equals(other.HubFeatureAvailability)
                        && DeviceFeatureAvailability.Equals(other.DeviceFeatureAvailability);
            return false;
        }
    }
}
