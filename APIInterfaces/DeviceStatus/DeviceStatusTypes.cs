/*
 * Describes the hub's access points and how many devices are attached to each.
 * AccessPointListUpdateEvent carries the whole list to subscribers. IDeviceUpdate is the callback
 * a device monitor uses to pass a new list in.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SubscriptionServices;

namespace APIInterfaces.DeviceStatus
{
    [DataContract]
    public class AccessPoint
    {
        [DataMember] public string Identifier { get; set; }
        [DataMember] public string Location { get; set; }
        /// <summary>
        /// Both counts are nullable, so a point can be sent without its attached-device figures.
        /// </summary>
        [DataMember] public uint? InUseAttachedDevices { get; set; }
        [DataMember] public uint? TotalAttachedDevices { get; set; }
    }

    [DataContract]
    public class AccessPointListUpdateEvent : EventBase
    {
        public AccessPointListUpdateEvent(string hubUid, List<AccessPoint> accessPoints) : base(hubUid)
        {
            AccessPoints = accessPoints;
        }

        [DataMember] public List<AccessPoint> AccessPoints { get; private set; }
    }

    /// <summary>Told by a device monitor when the access points change.</summary>
    public interface IDeviceUpdate
    {
        /// <summary>
        /// Takes the full list each time, not a change set.
        /// </summary>
        void AccessPointListUpdate(List<AccessPoint> accessPointList);
    }
}
