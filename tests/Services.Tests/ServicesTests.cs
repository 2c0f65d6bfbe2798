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
using SubscriptionServices;
using Talrelia.Data;
using Talrelia.Services;
using Talrelia.TalreliaHub;
using TalreliaServicesHost;
using TalreliaServicesStandIn;
using Xunit;

namespace Services.Tests
{
    public partial class ServicesTests : IClassFixture<ServicesFixture>
    {
        private readonly ServicesFixture _fixture;

        public ServicesTests(ServicesFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void WorkflowManagerHandsTheHubItFoundToItsClients()
        {
            using (var workflowManager = new WorkflowManagerSendOnlyProxy("WorkflowManagerServiceClient"))
            {
                SubscriptionEndpoint hub = Assert.Single(workflowManager.GetHubEndpointList());
                Assert.Equal(_fixture.HubAddress, hub.Address);
                Assert.Equal(EndpointDetectionState.Detected, hub.DetectionState);
            }
        }

        [Fact]
        public void IdentifiedVotesListThePeopleOfTheCurrentSession()
        {
            var people = new List<Person>
            {
                new Person { FirstName = "Ann", LastName = "Ash" },
                new Person { FirstName = "Bob", LastName = "Birch" }
            };
            people[0].Identities.Add(new HandsetIndexIdentity { HandsetIndex = 1, IsActive = true });
            people[1].Identities.Add(new HandsetIndexIdentity { HandsetIndex = 2, IsActive = true });
            using (var registration = new PersonRegistrationServiceSendOnlyProxy("PersonRegistrationServiceClient"))
            using (var sessions = new SessionManagerServiceSendOnlyProxy("SessionManagerServiceClient"))
            using (var identifiedVotes = new IdentifiedVoteServiceSendOnlyProxy("IdentifiedVoteServiceClient"))
            {
                registration.UpdatePeople(people);
                sessions.StartSession(1);
                Until(() =>
                {
                    // a new session gives a new, not yet started vote action
                    IdentifiedVotesOfQuestion current = identifiedVotes.GetAllCurrentIdentifiedVotes();
                    return current.VoteAction != null && current.VoteAction.ActionId == 0 && current.VoteActionStatus == VoteActionStatusFlags.ReadyToStart
                        && current.IdentifiedVotes.Any(v => v.FirstName == "Ann" && v.HandsetIndexId == 1) && current.IdentifiedVotes.Any(v => v.LastName == "Birch" && v.HandsetIndexId == 2);
                });
            }
        }

        [Fact]
        public void MultipleChoiceVoteRunsOnTheHubAndItsResponsesAreSaved()
        {
            using (var sessions = new SessionManagerServiceSendOnlyProxy("SessionManagerServiceClient"))
            using (var vote = new MultipleChoiceVoteActionServiceSendOnlyProxy("MultipleChoiceVoteActionServiceClient"))
            using (var database = new DatabaseAccessServiceProxy("DatabaseAccessServiceClient"))
            {
                LicenseHubReceiver(vote.GetServiceStatus);
                sessions.StartSession(2);
                var question = new ChoiceQuestion { Name = "Lunch now?", MaxChoices = 1 };
                question.Choices.Add(new ChoiceSet { Text = "Yes" });
                question.Choices.Add(new ChoiceSet { Text = "No" });
                vote.StartMultipleChoiceVote("Lunch", vote.SubmitQuestion(question), null, OptionalIdentityType.None, null);

                // keypad 5 presses 2, as the receiver reports it
                object clickController = Field(typeof(Hub), "_clickController").GetValue(_fixture.Hub);
                var keypads = (Delegate)Field(clickController.GetType(), "KeypadDataReceived").GetValue(clickController);
                var press = new List<TalreliaClickKeypad> { new TalreliaClickKeypad { SerialNumber = "A1B2C3", KeypadId = 5, Response = "2" } };
                Until(() =>
                {
                    keypads.DynamicInvoke(clickController, new EventArgs<List<TalreliaClickKeypad>>(press));
                    return database.GetPersonVoteResponses(2).Any();
                });
                vote.StopMultipleChoiceVote();

                VoteResponse response = database.GetPersonVoteResponses(2).First();
                Assert.Equal("2", response.Value);
                Assert.Equal("A1B2C3", response.DeviceId);
                Assert.NotEqual(0, response.PollId);
            }
        }

        /// <summary>
        /// Behind the receiver licence check: test code sets the licensed state a licensed receiver reports, once the hub has
        /// reported its receiver's licence (its first receiver probe, a few seconds after start), which would overwrite it.
        /// </summary>
        private void LicenseHubReceiver(Func<MultipleChoiceVoteActionServiceStatus> serviceStatus)
        {
            Until(() => serviceStatus().HubFeatureStatuses.Any(h => h.LicensedDeviceLimit != null));
            var hosts = (List<ServiceHost>)Field(typeof(Hub), "_hosts").GetValue(_fixture.Hub);
            object votingService = hosts.Select(h => h.SingletonInstance).Single(s => s.GetType().Name == "MultiChoiceVotingService");
            object controller = Field(votingService.GetType(), "_controller").GetValue(votingService);
            var status = (FeatureStatus)Field(controller.GetType(), "_featureStatus").GetValue(controller);
            status.Licenced = true;
            status.LicensedDeviceLimit = 10;
        }

        private static FieldInfo Field(Type type, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        internal static void Until(Func<bool> done)
        {
            for (int i = 0; !done(); i++)
            {
                if (i == 200) throw new TimeoutException();
                Thread.Sleep(50);
            }
        }
    }
}
