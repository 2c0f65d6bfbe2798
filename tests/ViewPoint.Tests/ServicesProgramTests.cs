using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using APIInterfaces;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Talrelia.Modules;
using Talrelia.Services;
using Talrelia.ViewPoint;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.DataServiceInterface;
using Services.Tests;
using Xunit;
using static Services.Tests.ServicesFixture;
using Response = Talrelia.ViewPoint.Data.Response;

// Mono's System.Configuration is not thread-safe: test classes reading the configuration at once (the hub's settings, the
// fixtures' client endpoints) fail now and then, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ViewPoint.Tests
{
    public class ServicesProgramTests : IClassFixture<ServicesFixture>
    {
        private readonly ServicesFixture _program;

        public ServicesProgramTests(ServicesFixture program)
        {
            _program = program;
        }

        [Fact]
        public void LiveAdapterOpensAndStopsAMultipleChoiceVoteAndHandsOnTheResponses()
        {
            // the services program has subscribed to the hub and heard its licensed receiver
            WaitForLicensedHub();

            var events = new EventAggregator();
            using (var sessions = new SessionManagerServiceSendOnlyProxy("SessionManagerServiceClient"))
            using (var proxy = new MultipleChoiceVoteActionServiceProxy(new PrismRelay(events), "MultipleChoiceVoteActionServiceClient"))
            {
                sessions.StartSession(1);
                // the subscriptions of the proxy module (058)
                foreach (var topic in new[] { MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStarted, MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStopped,
                    MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteResponsesReceived })
                {
                    proxy.Subscribe(topic, "MultipleChoiceVoteActionServiceProxyModule");
                }
                var container = new UnityContainer();
                container.RegisterInstance(new ServiceStatusMonitor(events, proxy, null, null));
                var adapter = new LiveServiceDataAdapter(container, events, null, proxy, null, null, null, null);
                var question = new MultipleChoiceQuestion { Text = "Lunch now?", MaxNumResponses = 1 };
                question.Choices.Add(new DiscreteChoice(1, "1", "Yes"));
                question.Choices.Add(new DiscreteChoice(1, "2", "No"));
                var opened = new ManualResetEventSlim();
                var received = new ManualResetEventSlim();
                List<Response> closed = null;
                var stopped = new ManualResetEventSlim();
                adapter.VoteOpened += opened.Set;
                adapter.VoteResponseReceived += r => received.Set();
                adapter.VoteClosed += r => { closed = r; stopped.Set(); };

                adapter.PrepareVote(question);
                adapter.RequestOpenVote(question, OptionalIdentityType.None);
                Assert.True(opened.Wait(10000));

                // keypad 5 presses 2 on the base station
                for (int i = 0; !received.Wait(50); i++)
                {
                    Assert.True(i < 200);
                    _program.Station.SendVote(0xA1, 5, 5, "2");
                }
                adapter.RequestStopVote(question);
                Assert.True(stopped.Wait(10000));

                Response response = Assert.Single(closed);
                Assert.Equal("0000A1", response.UID);
                Assert.Equal("2", response.Value);
                Assert.True(response.Valid);
            }
        }

        [Fact]
        public void AdaptersOfTheAddInStartRunAPollRoundAndALiveVote()
        {
            WaitForLicensedHub();
            using (var sessions = new SessionManagerServiceSendOnlyProxy("SessionManagerServiceClient"))
            using (var start = new GlobalState(_program.Server))
            {
                sessions.StartSession(2);
                var events = start.Container.Resolve<IEventAggregator>();
                int? round = null, stoppedRound = null;
                events.GetEvent<PollRoundStartedEvent>().Subscribe(id => round = id);
                events.GetEvent<PollRoundStoppedEvent>().Subscribe(id => stoppedRound = id);
                ServiceStatus status = null;
                start.StatusMonitor.ServiceStatusChangedEvent += s => status = s;
                LiveServiceDataAdapter adapter = start.LiveAdapter;
                var question = new MultipleChoiceQuestion { Text = "Tea or coffee?", MaxNumResponses = 1, GUID = Guid.NewGuid() };
                question.Choices.Add(new DiscreteChoice(1, "1", "Tea"));
                question.Choices.Add(new DiscreteChoice(1, "2", "Coffee"));
                bool opened = false, received = false;
                List<Response> closed = null;
                adapter.VoteOpened += () => opened = true;
                adapter.VoteResponseReceived += r => received = true;
                adapter.VoteClosed += r => closed = r;

                // the modules relay the services' callbacks on this thread's dispatcher, as on the host's UI thread
                Pump(() =>
                {
                    start.Connect();
                    Assert.Equal(ServiceStatus.ServiceStatusEnum.OK, status.OverallStatus);
                    Assert.True(adapter.NumAccessPoints > 0);
                    adapter.OpenPollRound();
                    Until(() => round != null);
                    adapter.PrepareVote(question);
                    adapter.RequestOpenVote(question, OptionalIdentityType.Anonymous);
                    Until(() => opened);
                    // keypad 7 presses 1 on the base station
                    for (int i = 0; !received; i++)
                    {
                        Assert.True(i < 200);
                        _program.Station.SendVote(0xB2, 7, 5, "1");
                        Thread.Sleep(50);
                    }
                    adapter.RequestStopVote(question);
                    Until(() => closed != null);
                    adapter.ClosePollRound();
                    Until(() => stoppedRound != null);
                });

                Response response = Assert.Single(closed);
                Assert.Equal("0000B2", response.UID);
                Assert.Equal("1", response.Value);
                Assert.Equal(round, stoppedRound);
            }
        }

        private static void WaitForLicensedHub()
        {
            using (var vote = new MultipleChoiceVoteActionServiceSendOnlyProxy("MultipleChoiceVoteActionServiceClient"))
            {
                Until(() => vote.GetServiceStatus().HubFeatureStatuses.Any(h => h.FeatureLicenced));
            }
        }
    }
}
