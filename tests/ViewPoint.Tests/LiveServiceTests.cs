using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Threading;
using APIInterfaces;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Talrelia.Data;
using Talrelia.Modules;
using Talrelia.Services;
using Talrelia.ViewPoint;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.DataServiceInterface;
using Xunit;
using Response = Talrelia.ViewPoint.Data.Response;

namespace ViewPoint.Tests
{
    /// <summary>
    /// The live adapter and the status monitor over the MultipleChoiceVoteAction contract on loopback: a minimal service
    /// of the contract in the test, the product's proxy (068) as the client.
    /// </summary>
    public class LiveServiceTests : IDisposable
    {
        private readonly MultipleChoiceVoteService _service = new MultipleChoiceVoteService();
        private readonly ServiceHost _host;
        private readonly MultipleChoiceVoteActionServiceProxy _proxy;
        private readonly EventAggregator _events = new EventAggregator();

        public LiveServiceTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string address = "net.tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _host = new ServiceHost(_service);
            _host.AddServiceEndpoint(typeof(IMultipleChoiceVoteActionSubscriptionService), new NetTcpBinding(SecurityMode.None), address + "/MultipleChoiceVoteActionService");
            _host.Open();

            // the subscriptions of the proxy module (058)
            _proxy = new MultipleChoiceVoteActionServiceProxy(new PrismRelay(_events), "MultipleChoiceVoteActionServiceClient", address);
            foreach (var topic in new[] { MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStarted, MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStopped,
                MultipleChoiceVoteActionServiceSubscriptionTopics.ServiceStatus, MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteResponsesReceived })
            {
                _proxy.Subscribe(topic, "MultipleChoiceVoteActionServiceProxyModule");
            }
        }

        public void Dispose()
        {
            _proxy.Dispose();
            _host.Abort();
        }

        [Fact]
        public void LiveAdapterOpensAndStopsAMultipleChoiceVoteAndHandsOnTheResponses()
        {
            var container = new UnityContainer();
            container.RegisterInstance(new ServiceStatusMonitor(_events, _proxy, null, null));
            var adapter = new LiveServiceDataAdapter(container, _events, null, _proxy, null, null, null, null);
            var question = new MultipleChoiceQuestion { Text = "Which colour?", MaxNumResponses = 1 };
            question.Choices.Add(new DiscreteChoice(1, "1", "Red"));
            question.Choices.Add(new DiscreteChoice(1, "2", "Green"));
            var opened = new ManualResetEventSlim();
            var received = new ManualResetEventSlim();
            List<Response> closed = null;
            var stopped = new ManualResetEventSlim();
            adapter.VoteOpened += opened.Set;
            adapter.VoteResponseReceived += r => received.Set();
            adapter.VoteClosed += r => { closed = r; stopped.Set(); };

            adapter.PrepareVote(question);
            adapter.RequestOpenVote(question, OptionalIdentityType.Anonymous);
            Assert.True(opened.Wait(5000));
            _service.Respond("keypad 7", "2");
            Assert.True(received.Wait(5000));
            adapter.RequestStopVote(question);
            Assert.True(stopped.Wait(5000));

            Assert.Equal("Which colour?", _service.StartedName);
            Assert.Equal(2, ((ChoiceQuestion)_service.Question).Choices.Count);
            Response response = Assert.Single(closed);
            Assert.Equal("keypad 7", response.UID);
            Assert.Equal("2", response.Value);
            Assert.True(response.Valid);
        }

        [Fact]
        public void StatusMonitorReportsTheHubClosing()
        {
            _service.Status = McStatus(HubFeatureAvailabilityState.Open);
            var numericStatus = new NumericVoteActionServiceStatus();
            var numericHub = new NumericVotingHubFeatureStatus("hub 1") { FeatureLicenced = true, HubFeatureAvailability = HubFeatureAvailabilityState.Open };
            numericHub.AccessPoints.Add(new NumericVotingHubFeatureStatus.AccessPointStatus { Identifier = "AP 1", TotalAttachedDevices = 3 });
            numericStatus.HubFeatureStatuses.Add(numericHub);
            var monitor = new ServiceStatusMonitor(_events, _proxy, StatusOnly<INumericVoteActionService>.Answering(numericStatus), null);
            var reported = new BlockingQueue<ServiceStatus>();
            monitor.ServiceStatusChangedEvent += reported.Add;

            _events.GetEvent<MeetingConnectedEvent>().Publish(new MeetingConnectedData());
            Assert.Equal(ServiceStatus.ServiceStatusEnum.OK, reported.Take().OverallStatus);
            _service.ChangeStatus(McStatus(HubFeatureAvailabilityState.Closed));
            Assert.Equal(ServiceStatus.ServiceStatusEnum.NoHubs, reported.Take().OverallStatus);
        }

        private static MultipleChoiceVoteActionServiceStatus McStatus(HubFeatureAvailabilityState state)
        {
            var hub = new MultipleChoiceVotingHubFeatureStatus("hub 1") { FeatureLicenced = true, HubFeatureAvailability = state };
            hub.AccessPoints.Add(new MultipleChoiceVotingHubFeatureStatus.AccessPointStatus { Identifier = "AP 1", Location = "", TotalAttachedDevices = 3 });
            var status = new MultipleChoiceVoteActionServiceStatus();
            status.HubFeatureStatuses.Add(hub);
            return status;
        }

        private class BlockingQueue<T>
        {
            private readonly System.Collections.Concurrent.BlockingCollection<T> _items = new System.Collections.Concurrent.BlockingCollection<T>();

            public void Add(T item)
            {
                _items.Add(item);
            }

