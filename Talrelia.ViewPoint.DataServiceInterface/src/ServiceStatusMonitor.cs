/*
 * Merges the per-hub status reported by the numeric and multiple-choice voting services with hub
 * endpoint details into one ServiceStatus, and raises ServiceStatusChangedEvent with it. The
 * constructor subscribes handlers to event-aggregator events, and each handler stores its input in
 * a field and then calls UpdateStatus. UpdateStatus rebuilds the whole result from those cached
 * fields on every call. Connecting to a meeting pulls the current statuses straight from the
 * services and enables the in-meeting flag. Disconnecting clears every input, and SendUpdateEvent
 * lets a caller force a rebuild from whatever is cached.
 */
using System;
using System.Collections.Generic;
using Talrelia.Services;
using SubscriptionServices;
using Microsoft.Practices.Composite.Events;
using Talrelia.Modules;
using System.Linq;

namespace Talrelia.ViewPoint
{
    public class ServiceStatusMonitor
    {
        public delegate void ServiceStatusChangedHandler(ServiceStatus status);

        /// <summary>
        /// Raised after every rebuild with a new ServiceStatus object, but the HubStatus objects
        /// inside it are the same instances held in _hubStatuses.
        /// </summary>
        public event ServiceStatusChangedHandler ServiceStatusChangedEvent;

        private IEventAggregator _eventAggregator;
        private IMultipleChoiceVoteActionService _multiChoiceVotingService;
        private INumericVoteActionService _numericVotingService;

        /// <summary>
        /// Keyed by hub UID and emptied at the start of each UpdateStatus, so a hub that drops out
        /// of either service's report disappears from the next result.
        /// </summary>
        Dictionary<string, ServiceStatus.HubStatus> _hubStatuses =
            new Dictionary<string, ServiceStatus.HubStatus>();
        MultipleChoiceVoteActionServiceStatus _multiChoiceStatus;
        NumericVoteActionServiceStatus _numericStatus;
        MultipleChoiceVoteActionServiceStatus _multiChoicevoteActionServiceStatus = new MultipleChoiceVoteActionServiceStatus();
        List<SubscriptionEndpoint> _endpoints;
        /// <summary>
        /// Unless this is true, the overall status is always NoServices, whatever hubs were found.
        /// </summary>
        private bool _inMeeting;

        /// <summary>
        /// The handlers run whenever the aggregator publishes. Until both vote-service statuses are
        /// known, either from their events or from MeetingConnected, each rebuild yields an empty
        /// hub list.
        /// </summary>
        public ServiceStatusMonitor(IEventAggregator eventAggregator, IMultipleChoiceVoteActionService multiChoiceVotingService, INumericVoteActionService numericVotingService, IWorkflowManagerService workflowManagerService)
        {
            _eventAggregator = eventAggregator;
            _multiChoiceVotingService = multiChoiceVotingService;
            _numericVotingService = numericVotingService;

            _eventAggregator.GetEvent<NumericVoteActionServiceEnabledChangedEvent>().Subscribe(NumericVoteServiceStatusChanged);
            _eventAggregator.GetEvent<MultipleChoiceVoteActionServiceEnabledChangedEvent>().Subscribe(MultiChoiceVoteServiceStatusChanged);
            _eventAggregator.GetEvent<HubEndpointListChangedEvent>().Subscribe(HubEndpointListChanged);

            _eventAggregator.GetEvent<MeetingConnectedEvent>().Subscribe(MeetingConnected);
            _eventAggregator.GetEvent<MeetingDisconnectedEvent>().Subscribe(MeetingDisconnected);
        }

        /// <summary>
        /// Rebuilds and raises the event from the cached state without waiting for any input to
        /// change.
        /// </summary>
        public void SendUpdateEvent()
        {
            UpdateStatus();
        }

