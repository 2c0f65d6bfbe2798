// Stand-in: the NumericVoteAction and TextVoteAction servers (held only as contracts, Talrelia.Services.NumericVoteActionServiceContracts and Talrelia.Services.TextVoteActionServiceContracts, and proxies, Talrelia.Services.NumericVoteActionServiceProxy and Talrelia.Services.TextVoteActionServiceProxy), with the
// operations ViewPoint calls (Talrelia.ViewPoint.DataServiceInterface's ServiceStatusMonitor and LiveServiceDataAdapter) and their proxy modules' subscriptions. The numeric one
// follows the hubs the WorkflowManager hands out, as MultipleChoiceVoteAction (Talrelia.Services.MultipleChoiceVoteActionService) does, builds its status and runs its range votes through
// each hub's numericvoting service, and tells its subscribers of both; no hub serves text voting, so the text one keeps its questions and
// fails each text vote.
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
    // named as the real contracts that declare these operations, so the proxies' messages match; the callbacks are named after the
    // subscription contract, which alone names them (Mono takes them from the first contract that does)
    [ServiceContract(Name = "INumericVoteActionService", Namespace = "http://www.vendor.example/2010/07")]
    public interface INumericVoteActionStandIn
    {
        [OperationContract] NumericVoteActionServiceStatus GetServiceStatus();
        [OperationContract] int SubmitQuestion(Question question);
        [OperationContract(IsOneWay = true)] void StartNumericVote(string voteActionName, int questionId, int? currentPollRoundId, OptionalIdentityType authType, Dictionary<string, NumericVoteDeviceOptionFlags> perDeviceOverrideFlags);
        [OperationContract(IsOneWay = true)] void StopNumericVote();
        [OperationContract(IsOneWay = true)] void CancelNumericVote();
    }

    [ServiceContract(Name = "INumericVoteActionSubscriptionService", Namespace = "http://www.vendor.example/2010/07", CallbackContract = typeof(INumericVoteActionServiceEvents))]
    public interface INumericVoteActionSubscriptionStandIn : INumericVoteActionStandIn, Talrelia.Services.ISubscriptionService
    {
        [OperationContract(IsOneWay = true)] void Subscribe(NumericVoteActionServiceSubscriptionTopics topic, string subscriberName);
    }

    [ServiceContract(Name = "ITextVoteActionService", Namespace = "http://www.contracts.example/2010/07")]
    public interface ITextVoteActionStandIn
    {
        [OperationContract] int SubmitQuestion(Question q);
        [OperationContract(IsOneWay = true)] void StartTextVote(string voteActionName, string captionText, OptionalIdentityType identityType, Dictionary<string, TextVoteDeviceOptionFlags> perDeviceOverrideFlags);
        [OperationContract(IsOneWay = true)] void StopTextVote();
        [OperationContract(IsOneWay = true)] void CancelTextVote();
    }

    [ServiceContract(Name = "ITextVoteActionSubscriptionService", Namespace = "http://www.contracts.example/2010/07", CallbackContract = typeof(ITextVoteActionServiceEvents))]
    public interface ITextVoteActionSubscriptionStandIn : ITextVoteActionStandIn, Talrelia.Services.ISubscriptionService
    {
        [OperationContract(IsOneWay = true)] void Subscribe(TextVoteActionServiceSubscriptionTopics topic, string subscriberName);
    }

    /// <summary>A hub's numericvoting service, with what it last told of its feature and access points.</summary>
    public class NumericVotingHub : SubscriptionServiceProxyBase<INumericVotingSubscriptionService>
    {
        public FeatureStatus Feature;
        public List<AccessPoint> AccessPoints;
        public uint Handle;

        public NumericVotingHub(string hubUid, ISubscriptionEvent owner, Binding binding, EndpointAddress address)
            : base(hubUid, "NumericVoteActionService", owner, new List<string> { typeof(FeatureStatusEvent).FullName, typeof(AccessPointListUpdateEvent).FullName,
                typeof(SingleResultsEvent).FullName }, binding, address, false)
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
    public class NumericVoteActionStandIn : SubscriptionStandIn<INumericVoteActionServiceEvents>, INumericVoteActionSubscriptionStandIn, IWorkflowManagerServiceEvents,
        ISubscriptionEvent, IDisposable
    {
        private readonly Dictionary<string, NumericVotingHub> _hubs = new Dictionary<string, NumericVotingHub>();
        private readonly Dictionary<int, ValueQuestion> _questions = new Dictionary<int, ValueQuestion>();
        private WorkflowManagerServiceProxy _workflowManager;
        // the running vote, guarded with the hubs
        private VoteAction _action;
        private Poll _poll;
        private int _lastActionId;

        public void Subscribe(NumericVoteActionServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }

        /// <summary>Follows the hubs of the WorkflowManager at the configured endpoint.</summary>
        public override void SubscribeToOtherServices()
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
                PublishStatus();
            }
        }

        /// <summary>A hub's feature, access points or lost subscription change the status; its results are the running vote's responses.</summary>
        public void OnEvent(EventBase payload)
        {
            lock (_hubs)
            {
                NumericVotingHub hub;
                if (payload.EndpointUID == null || !_hubs.TryGetValue(payload.EndpointUID, out hub))
                {
                    return;
                }
                var results = payload as SingleResultsEvent;
                if (results != null)
                {
                    if (_action != null && hub.Handle != 0 && results.Handle == hub.Handle)
                    {
                        List<VoteResponse> responses = results.Results.Select(r => new VoteResponse { ActionId = _action.ActionId, PollId = _poll.PollId, DeviceId = r.UID,
                            Value = r.Value.ToString(), IsValidResponse = r.Value != -1, ResponseDelay = (int)r.VoteTimer, TimeCreated = DateTime.Now }).ToList();
                        int actionId = _action.ActionId;
                        Subscribers.Publish(NumericVoteActionServiceSubscriptionTopics.NumericVoteResponsesReceived, c => c.NumericVoteResponsesReceived(actionId, responses));
                    }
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
                else if (!(payload is FaultedEvent))
                {
                    return;
                }
                PublishStatus();
            }
        }

        private void PublishStatus()
        {
            NumericVoteActionServiceStatus status = GetServiceStatus();
            Subscribers.Publish(NumericVoteActionServiceSubscriptionTopics.ServiceStatusChanged, c => c.ServiceStatusChanged(status));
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

        /// <summary>
        /// Opens the question's range on each hub whose numeric voting is licensed and open: the vote starts if one opened it, else it fails.
        /// A vote still running is cancelled first.
        /// </summary>
        public void StartNumericVote(string voteActionName, int questionId, int? currentPollRoundId, OptionalIdentityType authType, Dictionary<string, NumericVoteDeviceOptionFlags> perDeviceOverrideFlags)
        {
            ValueQuestion question;
            lock (_questions)
            {
                _questions.TryGetValue(questionId, out question);
            }
            lock (_hubs)
            {
                if (_action != null)
                {
                    CancelNumericVote();
                }
                if (question == null)
                {
                    Subscribers.Publish(NumericVoteActionServiceSubscriptionTopics.NumericVoteFailed, c => c.NumericVoteFailed(0, NumericVoteFailedReason.Invalid));
                    return;
                }
                var refused = new List<APIMethodInvocationResultType>();
                foreach (KeyValuePair<string, NumericVotingHub> hub in _hubs.Where(h => h.Value.Subscribed && h.Value.Feature != null && h.Value.Feature.Licenced && h.Value.Feature.Open))
                {
                    // the overrides are keyed by a kind of hub its id names ("Connectors")
                    bool suppressCaption = perDeviceOverrideFlags != null && perDeviceOverrideFlags.Any(f => hub.Key.ToLower().Contains(f.Key.ToLower())
                        && (f.Value & NumericVoteDeviceOptionFlags.SuppressCaptionText) != 0);
                    APIMethodInvocationResult result = null;
                    try
                    {
                        result = hub.Value.RequestOpenModalRangeVote((int)question.MinValue, (int)question.MaxValue, authType, suppressCaption ? string.Empty : voteActionName);
                    }
                    catch (Exception e) when (e is CommunicationException || e is TimeoutException)
                    {
                        // the hub has gone: it refused
                    }
                    hub.Value.Handle = result != null && result.Result == APIMethodInvocationResultType.OK ? result.Handle : 0;
                    if (hub.Value.Handle == 0)
                    {
                        refused.Add(result == null ? APIMethodInvocationResultType.Error : result.Result);
                    }
                }
                if (_hubs.Values.All(h => h.Handle == 0))
                {
                    // no hub to ask, none licensed, each refused the range, or none open or able
                    NumericVoteFailedReason reason = !_hubs.Values.Any(h => h.Subscribed) ? NumericVoteFailedReason.NotSupported
                        : !_hubs.Values.Any(h => h.Subscribed && h.Feature != null && h.Feature.Licenced) ? NumericVoteFailedReason.Unlicensed
                        : refused.Count > 0 && refused.All(r => r == APIMethodInvocationResultType.ParameterInvalid) ? NumericVoteFailedReason.Invalid : NumericVoteFailedReason.DeviceError;
                    Subscribers.Publish(NumericVoteActionServiceSubscriptionTopics.NumericVoteFailed, c => c.NumericVoteFailed(0, reason));
                    return;
                }
                _action = new VoteAction { ActionId = ++_lastActionId, Name = voteActionName, Description = question.Name, ApplicationId = "NumericVoteActionService",
                    IsStarted = true, Question = question };
                _poll = new Poll { PollId = _action.ActionId, ActionId = _action.ActionId, PollRoundId = currentPollRoundId, TimeOpened = DateTime.Now };
                VoteAction action = _action;
                Poll poll = _poll;
                Subscribers.Publish(NumericVoteActionServiceSubscriptionTopics.NumericVoteStarted, c => c.NumericVoteStarted(action, poll));
            }
        }

        public void StopNumericVote()
        {
            EndVote(id => Subscribers.Publish(NumericVoteActionServiceSubscriptionTopics.NumericVoteStopped, c => c.NumericVoteStopped(id)));
        }

        // the topics name no cancel: a cancelled vote is told to the subscribers of stopped votes
        public void CancelNumericVote()
        {
            EndVote(id => Subscribers.Publish(NumericVoteActionServiceSubscriptionTopics.NumericVoteStopped, c => c.NumericVoteCancelled(id)));
        }

        /// <summary>Closes the running vote on its hubs and tells of its end.</summary>
        private void EndVote(Action<int> tell)
        {
            lock (_hubs)
            {
                foreach (NumericVotingHub hub in _hubs.Values.Where(h => h.Handle != 0))
                {
                    if (hub.Subscribed)
                    {
                        hub.CloseModalRangeVote(hub.Handle);
                    }
                    hub.Handle = 0;
                }
                if (_action != null)
                {
                    tell(_action.ActionId);
                    _action = null;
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
    public class TextVoteActionStandIn : SubscriptionStandIn<ITextVoteActionServiceEvents>, ITextVoteActionSubscriptionStandIn
    {
        private readonly List<Question> _questions = new List<Question>();

        public void Subscribe(TextVoteActionServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }

        public int SubmitQuestion(Question q)
        {
            lock (_questions)
            {
                _questions.Add(q);
                return q.QuestionId = _questions.Count;
            }
        }

        // no hub serves text voting (Talrelia.TalreliaHub hosts multichoicevoting and numericvoting): a text vote opens on none and fails with no action, so none closes
        public void StartTextVote(string voteActionName, string captionText, OptionalIdentityType identityType, Dictionary<string, TextVoteDeviceOptionFlags> perDeviceOverrideFlags)
        {
            Subscribers.Publish(TextVoteActionServiceSubscriptionTopics.TextVoteFailed, c => c.TextVoteFailed(0));
        }

        public void StopTextVote() { }

        public void CancelTextVote() { }
    }
}