            public T Take()
            {
                T item;
                Assert.True(_items.TryTake(out item, 5000));
                return item;
            }
        }
    }

    /// <summary>Publishes the service's callbacks as the proxy module (058) does, without its dispatcher hop (not in Mono).</summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class PrismRelay : IMultipleChoiceVoteActionServiceEvents
    {
        private readonly IEventAggregator _events;

        public PrismRelay(IEventAggregator events)
        {
            _events = events;
        }

        public void ServiceStatusChanged(MultipleChoiceVoteActionServiceStatus status) { _events.GetEvent<MultipleChoiceVoteActionServiceEnabledChangedEvent>().Publish(status); }
        public void MultipleChoiceVoteStarted(VoteAction action, Poll poll) { _events.GetEvent<MultipleChoiceVoteStartedEvent>().Publish(action); }
        public void MultipleChoiceVoteStopped(int actionId) { _events.GetEvent<MultipleChoiceVoteStoppedEvent>().Publish(actionId); }
        public void MultipleChoiceVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses)
        {
            _events.GetEvent<MultipleChoiceVoteResponseReceivedEvent>().Publish(new MultipleChoiceVoteResponseReceivedPayload { ActionID = actionId, Responses = voteResponses });
        }
        public void MultipleChoiceVoteCancelled(int actionId) { }
        public void MultipleChoiceVoteFailed(int actionId, MultipleChoiceVoteFailedReason reason) { }
        public void MultipleChoiceVoteActionNameUpdated(string voteActionName) { }
        public void MultipleChoiceVoteQuestionSubmitted(Talrelia.Data.Question question) { }
        public void MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags newStatus) { }
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName) { }
    }

    /// <summary>A minimal MultipleChoiceVoteAction service: one client, one vote at a time.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MultipleChoiceVoteService : IMultipleChoiceVoteActionSubscriptionService
    {
        private IMultipleChoiceVoteActionServiceEvents _client;
        private VoteAction _action;

        public Talrelia.Data.Question Question { get; private set; }
        public string StartedName { get; private set; }
        public MultipleChoiceVoteActionServiceStatus Status { get; set; }

        public void Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics topic, string subscriberName)
        {
            _client = OperationContext.Current.GetCallbackChannel<IMultipleChoiceVoteActionServiceEvents>();
        }

        public int SubmitQuestion(Talrelia.Data.Question q)
        {
            Question = q;
            return q.QuestionId = 41;
        }

        public void StartMultipleChoiceVote(string voteActionName, int questionId, int? pollRoundId, OptionalIdentityType requiredIdentityOption, Dictionary<string, MultiChoiceDeviceOptionFlags> perDeviceOverrideFlags)
        {
            StartedName = voteActionName;
            _action = new VoteAction { ActionId = 7, Question = Question };
            _client.MultipleChoiceVoteStarted(_action, null);
        }

        public void Respond(string deviceId, string value)
        {
            _client.MultipleChoiceVoteResponsesReceived(_action.ActionId, new List<VoteResponse> { new VoteResponse { DeviceId = deviceId, Value = value, IsValidResponse = true } });
        }

        public void StopMultipleChoiceVote()
        {
            _client.MultipleChoiceVoteStopped(_action.ActionId);
        }

        public void ChangeStatus(MultipleChoiceVoteActionServiceStatus status)
        {
            _client.ServiceStatusChanged(Status = status);
        }

        public MultipleChoiceVoteActionServiceStatus GetServiceStatus() { return Status; }
        public bool AmISubscribed() { return _client != null; }
        public void UnsubscribeFromAllTopics() { _client = null; }
        public VoteAction GetCurrentMultipleChoiceVoteAction() { throw new NotSupportedException(); }
        public Talrelia.Data.Question GetCurrentMultipleChoiceVoteQuestion() { throw new NotSupportedException(); }
        public MultipleChoiceVoteQuestionStatusFlags GetCurrentMultipleChoiceVoteQuestionStatus() { throw new NotSupportedException(); }
        public void StartSimulatedMultipleChoiceVote(uint handle, uint respondTimeWait, uint respondTimeMax, int questionId) { throw new NotSupportedException(); }
        public void CancelMultipleChoiceVote() { throw new NotSupportedException(); }
        public void UpdateMultipleChoiceVoteActionName(string actionName) { throw new NotSupportedException(); }
        public int SubmitPollRound(PollRound p) { throw new NotSupportedException(); }
        public Talrelia.Data.Question GetQuestion(int questionId) { throw new NotSupportedException(); }
        public List<ChoiceSet> GetChoiceSetsForQuestion(int questionId) { throw new NotSupportedException(); }
        public ServiceInitialisationStatus GetServiceInitialisationStatus() { throw new NotSupportedException(); }
        public Version GetServiceVersion() { throw new NotSupportedException(); }
        public void SubscribeToOtherServices() { throw new NotSupportedException(); }
        public void UnsubscribeAll() { throw new NotSupportedException(); }
        public void OpenService() { throw new NotSupportedException(); }
        public void CloseService() { throw new NotSupportedException(); }
    }

    /// <summary>An object of interface T whose GetServiceStatus answers the given status.</summary>
    public class StatusOnly<T> : RealProxy
    {
        private readonly object _status;

        private StatusOnly(object status) : base(typeof(T))
        {
            _status = status;
        }

        public static T Answering(object status)
        {
            return (T)new StatusOnly<T>(status).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            if (call.MethodName != "GetServiceStatus") throw new NotSupportedException(call.MethodName);
            return new ReturnMessage(_status, null, 0, call.LogicalCallContext, call);
        }
    }
}
