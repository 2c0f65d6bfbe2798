// Stand-in: the NumericVoteAction and TextVoteAction servers (held only as contracts, 047 and 025, and proxies, 014 and 036), with the
// operations ViewPoint calls (038's ServiceStatusMonitor and LiveServiceDataAdapter). The numeric one follows the hubs the WorkflowManager
// hands out, as MultipleChoiceVoteAction (066) does, and builds its status and opens its range votes through each hub's numericvoting service;
// no hub serves text voting, so the text one keeps only its questions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using APIInterfaces;
using APIInterfaces.DeviceStatus;
using APIInterfaces.NumericVoting;
using SubscriptionServices;
using Talrelia.Data;
using Talrelia.Exceptions;
using Talrelia.Services;

namespace TalreliaServicesStandIn
{
    // named as the real contracts that declare these operations, so the proxies' messages match
    [ServiceContract(Name = "INumericVoteActionService", Namespace = "http://www.vendor.example/2010/07", CallbackContract = typeof(INumericVoteActionServiceEvents))]
    public interface INumericVoteActionStandIn
    {
        [OperationContract] NumericVoteActionServiceStatus GetServiceStatus();
        [OperationContract] int SubmitQuestion(Question question);
        [OperationContract(IsOneWay = true)] void StartNumericVote(string voteActionName, int questionId, int? currentPollRoundId, OptionalIdentityType authType, Dictionary<string, NumericVoteDeviceOptionFlags> perDeviceOverrideFlags);
        [OperationContract(IsOneWay = true)] void StopNumericVote();
        [OperationContract(IsOneWay = true)] void CancelNumericVote();
    }

    [ServiceContract(Name = "ITextVoteActionService", Namespace = "http://www.contracts.example/2010/07", CallbackContract = typeof(ITextVoteActionServiceEvents))]
    public interface ITextVoteActionStandIn
    {
        [OperationContract] int SubmitQuestion(Question q);
        [OperationContract(IsOneWay = true)] void StartTextVote(string voteActionName, string captionText, OptionalIdentityType identityType, Dictionary<string, TextVoteDeviceOptionFlags> perDeviceOverrideFlags);
        [OperationContract(IsOneWay = true)] void StopTextVote();
        [OperationContract(IsOneWay = true)] void CancelTextVote();
    }

    /// <summary>A hub's numericvoting service, with what it last told of its feature and access points.</summary>
    public class NumericVotingHub : SubscriptionServiceProxyBase<INumericVotingSubscriptionService>
    {
        public FeatureStatus Feature;
        public List<AccessPoint> AccessPoints;
        public uint Handle;

        public NumericVotingHub(string hubUid, ISubscriptionEvent owner, Binding binding, EndpointAddress address)
            : base(hubUid, "NumericVoteActionService", owner, new List<string> { typeof(FeatureStatusEvent).FullName, typeof(AccessPointListUpdateEvent).FullName }, binding, address, false)
        {
        }

        public APIMethodInvocationResult RequestOpenModalRangeVote(int rangeLow, int rangeHigh, OptionalIdentityType requiredIdentityOption, string caption)
        {
            return Invoke<APIMethodInvocationResult>("RequestOpenModalRangeVote", rangeLow, rangeHigh, requiredIdentityOption, caption);
        }