        /// <summary>
        /// Rebuilds the service status from the status of the Voting Hub Services and raises the changed event
        /// </summary>
        private void UpdateStatus()
        {
            // Because entries are added with Add, a hub UID listed twice in the numeric statuses
            // would make Add throw.
            _hubStatuses.Clear();

            // If either service status is missing, no hubs are added and the counts below all stay
            // at their defaults.
            if (_multiChoiceStatus != null && _numericStatus != null)
            {
                foreach (NumericVotingHubFeatureStatus featureStatus in _numericStatus.HubFeatureStatuses)
                {
                    // The numeric pass creates the entries. A hub qualifies only if its UID also
                    // appears in the multiple-choice list, whatever that entry's availability is.
                    if (featureStatus.HubFeatureAvailability != HubFeatureAvailabilityState.NoHub &&
                        _multiChoiceStatus.HubFeatureStatuses.FindAll(o => (o.HubUid == featureStatus.HubUid)).FirstOrDefault() != null)
                    {
                        // Null means no access point reported a count, which is kept apart from
                        // zero. Access points reporting 3, null and 5 in-use devices give 8, and
                        // all-null leaves null. Counts are summed only for licensed hubs, so an
                        // unlicensed hub keeps null device counts but still gets its access-point
                        // count.
                        UInt32? totalInUse = null;
                        UInt32? total = null;
                        UInt32 totalAps = 0;
                        if (featureStatus.AccessPoints != null)
                        {
                            if (featureStatus.FeatureLicenced)
                            {
                                foreach (var accessPoint in featureStatus.AccessPoints)
                                {
                                    if (accessPoint.InUseAttachedDevices != null)
                                    {
                                        totalInUse = (totalInUse ?? 0) + accessPoint.InUseAttachedDevices;
                                    }

                                    if (accessPoint.TotalAttachedDevices != null)
                                    {
                                        total = (total ?? 0) + accessPoint.TotalAttachedDevices;
                                    }
                                }
                            }
                            totalAps = (UInt32)featureStatus.AccessPoints.Count;
                        }

                        SubscriptionEndpoint endpoint = GetEndpoint(featureStatus.HubUid);
                        // A hub with no matching endpoint gets empty strings for address and name
                        // rather than null.
                        var hubStatus = new ServiceStatus.HubStatus
                        {
                            HubId = featureStatus.HubUid,
                            HubEndpoint = (endpoint == null) ? string.Empty : endpoint.Address,
                            DisplayName = (endpoint == null) ? string.Empty : endpoint.DisplayName,
                            Licensed = featureStatus.FeatureLicenced,
                            Open = featureStatus.HubFeatureAvailability == HubFeatureAvailabilityState.Open,
                            TotalAccessPointsCount = totalAps,
                            VotingDevicesLicenseLimit = featureStatus.LicensedDeviceLimit,
                            RemainingLicenceDays = featureStatus.RemainingLicenceDays,
                            VotingDevicesCount = total,
                            InUseVotingDevicesCount = totalInUse,
                        };
                        _hubStatuses.Add(featureStatus.HubUid, hubStatus);
                    }
                }

                // The multiple-choice pass narrows the existing entries toward the more
                // restrictive value. Hubs reported only by this service are ignored, because
                // TryGetValue must find an entry.
                foreach (MultipleChoiceVotingHubFeatureStatus featureStatus in _multiChoiceStatus.HubFeatureStatuses)
                {
                    ServiceStatus.HubStatus hubStatus;
                    if (featureStatus.HubFeatureAvailability != HubFeatureAvailabilityState.NoHub &&
                        _hubStatuses.TryGetValue(featureStatus.HubUid, out hubStatus))
                    {
                        // The device totals are summed the same way as in the numeric pass.
                        UInt32? totalInUse = null;
                        UInt32? total = null;
                        UInt32 totalAps = 0;
                        if (featureStatus.AccessPoints != null)
                        {
                            if (featureStatus.FeatureLicenced)
                            {
                                foreach (var accessPoint in featureStatus.AccessPoints)
                                {
                                    if (accessPoint.InUseAttachedDevices != null)
                                    {
                                        totalInUse = (totalInUse ?? 0) + accessPoint.InUseAttachedDevices;
                                    }

                                    if (accessPoint.TotalAttachedDevices != null)
                                    {
                                        total = (total ?? 0) + accessPoint.TotalAttachedDevices;
                                    }
                                }
                            }
                            totalAps = (UInt32)featureStatus.AccessPoints.Count;
                        }

                        // A hub counts as licensed and open only if both services say so.
                        hubStatus.Licensed &= featureStatus.FeatureLicenced;
                        hubStatus.Open &= featureStatus.HubFeatureAvailability == HubFeatureAvailabilityState.Open;
                        // For example, 4 access points from the numeric service and 3 from the
                        // multiple-choice service give 3.
                        hubStatus.TotalAccessPointsCount = Math.Min(hubStatus.TotalAccessPointsCount, totalAps);
                        // When only one service reports a limit, that limit is kept; when both do,
                        // the smaller wins. Limits of 50 and null give 50, while 50 and 40 give
                        // 40.
                        if (featureStatus.LicensedDeviceLimit != null)
                        {
                            if (hubStatus.VotingDevicesLicenseLimit != null)                            
                            {
                                hubStatus.VotingDevicesLicenseLimit = Math.Min(hubStatus.VotingDevicesLicenseLimit.Value, featureStatus.LicensedDeviceLimit.Value);
                            }
                            else
                            {
                                hubStatus.VotingDevicesLicenseLimit = featureStatus.LicensedDeviceLimit;
                            }
                        }

                        // Unlike the licence limit, a device count is replaced only when both
                        // sides are non-null. A numeric null with a multiple-choice total of 12
                        // stays null.
                        if (total != null)
                        {
                            if (hubStatus.VotingDevicesCount != null)
                            {
                                hubStatus.VotingDevicesCount = Math.Min(hubStatus.VotingDevicesCount.Value, total.Value);
                            }
                        }

                        if (totalInUse != null)
                        {
                            if (hubStatus.InUseVotingDevicesCount != null)
                            {
                                hubStatus.InUseVotingDevicesCount = Math.Min(hubStatus.InUseVotingDevicesCount.Value, totalInUse.Value);
                            }
                        }
                    }
                }
            }

            // The list is taken before the totals below are computed, so it also includes hubs
            // that are closed or unlicensed.
            ServiceStatus systemStatus = new ServiceStatus { HubStatuses = _hubStatuses.Values.ToList() };
            if (_hubStatuses.Count > 0)
            {
                // The checks are nested, so each counter narrows the previous one. Only open hubs
                // count toward NumHubs. NumAPs counts open hubs with at least one access point,
                // not access points. Devices are summed only for licensed hubs that also have
                // access points. Two open hubs, one licensed with 2 access points and 10 devices
                // and one with none, give NumHubs 2, NumAPs 1, NumLicensedHubs 1 and NumDevices
                // 10.
                foreach (KeyValuePair<string, ServiceStatus.HubStatus> hubStatus in _hubStatuses)
                {
                    if (hubStatus.Value.Open)
                    {
                        systemStatus.NumHubs++;
                        if (hubStatus.Value.TotalAccessPointsCount > 0)
                        {
                            systemStatus.NumAPs++;
                            if (hubStatus.Value.Licensed)
                            {
                                systemStatus.NumLicensedHubs++;
                                if (hubStatus.Value.VotingDevicesCount != null)
                                {
                                    systemStatus.NumDevices = (systemStatus.NumDevices ?? 0) + hubStatus.Value.VotingDevicesCount.Value;
                                }
                                if (hubStatus.Value.InUseVotingDevicesCount != null)
                                {
                                    systemStatus.NumInUseDevices = (systemStatus.NumInUseDevices ?? 0) + hubStatus.Value.InUseVotingDevicesCount.Value;
                                }
                            }
                        }
                    }
                }
                
            }

            // The first failed check in order decides the status: not in a meeting, then no open
            // hubs, then no open hub with access points, then no licensed hub among those;
            // otherwise the status is OK.
            if (_inMeeting)
            {
                if (systemStatus.NumHubs > 0)
                {
                    if (systemStatus.NumAPs > 0)
                    {
                        if (systemStatus.NumLicensedHubs > 0)
                        {
                            systemStatus.OverallStatus = ServiceStatus.ServiceStatusEnum.OK;
                        }
                        else
                        {
                            systemStatus.OverallStatus = ServiceStatus.ServiceStatusEnum.NoLicensedHubs;
                        }
                    }
                    else
                    {
                        systemStatus.OverallStatus = ServiceStatus.ServiceStatusEnum.NoAccessPoints;
                    }
                }
                else
                {
                    systemStatus.OverallStatus = ServiceStatus.ServiceStatusEnum.NoHubs;
                }
            }
            else
            {
                systemStatus.OverallStatus = ServiceStatus.ServiceStatusEnum.NoServices;
            }

            // A specific mode is chosen only when exactly one hub is listed, whether or not it is
            // open. Connectors is tested first, so an ID containing both words gives Connectors.
            systemStatus.HubMode = ServiceStatus.Mode.Generic;
            if (systemStatus.HubStatuses.Count == 1)
            {
                if (IsConnectorHub(systemStatus.HubStatuses[0].HubId))
                {
                    systemStatus.HubMode = ServiceStatus.Mode.Connectors;
                }
                else if (IsClickHub(systemStatus.HubStatuses[0].HubId))
                {
                    systemStatus.HubMode = ServiceStatus.Mode.Clicks;
                }
            }


            // The null check keeps a rebuild with no subscribers from throwing.
            if (ServiceStatusChangedEvent != null)
            {
                ServiceStatusChangedEvent(systemStatus);
            }
        }

