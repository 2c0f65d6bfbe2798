/*
 * Defines the serializable status snapshot of the audio action service: a flag saying whether an
 * action is open, plus a list of per-hub licence, availability and microphone session states. Both
 * types implement value equality, and the outer comparison delegates to the per-hub comparison
 * through the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Talrelia.Services
{
    [DataContract()]
    public class AudioActionServiceStatus
        : IEquatable<AudioActionServiceStatus>
    {
        /// <summary>
        /// Starts with an empty hub list and no open action, so Equals can run SequenceEqual on a
        /// freshly built instance.
        /// </summary>
        public AudioActionServiceStatus()
        {
            HubFeatureStatuses = new List<MicrophonesHubFeatureStatus>();
            ActionOpen = false;
        }
        [DataMember]
        public bool ActionOpen { get; set; }

        [DataMember]
        public List<MicrophonesHubFeatureStatus> HubFeatureStatuses { get; set; }

        /// <summary>
        /// SequenceEqual calls MicrophonesHubFeatureStatus.Equals for each pair and is order
        /// sensitive, so two snapshots with the same hubs in a different order compare unequal.
        /// </summary>
        public bool Equals(AudioActionServiceStatus other)
        {
            return ActionOpen.Equals(other.ActionOpen) &&
                   HubFeatureStatuses.SequenceEqual(other.HubFeatureStatuses);
        }
    }

    [DataContract()]
    public class MicrophonesHubFeatureStatus
        : IEquatable<MicrophonesHubFeatureStatus>
    {
        /// <summary>
        /// Only the hub id is supplied; MicrophoneSessionState is not set here and keeps the enum's
        /// zero value, Closed.
        /// </summary>
        public MicrophonesHubFeatureStatus(string hubUid)
        {
            HubUid = hubUid;
            MicrophoneFeatureLicenced = false;
            QueueFeatureLicenced = false;
            HubFeatureAvailability = default(HubFeatureAvailabilityState);
            DeviceFeatureAvailability = default(DeviceFeatureAvailabilityState);
        }
        [DataMember]
        public string HubUid { get; set; }

        [DataMember]
        public bool MicrophoneFeatureLicenced { get; set; }

        [DataMember]
        public bool QueueFeatureLicenced { get; set; }

        [DataMember]
        public HubFeatureAvailabilityState HubFeatureAvailability { get; set; }

        [DataMember]
        public DeviceFeatureAvailabilityState DeviceFeatureAvailability { get; set; }

        [DataMember]
        public MicrophoneSessionStates MicrophoneSessionState { get; set; }

        /// <summary>
        /// Compares all six data members in turn; HubUid uses string equality, which is ordinal and
        /// case sensitive.
        /// </summary>
        public bool Equals(MicrophonesHubFeatureStatus other)
        {
            if (HubUid.Equals(other.HubUid))
                if (MicrophoneFeatureLicenced.Equals(other.MicrophoneFeatureLicenced))
                    if (QueueFeatureLicenced.Equals(other.QueueFeatureLicenced))
                        if (HubFeatureAvailability.Equals(other.HubFeatureAvailability))
                            return DeviceFeatureAvailability.Equals(other.DeviceFeatureAvailability) &&
                                   MicrophoneSessionState.Equals(other.MicrophoneSessionState);
            return false;
        }
    }
}