        public bool CloseModalRangeVote(uint handle)
        {
            return Invoke<bool>("CloseModalRangeVote", handle);
        }
    }

    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class NumericVoteActionStandIn : INumericVoteActionStandIn, IWorkflowManagerServiceEvents, ISubscriptionEvent, IDisposable
    {
        private readonly Dictionary<string, NumericVotingHub> _hubs = new Dictionary<string, NumericVotingHub>();
        private readonly Dictionary<int, ValueQuestion> _questions = new Dictionary<int, ValueQuestion>();
        private WorkflowManagerServiceProxy _workflowManager;

        /// <summary>Follows the hubs of the WorkflowManager at the configured endpoint.</summary>
        public void SubscribeToOtherServices()
        {
            _workflowManager = new WorkflowManagerServiceProxy(this, "WorkflowManagerServiceClient");
            _workflowManager.Subscribe(WorkflowManagerServiceSubscriptionTopics.HubEndpointListChanged, GetType().Name);
        }

        public void HubEndpointListChanged(List<SubscriptionEndpoint> hubEndpoints)
        {
            lock (_hubs)
            {
                foreach (NumericVotingHub hub in _hubs.Values)
                {
                    hub.Dispose();
                }
                _hubs.Clear();
                foreach (SubscriptionEndpoint endpoint in hubEndpoints.Where(e => e.DetectionState == EndpointDetectionState.Detected))
                {
                    var address = new EndpointAddress(new Uri(endpoint.Address + "numericvoting"), EndpointIdentity.CreateSpnIdentity(string.Empty));
                    _hubs[endpoint.EndpointUID] = new NumericVotingHub(endpoint.EndpointUID, this, new NetTcpBinding(SecurityMode.None), address);
                }
            }
        }

        public void OnEvent(EventBase payload)
        {
            lock (_hubs)
            {
                NumericVotingHub hub;
                if (payload.EndpointUID == null || !_hubs.TryGetValue(payload.EndpointUID, out hub))
                {
                    return;
                }
                if (payload is FeatureStatusEvent)
                {
                    hub.Feature = ((FeatureStatusEvent)payload).Status;
                }
                else if (payload is AccessPointListUpdateEvent)
                {
                    hub.AccessPoints = ((AccessPointListUpdateEvent)payload).AccessPoints;
                }
            }
        }

        public NumericVoteActionServiceStatus GetServiceStatus()
        {
            var status = new NumericVoteActionServiceStatus();
            lock (_hubs)
            {
                foreach (KeyValuePair<string, NumericVotingHub> hub in _hubs)
                {
                    var hubStatus = new NumericVotingHubFeatureStatus(hub.Key);
                    FeatureStatus feature = hub.Value.Subscribed ? hub.Value.Feature : null;
                    if (feature != null)
                    {
                        hubStatus.FeatureLicenced = feature.Licenced;
                        hubStatus.LicensedDeviceLimit = feature.LicensedDeviceLimit;
                        hubStatus.RemainingLicenceDays = feature.RemainingLicenceDays;
                        hubStatus.HubFeatureAvailability = feature.Open ? HubFeatureAvailabilityState.Open : HubFeatureAvailabilityState.Closed;
                    }
                    foreach (AccessPoint accessPoint in hub.Value.AccessPoints ?? new List<AccessPoint>())
                    {
                        hubStatus.AccessPoints.Add(new NumericVotingHubFeatureStatus.AccessPointStatus { Identifier = accessPoint.Identifier, Location = accessPoint.Location,
                            InUseAttachedDevices = accessPoint.InUseAttachedDevices, TotalAttachedDevices = accessPoint.TotalAttachedDevices });
                    }
                    status.HubFeatureStatuses.Add(hubStatus);
                }
            }
            return status;
        }

        public int SubmitQuestion(Question question)
        {
            lock (_questions)
            {
                question.QuestionId = _questions.Count + 1;
                _questions.Add(question.QuestionId, (ValueQuestion)question);
                return question.QuestionId;
            }
        }

        /// <summary>Opens the question's range on each hub whose numeric voting is licensed and open.</summary>
        public void StartNumericVote(string voteActionName, int questionId, int? currentPollRoundId, OptionalIdentityType authType, Dictionary<string, NumericVoteDeviceOptionFlags> perDeviceOverrideFlags)
        {
            ValueQuestion question;
            lock (_questions)
            {
                if (!_questions.TryGetValue(questionId, out question))
                {
                    return;
                }
            }
            lock (_hubs)
            {
                foreach (KeyValuePair<string, NumericVotingHub> hub in _hubs.Where(h => h.Value.Subscribed && h.Value.Feature != null && h.Value.Feature.Licenced && h.Value.Feature.Open))
                {
                    // the overrides are keyed by a kind of hub its id names ("Connectors")
                    bool suppressCaption = perDeviceOverrideFlags != null && perDeviceOverrideFlags.Any(f => hub.Key.ToLower().Contains(f.Key.ToLower())
                        && (f.Value & NumericVoteDeviceOptionFlags.SuppressCaptionText) != 0);
                    APIMethodInvocationResult result = hub.Value.RequestOpenModalRangeVote((int)question.MinValue, (int)question.MaxValue, authType, suppressCaption ? string.Empty : voteActionName);
                    hub.Value.Handle = result != null && result.Result == APIMethodInvocationResultType.OK ? result.Handle : 0;
                }
            }
        }

        public void StopNumericVote()
        {
            CloseVotes();
        }

        public void CancelNumericVote()
        {
            CloseVotes();
        }

        private void CloseVotes()
        {
            lock (_hubs)
            {
                foreach (NumericVotingHub hub in _hubs.Values.Where(h => h.Handle != 0 && h.Subscribed))
                {
                    hub.CloseModalRangeVote(hub.Handle);
                    hub.Handle = 0;
                }
            }
        }

        public void ErrorNotification(ErrorNotificationInfo info) { }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName) { }

        public void Dispose()
        {
            _workflowManager?.Abort();
            HubEndpointListChanged(new List<SubscriptionEndpoint>());
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class TextVoteActionStandIn : ITextVoteActionStandIn
    {
        private readonly List<Question> _questions = new List<Question>();

        public int SubmitQuestion(Question q)
        {
            lock (_questions)
            {
                _questions.Add(q);
                return q.QuestionId = _questions.Count;
            }
        }

        // no hub serves text voting (018 hosts multichoicevoting and numericvoting): a text vote opens on none, so none closes
        public void StartTextVote(string voteActionName, string captionText, OptionalIdentityType identityType, Dictionary<string, TextVoteDeviceOptionFlags> perDeviceOverrideFlags) { }

        public void StopTextVote() { }

        public void CancelTextVote() { }
    }
}
