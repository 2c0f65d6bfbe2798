/*
 * Drives the services program and hub held by ServicesFixture through the add-in's data adapters,
 * from opening a vote to the responses the adapter hands back when the vote closes. Each test
 * first waits until the hub reports a licensed feature. It then builds either a bare proxy, relay
 * and adapter or a GlobalState on the fixture's server, and uses the fixture's base station to
 * press a keypad key. The Vote helper fixes the order of the calls: prepare, request open, wait
 * for the opened event, press until a response arrives, request stop, wait for the closed list.
 * One test stops and restarts the fixture's hub.
 */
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
        /// <summary>
        /// xUnit gives every test of this class the same fixture instance, so the hub the status
        /// test stops and restarts is also the hub later tests use.
        /// </summary>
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

            // A private aggregator keeps this test's relayed events apart from any other test's.
            var events = new EventAggregator();
            using (var proxy = new MultipleChoiceVoteActionServiceProxy(new PrismRelay(events), "MultipleChoiceVoteActionServiceClient"))
            {
                // the subscriptions of the proxy module (Talrelia.Modules.MultipleChoiceVoteActionServiceProxyModule)
                foreach (var topic in new[] { MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStarted, MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStopped,
                    MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteResponsesReceived })
                {
                    // The subscriber name has to match the module's name so the services send
                    // these topics as they would to the add-in.
                    proxy.Subscribe(topic, "MultipleChoiceVoteActionServiceProxyModule");
                }
                var container = new UnityContainer();
                // The adapter takes the monitor from this container, and the monitor is built on
                // the same aggregator and proxy as the adapter.
                container.RegisterInstance(new ServiceStatusMonitor(events, proxy, null, null));
                var adapter = new LiveServiceDataAdapter(container, events, null, proxy, null, null, null, null);
                var question = new MultipleChoiceQuestion { Text = "Lunch now?", MaxNumResponses = 1 };
                question.Choices.Add(new DiscreteChoice(1, "1", "Yes"));
                question.Choices.Add(new DiscreteChoice(1, "2", "No"));

                // Keypad serial 0xA1 comes back as the UID "0000A1", six hex digits padded with
                // zeros, and key "2" is the choice "No".
                Response response = Assert.Single(Vote(adapter, question, 0xA1, 5, "2"));
                Assert.Equal("0000A1", response.UID);
                Assert.Equal("2", response.Value);
                Assert.True(response.Valid);
            }
        }

        [Fact]
        public void AdaptersOfTheAddInStartRunAPollRoundAndALiveVote()
        {
            WaitForLicensedHub();
            using (var start = new GlobalState(_program.Server))
            {
                // The test listens on the aggregator from GlobalState's own container, the one its
                // modules publish on.
                var events = start.Container.Resolve<IEventAggregator>();
                int? round = null, stoppedRound = null;
                events.GetEvent<PollRoundStartedEvent>().Subscribe(id => round = id);
                events.GetEvent<PollRoundStoppedEvent>().Subscribe(id => stoppedRound = id);
                ServiceStatus status = null;
                // Connect has to raise this event before the status check, because status starts
                // as null.
                start.StatusMonitor.ServiceStatusChangedEvent += s => status = s;
                LiveServiceDataAdapter adapter = start.LiveAdapter;
                var question = new MultipleChoiceQuestion { Text = "Tea or coffee?", MaxNumResponses = 1, GUID = Guid.NewGuid() };
                question.Choices.Add(new DiscreteChoice(1, "1", "Tea"));
                question.Choices.Add(new DiscreteChoice(1, "2", "Coffee"));
                List<Response> closed = null;

                // the modules relay the services' callbacks on this thread's dispatcher, as on the host's UI thread
                Pump(() =>
                {
                    start.Connect();
                    Assert.Equal(ServiceStatus.ServiceStatusEnum.OK, status.OverallStatus);
                    Assert.True(adapter.NumAccessPoints > 0);
                    adapter.OpenPollRound();
                    Until(() => round != null);
                    // The vote runs inside the open poll round, so the round is recorded while the
                    // vote is still open.
                    closed = Vote(adapter, question, 0xB2, 7, "1");
                    adapter.ClosePollRound();
                    Until(() => stoppedRound != null);
                });

                Response response = Assert.Single(closed);
                Assert.Equal("0000B2", response.UID);
                Assert.Equal("1", response.Value);
                // Equal ids show that the round that closed is the one that was opened.
                Assert.Equal(round, stoppedRound);
            }
        }

        [Fact]
        public void AddInStartRunsAValueQuestionThroughTheNumericModuleAndEndsWithTheKeypadsValues()
        {
            WaitForLicensedHub();
            using (var start = new GlobalState(_program.Server))
            {
                // The key pressed, "4", lies inside 1 to 5, so the response is expected to be
                // marked valid.
                var question = new ValueQuestion { Text = "How many days?", Lowest = 1, Highest = 5, GUID = Guid.NewGuid() };
                List<Response> closed = null;

                Pump(() =>
                {
                    start.Connect();
                    closed = Vote(start.LiveAdapter, question, 0xC3, 9, "4");
                });

                Response response = Assert.Single(closed);
                Assert.Equal("0000C3", response.UID);
                Assert.Equal("4", response.Value);
                Assert.True(response.Valid);
            }
        }

        [Fact]
        public void AddInStartReportsTheFailureOfATextQuestionNoHubServesAndOfARangeTheHubRefuses()
        {
            WaitForLicensedHub();
            using (var start = new GlobalState(_program.Server))
            {
                LiveServiceDataAdapter adapter = start.LiveAdapter;
                var failed = new List<string>();
                // Every failure is collected here so the test can wait for each question's failure
                // separately.
                adapter.VoteFailed += failed.Add;

                Pump(() =>
                {
                    start.Connect();
                    // the hub's numeric voting takes no values below 0
                    foreach (Question question in new Question[] { new TextVoteQuestion { Text = "Any questions?" }, new ValueQuestion { Text = "Degrees?", Lowest = -5, Highest = 5 } })
                    {
                        // Both questions follow the same prepare-then-open order that Vote uses.
                        adapter.PrepareVote(question);
                        adapter.RequestOpenVote(question, OptionalIdentityType.Anonymous);
                        // Each question has to raise exactly one failure before the next one
                        // starts.
                        Until(() => failed.Count == 1);
                        // Clearing the list makes the second question's wait count only its own
                        // failure.
                        failed.Clear();
                    }
                });
            }
        }

        [Fact]
        public void StatusMonitorOfTheAddInStartLeavesOkWhenTheHubStopsAndReturnsWhenItComesUp()
        {
            WaitForLicensedHub();
            using (var start = new GlobalState(_program.Server))
            {
                ServiceStatus status = null;
                start.StatusMonitor.ServiceStatusChangedEvent += s => status = s;

                // the services hear of a lost hub at its next keep-alive, and try it again every ten seconds
                Pump(() =>
                {
                    start.Connect();
                    Assert.Equal(ServiceStatus.ServiceStatusEnum.OK, status.OverallStatus);
                    // Disposing the fixture's hub takes it away from the running services, and
                    // StartHub brings one back for the tests that come after.
                    _program.Hub.Dispose();
                    Until(() => status.OverallStatus == ServiceStatus.ServiceStatusEnum.NoHubs, 60);
                    _program.StartHub();
                    Until(() => status.OverallStatus == ServiceStatus.ServiceStatusEnum.OK, 60);
                });
            }
        }

        /// <summary>Opens the question's vote through the adapter, the keypad presses its key on the base station until the adapter hears it, and the vote stops.</summary>
        /// <returns>the responses the adapter ends the vote with</returns>
        private List<Response> Vote(LiveServiceDataAdapter adapter, Question question, int keypadSerial, int keypadId, string key)
        {
            // These flags are set by the adapter's events, and the Until loops below wait on them.
            bool opened = false, received = false;
            List<Response> closed = null;
            adapter.VoteOpened += () => opened = true;
            adapter.VoteResponseReceived += r => received = true;
            adapter.VoteClosed += r => closed = r;
            // PrepareVote comes before RequestOpenVote, in the same order as the other tests.
            adapter.PrepareVote(question);
            adapter.RequestOpenVote(question, OptionalIdentityType.Anonymous);
            Until(() => opened);
            Until(() =>
            {
                // The press is sent again on every check until the adapter reports a response, so
                // one press that gets lost does not stall the test.
                _program.Station.SendVote(keypadSerial, keypadId, 5, key);
                return received;
            });
            // The stop request is made only after a response has arrived, so the closed list holds
            // that keypad's answer.
            adapter.RequestStopVote(question);
            Until(() => closed != null);
            return closed;
        }

        private static void WaitForLicensedHub()
        {
            // A send-only proxy is enough here, because the loop only reads the service status.
            using (var vote = new MultipleChoiceVoteActionServiceSendOnlyProxy("MultipleChoiceVoteActionServiceClient"))
            {
                // The wait lasts until at least one hub lists a feature as licensed, which is the
                // point at which votes can be opened.
                Until(() => vote.GetServiceStatus().HubFeatureStatuses.Any(h => h.FeatureLicenced));
            }
        }
    }
}
