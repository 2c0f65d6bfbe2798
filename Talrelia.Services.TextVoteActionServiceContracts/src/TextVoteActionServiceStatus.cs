/*
 * Data contract holding one feature status per hub, sent through GetServiceStatus and
 * ServiceStatusChanged.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Talrelia.Services
{
    [DataContract]
    public class TextVoteActionServiceStatus : System.IEquatable<TextVoteActionServiceStatus>
    {
        /// <summary>
        /// Starts with an empty list so that callers and Equals never meet a null list from a
        /// freshly built instance.
        /// </summary>
        public TextVoteActionServiceStatus()
        {
            HubFeatureStatuses = new List<TextVotingHubFeatureStatus>();
        }

        [DataMember]
        public List<TextVotingHubFeatureStatus> HubFeatureStatuses { get; set; }

        /// <summary>
        /// SequenceEqual compares element by element with TextVotingHubFeatureStatus.Equals. The
        /// same entries in a different order are not equal.
        /// </summary>
        public bool Equals(TextVoteActionServiceStatus other)
        {
            return HubFeatureStatuses.SequenceEqual(other.HubFeatureStatuses);
        }
    }
}
