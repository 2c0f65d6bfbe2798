/*
 * Data-contract record of one satellite's connection state, the element type that GetSatelliteList
 * returns and SatelliteListChanged handlers receive.
 */
using System;
using System.Runtime.Serialization;

namespace SatelliteConnectionManager
{
    [DataContract]
    public class SatelliteInfo
    {
        [DataMember] public Uri Address { get; set; }
        [DataMember] public int DataPort { get; set; }
        [DataMember] public bool Connected { get; set; }
        [DataMember] public string LastPingResult { get; set; }
        [DataMember] public int SendQueueLength { get; set; }
        [DataMember] public string Location { get; set; }
    }
}
