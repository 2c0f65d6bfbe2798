/*
 * Serializable service status holding a list of hub feature statuses, which the constructor starts
 * empty. Two statuses are equal only when their entries match pairwise and in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Talrelia.Services
{
    [DataContract]
    public class NumericVoteActionServiceStatus : IEquatable<NumericVoteActionServiceStatus>
    {
        public NumericVoteActionServiceStatus()
        {
            HubFeatureStatuses = new List<NumericVotingHubFeatureStatus>();
        }

        [DataMember]
        public List<NumericVotingHubFeatureStatus> HubFeatureStatuses { get; set; }

        public bool Equals(NumericVoteActionServiceStatus other)
        {
            return HubFeatureStatuses.SequenceEqual(other.HubFeatureStatuses);
        }
    }
}
