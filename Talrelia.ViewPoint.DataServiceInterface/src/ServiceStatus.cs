/*
 * Plain data summarising the voting services: an overall status, the hub mode, counts of hubs,
 * licensed hubs, access points and devices, and one entry per hub. The nullable counts and licence
 * fields may be left without a value.
 */
using System;
using System.Collections.Generic;

namespace Talrelia.ViewPoint
{
    public class ServiceStatus
    {
        public enum ServiceStatusEnum
        {
            NoServices, 
            NoHubs,
            NoLicensedHubs,
            NoAccessPoints,
            PartiallyOperational,
            OK
        }

        public enum Mode
        {
            Clicks,
            Connectors,
            Generic
        }

        public ServiceStatus.ServiceStatusEnum OverallStatus;
        /// <summary>
        /// Generic unless set otherwise.
        /// </summary>
        public ServiceStatus.Mode HubMode = Mode.Generic;
        public UInt32 NumHubs;
        public UInt32 NumLicensedHubs;
        public UInt32 NumAPs;
        public UInt32? NumDevices;
        public UInt32? NumInUseDevices;

        public List<HubStatus> HubStatuses;

        public class HubStatus
        {
            public string HubId;
            public string HubEndpoint;
            public string DisplayName;
            public Boolean Open;
            public Boolean Licensed;
            public UInt32? VotingDevicesLicenseLimit;
            public UInt32? RemainingLicenceDays;
            public UInt32 TotalAccessPointsCount;
            public UInt32? VotingDevicesCount;
            public UInt32? InUseVotingDevicesCount;
        }
    }
}
