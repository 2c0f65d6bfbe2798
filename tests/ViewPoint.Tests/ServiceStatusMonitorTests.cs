/*
 * Hosts a minimal multiple-choice vote service over net.tcp on loopback and connects the real
 * proxy to it. A relay republishes the proxy's callbacks on an event aggregator. The test checks
 * that ServiceStatusMonitor reports OK when a meeting connects, then NoHubs once the hub's feature
 * closes. The numeric vote service is a RealProxy that answers only GetServiceStatus, with an
 * open, licensed hub. A status change travels from ChangeStatus over the callback channel to
 * PrismRelay, onto the aggregator, and out through the monitor's ServiceStatusChangedEvent. xUnit
 * builds a new host and proxy for each test and disposes them afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using APIInterfaces;
using Microsoft.Practices.Composite.Events;
using Talrelia.Data;
using Talrelia.Modules;
using Talrelia.Services;
using Talrelia.ViewPoint;
using Xunit;

namespace ViewPoint.Tests
{
    /// <summary>
    /// The status monitor over the MultipleChoiceVoteAction contract on loopback: a minimal service of the contract in the
    /// test (the services program changes a hub's status only on the hub's base station events), the proxy (Talrelia.Services.MultipleChoiceVoteActionServiceProxy) as client.
    /// </summary>
    public class ServiceStatusMonitorTests : IDisposable
    {
        /// <summary>
        /// A single instance is handed to ServiceHost, which requires the
        /// InstanceContextMode.Single set on the class, so the test can change its status directly.
        /// </summary>
        private readonly MultipleChoiceVoteService _service = new MultipleChoiceVoteService();
        private readonly ServiceHost _host;
        private readonly MultipleChoiceVoteActionServiceProxy _proxy;
        private readonly EventAggregator _events = new EventAggregator();

        public ServiceStatusMonitorTests()
        {
            // Binding port 0 briefly makes the system pick a free port. That port is read and
            // released before the host claims it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string address = "net.tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _host = new ServiceHost(_service);
            // The base address has no trailing slash, so the endpoint path supplies one.
            _host.AddServiceEndpoint(typeof(IMultipleChoiceVoteActionSubscriptionService), new NetTcpBinding(SecurityMode.None), address + "/MultipleChoiceVoteActionService");
            _host.Open();

            // as the proxy module (Talrelia.Modules.MultipleChoiceVoteActionServiceProxyModule) subscribes
            _proxy = new MultipleChoiceVoteActionServiceProxy(new PrismRelay(_events), "MultipleChoiceVoteActionServiceClient", address);
            // This call reaches MultipleChoiceVoteService.Subscribe, which stores the callback
            // channel that ChangeStatus needs later.
            _proxy.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.ServiceStatus, "MultipleChoiceVoteActionServiceProxyModule");
        }

        public void Dispose()
        {
            _proxy.Dispose();
            _host.Abort();
        }

        [Fact]
        public void StatusMonitorReportsTheHubClosing()
        {
            // GetServiceStatus answers from this value, so the monitor's first look sees the hub
            // open.
            _service.Status = McStatus(HubFeatureAvailabilityState.Open);
            var numericStatus = new NumericVoteActionServiceStatus();
            var numericHub = new NumericVotingHubFeatureStatus("hub 1") { FeatureLicenced = true, HubFeatureAvailability = HubFeatureAvailabilityState.Open };
            numericHub.AccessPoints.Add(new NumericVotingHubFeatureStatus.AccessPointStatus { Identifier = "AP 1", TotalAttachedDevices = 3 });
            numericStatus.HubFeatureStatuses.Add(numericHub);
            var monitor = new ServiceStatusMonitor(_events, _proxy, StatusOnly<INumericVoteActionService>.Answering(numericStatus), null);
            var reported = new BlockingCollection<ServiceStatus>();
            // Callbacks are not marshalled to a synchronization context, so reports can arrive on
            // other threads; the blocking collection lets the test wait for them.
            monitor.ServiceStatusChangedEvent += reported.Add;

            // Publishing the meeting connection prompts the first report. With both hubs open and
            // licensed, that report is OK.
            _events.GetEvent<MeetingConnectedEvent>().Publish(new MeetingConnectedData());
            Assert.Equal(ServiceStatus.ServiceStatusEnum.OK, Next(reported).OverallStatus);
            // With the multiple-choice hub closed, the monitor reports NoHubs even though the
            // numeric hub stays open.
            _service.ChangeStatus(McStatus(HubFeatureAvailabilityState.Closed));
            Assert.Equal(ServiceStatus.ServiceStatusEnum.NoHubs, Next(reported).OverallStatus);
        }

        private static MultipleChoiceVoteActionServiceStatus McStatus(HubFeatureAvailabilityState state)
        {
            var hub = new MultipleChoiceVotingHubFeatureStatus("hub 1") { FeatureLicenced = true, HubFeatureAvailability = state };
            hub.AccessPoints.Add(new MultipleChoiceVotingHubFeatureStatus.AccessPointStatus { Identifier = "AP 1", Location = "", TotalAttachedDevices = 3 });
            var status = new MultipleChoiceVoteActionServiceStatus();
            status.HubFeatureStatuses.Add(hub);
            return status;
        }

        private static ServiceStatus Next(BlockingCollection<ServiceStatus> reported)
        {
            ServiceStatus status;
            // Waits up to 5 seconds and fails the test if no report arrives.
            Assert.True(reported.TryTake(out status, 5000));
            return status;
        }
    }

    /// <summary>Publishes the service's callbacks as the proxy module (Talrelia.Modules.MultipleChoiceVoteActionServiceProxyModule) does, without its dispatcher hop (not in Mono).</summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class PrismRelay : IMultipleChoiceVoteActionServiceEvents
    {
        private readonly IEventAggregator _events;

        public PrismRelay(IEventAggregator events)
        {
            _events = events;
        }

        /// <summary>
        /// This is the only callback that ChangeStatus triggers, and the event it publishes is how
        /// status changes reach the monitor.
        /// </summary>
        public void ServiceStatusChanged(MultipleChoiceVoteActionServiceStatus status) { _events.GetEvent<MultipleChoiceVoteActionServiceEnabledChangedEvent>().Publish(status); }
        public void MultipleChoiceVoteStarted(VoteAction action, Poll poll) { _events.GetEvent<MultipleChoiceVoteStartedEvent>().Publish(action); }
        public void MultipleChoiceVoteStopped(int actionId) { _events.GetEvent<MultipleChoiceVoteStoppedEvent>().Publish(actionId); }
        public void MultipleChoiceVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses)
        {
            _events.GetEvent<MultipleChoiceVoteResponseReceivedEvent>().Publish(new MultipleChoiceVoteResponseReceivedPayload { ActionID = actionId, Responses = voteResponses });
        }
        /// <summary>
        /// These callbacks publish nothing; the test raises none of them.
        /// </summary>
        public void MultipleChoiceVoteCancelled(int actionId) { }
        public void MultipleChoiceVoteFailed(int actionId, MultipleChoiceVoteFailedReason reason) { }
        public void MultipleChoiceVoteActionNameUpdated(string voteActionName) { }
        public void MultipleChoiceVoteQuestionSubmitted(Talrelia.Data.Question question) { }
        public void MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags newStatus) { }
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName) { }
    }

    /// <summary>A minimal MultipleChoiceVoteAction service: its status, to one client.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MultipleChoiceVoteService : IMultipleChoiceVoteActionSubscriptionService
    {
        /// <summary>
        /// The callback channel of the last subscriber. It is null until Subscribe runs and is
        /// cleared by UnsubscribeFromAllTopics.
        /// </summary>
        private IMultipleChoiceVoteActionServiceEvents _client;

        public MultipleChoiceVoteActionServiceStatus Status { get; set; }

        public void Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics topic, string subscriberName)
        {
            _client = OperationContext.Current.GetCallbackChannel<IMultipleChoiceVoteActionServiceEvents>();
        }

        public void ChangeStatus(MultipleChoiceVoteActionServiceStatus status)
        {
            // Stores the status before sending it, so a later GetServiceStatus agrees with the
            // callback. It needs a prior Subscribe, because it calls the stored channel without a
            // null check.
            _client.ServiceStatusChanged(Status = status);
        }

        public MultipleChoiceVoteActionServiceStatus GetServiceStatus() { return Status; }
        public bool AmISubscribed() { return _client != null; }
        public void UnsubscribeFromAllTopics() { _client = null; }
        /// <summary>
        /// Operations the test never uses throw NotSupportedException, so any unexpected call fails
        /// loudly.
        /// </summary>
        public int SubmitQuestion(Talrelia.Data.Question q) { throw new NotSupportedException(); }
        public void StartMultipleChoiceVote(string voteActionName, int questionId, int? pollRoundId, OptionalIdentityType requiredIdentityOption, Dictionary<string, MultiChoiceDeviceOptionFlags> perDeviceOverrideFlags) { throw new NotSupportedException(); }
        public void StopMultipleChoiceVote() { throw new NotSupportedException(); }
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

        /// <summary>
        /// RealProxy can build a transparent proxy for an interface, so T is expected to be an
        /// interface, as INumericVoteActionService is here.
        /// </summary>
        public static T Answering(object status)
        {
            return (T)new StatusOnly<T>(status).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // Any method other than GetServiceStatus throws, and the exception message names that
            // method.
            if (call.MethodName != "GetServiceStatus") throw new NotSupportedException(call.MethodName);
            // Returns the stored status with no out arguments, and carries the caller's logical
            // call context through.
            return new ReturnMessage(_status, null, 0, call.LogicalCallContext, call);
        }
    }
}
