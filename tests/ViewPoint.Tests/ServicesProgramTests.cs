using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using APIInterfaces;
using ClickController;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Talrelia.Services;
using Talrelia.TalreliaHub;
using Talrelia.ViewPoint;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.DataServiceInterface;
using TalreliaServicesHost;
using TalreliaServicesStandIn;
using Services.Tests;
using Xunit;
using Response = Talrelia.ViewPoint.Data.Response;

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
            // the hub has reported its receiver's licence (its first receiver probe, a few seconds after start), which would overwrite a state set before
            using (var vote = new MultipleChoiceVoteActionServiceSendOnlyProxy("MultipleChoiceVoteActionServiceClient"))
            {
                for (int i = 0; !vote.GetServiceStatus().HubFeatureStatuses.Any(h => h.LicensedDeviceLimit != null); i++)
                {
                    Assert.True(i < 200);
                    Thread.Sleep(50);
                }
            }
            // Behind the receiver licence check: test code sets the licensed state a licensed receiver reports
            var hosts = (List<ServiceHost>)Field(typeof(Hub), "_hosts").GetValue(_program.Hub);
            object votingService = hosts.Select(h => h.SingletonInstance).Single(s => s.GetType().Name == "MultiChoiceVotingService");
            object controller = Field(votingService.GetType(), "_controller").GetValue(votingService);
            var status = (FeatureStatus)Field(controller.GetType(), "_featureStatus").GetValue(controller);
            status.Licenced = true;
            status.LicensedDeviceLimit = 10;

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

                // keypad 5 presses 2, as the receiver reports it
                object clickController = Field(typeof(Hub), "_clickController").GetValue(_program.Hub);
                var keypads = (Delegate)Field(clickController.GetType(), "KeypadDataReceived").GetValue(clickController);
                var press = new List<TalreliaClickKeypad> { new TalreliaClickKeypad { SerialNumber = "A1B2C3", KeypadId = 5, Response = "2" } };
                for (int i = 0; !received.Wait(50); i++)
                {
                    Assert.True(i < 200);
                    keypads.DynamicInvoke(clickController, new EventArgs<List<TalreliaClickKeypad>>(press));
                }
                adapter.RequestStopVote(question);
                Assert.True(stopped.Wait(10000));

                Response response = Assert.Single(closed);
                Assert.Equal("A1B2C3", response.UID);
                Assert.Equal("2", response.Value);
                Assert.True(response.Valid);
            }
        }

        private static FieldInfo Field(Type type, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }
    }
}