        /// <summary>
        /// Returns null both before any endpoint list has arrived and when no endpoint UID matches.
        /// </summary>
        private SubscriptionEndpoint GetEndpoint(string hubUid)
        {
            SubscriptionEndpoint endpoint = null;
            if (_endpoints != null)
            {
                endpoint = _endpoints.Find(o => o.EndpointUID == hubUid);
            }
            return endpoint;
        }

        #region IEventSubscriber Handlers

        /// <summary>
        /// These handlers do not check _inMeeting, so status events that arrive outside a meeting
        /// still fill in hubs, while the overall status stays NoServices.
        /// </summary>
        private void MultiChoiceVoteServiceStatusChanged(MultipleChoiceVoteActionServiceStatus status)
        {
            _multiChoiceStatus = status;
            UpdateStatus();
        }

        private void NumericVoteServiceStatusChanged(NumericVoteActionServiceStatus status)
        {
            _numericStatus = status;

            UpdateStatus();
        }

        /// <summary>
        /// Only names and addresses change here; which hubs appear still depends on the two service
        /// statuses.
        /// </summary>
        private void HubEndpointListChanged(List<SubscriptionEndpoint> endpoints)
        {
            _endpoints = endpoints;

            UpdateStatus();
        }


        /// <summary>
        /// Querying the services directly fills the hub list right away instead of waiting for
        /// change events. Any endpoint list received earlier is kept.
        /// </summary>
        private void MeetingConnected(MeetingConnectedData data)
        {
            _multiChoiceStatus = _multiChoiceVotingService.GetServiceStatus();
            _numericStatus = _numericVotingService.GetServiceStatus();
            _inMeeting = true;
            UpdateStatus();
        }

        /// <summary>
        /// Clearing every input makes the rebuild emit an empty hub list with NoServices, so stale
        /// hubs are not shown after the meeting.
        /// </summary>
        private void MeetingDisconnected(object o)
        {
            _multiChoiceStatus = null;
            _numericStatus = null;
            _endpoints = null;
            _inMeeting = false;
            UpdateStatus();
        }

        /// <summary>
        /// Lower-casing the ID makes the substring match case-insensitive.
        /// </summary>
        private bool IsConnectorHub(string hubId)
        {
            return hubId.ToLower().Contains("connectors");
        }

        private bool IsClickHub(string hubId)
        {
            return hubId.ToLower().Contains("clicks");
        }
        #endregion
    }
}
