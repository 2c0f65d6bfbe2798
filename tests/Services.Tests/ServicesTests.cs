/*
 * Integration tests that drive the services program over its client proxies, against the hub and
 * services processes that one ServicesFixture starts for the whole class. Each proxy is built from
 * a configuration endpoint name, and the fixture has already pointed those endpoints at the
 * services' one address. The services answer asynchronously, so most checks poll with Until, which
 * throws a TimeoutException naming the waiting line after 20 seconds. The keypad base station runs
 * in the fixture, so a test makes a vote by calling its SendVote and then reads the result back
 * through the session and identified-vote services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using APIInterfaces;
using SubscriptionServices;
using Talrelia.Data;
using Talrelia.Services;
using Xunit;
using static Services.Tests.ServicesFixture;

namespace Services.Tests
{
    public partial class ServicesTests : IClassFixture<ServicesFixture>
    {
        /// <summary>
        /// xUnit builds this fixture once for the class and hands the same instance to every test,
        /// so hub, services and base station state carry over from one test to the next.
        /// </summary>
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
                // The workflow manager finds hubs on its own, so the test first waits for any hub
                // to show up; Assert.Single then requires exactly one, the fixture's.
                Until(() => workflowManager.GetHubEndpointList().Any());
                SubscriptionEndpoint hub = Assert.Single(workflowManager.GetHubEndpointList());
                Assert.Equal(_fixture.HubAddress, hub.Address);
                Assert.Equal(EndpointDetectionState.Detected, hub.DetectionState);
            }
        }

        /// <summary>Talrelia.Services.WorkflowManagerService implements its subscription contract alone; Talrelia.Services.MailboxService, as Talrelia.Services.IdentifiedVoteService and Talrelia.Services.MultipleChoiceVoteActionService, also implements events contracts that its callback contract inherits from</summary>
        [Fact]
        public void ServiceStatusEventsReachASubscriberAndCloseAndOpenReturn()
        {
            // One StatusEvents object is the callback for both proxies, so its list records the
            // order in which both services' statuses arrive.
            var events = new StatusEvents();
            using (var workflowManager = new WorkflowManagerServiceProxy(events, "WorkflowManagerServiceClient"))
            using (var mailbox = new MailboxServiceProxy(events, "MailboxServiceClient"))
            {
                // The subscriptions are made before any CloseService, so the subscriber is in
                // place when the Closed and Open statuses that follow are sent.
                workflowManager.Subscribe(WorkflowManagerServiceSubscriptionTopics.HubEndpointListChanged, "test");
                mailbox.Subscribe(MailBoxServiceSubscriptionTopics.ServiceAvailabilityAndConfiguration, "test");
                workflowManager.CloseService();
                workflowManager.OpenService();
                // Both workflow manager statuses must arrive before the mailbox is closed, so the
                // mailbox's statuses cannot interleave with them and the order asserted below
                // holds.
                Until(() => events.Statuses.Count == 2);
                mailbox.CloseService();
                mailbox.OpenService();
                Until(() => events.Statuses.Count == 4);
                // Each entry is the service name, a space and the status, so the mailbox closing
                // gives "MailboxService Closed".
                Assert.Equal(new[] { "WorkflowManagerService Closed", "WorkflowManagerService Open", "MailboxService Closed", "MailboxService Open" },
                    events.Statuses.ToArray());
            }
        }

        /// <summary>
        /// Only ServiceInitialisationStatusChanged records anything; the other callbacks of both
        /// events contracts are accepted and ignored.
        /// </summary>
        private class StatusEvents : IWorkflowManagerServiceEvents, IMailboxServiceEvents
        {
            public readonly List<string> Statuses = new List<string>();
            public void ErrorNotification(Talrelia.Exceptions.ErrorNotificationInfo info) { }
            public void HubEndpointListChanged(List<SubscriptionEndpoint> validHubEndpointAddresses) { }
            public void MessageSentToEveryoneChanged(string message) { }
            public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName) { Statuses.Add(serviceName + " " + status); }
        }

        [Fact]
        public void MultipleChoiceVoteOnAStoredQuestionGetsTheKeypadsVotesThroughTheHubAndNamesWhoAnswered()
        {
            var people = new List<Person>
            {
                new Person { FirstName = "Ann", LastName = "Ash" },
                new Person { FirstName = "Bob", LastName = "Birch" }
            };
            // Ann and Bob get active handset indexes 12 and 13; only index 12 ever votes, so Bob
            // stays without an answer.
            people[0].Identities.Add(new HandsetIndexIdentity { HandsetIndex = 12, IsActive = true });
            people[1].Identities.Add(new HandsetIndexIdentity { HandsetIndex = 13, IsActive = true });
            using (var registration = new PersonRegistrationServiceSendOnlyProxy("PersonRegistrationServiceClient"))
            using (var sessions = new SessionManagerServiceSendOnlyProxy("SessionManagerServiceClient"))
            using (var database = new DatabaseAccessServiceProxy("DatabaseAccessServiceClient"))
            using (var vote = new MultipleChoiceVoteActionServiceSendOnlyProxy("MultipleChoiceVoteActionServiceClient"))
            using (var identifiedVotes = new IdentifiedVoteServiceSendOnlyProxy("IdentifiedVoteServiceClient"))
            {
                registration.UpdatePeople(people);
                var question = new ChoiceQuestion { Name = "Lunch now?", MaxChoices = 1, QuestionGuid = Guid.NewGuid() };
                question.Choices.Add(new ChoiceSet { Text = "Yes", Value = 1 });
                question.Choices.Add(new ChoiceSet { Text = "No", Value = 2 });
                // The returned id is the one SubmitQuestion must hand back below.
                int questionId = database.SaveQuestion(question);
                // Talrelia.Services.MultipleChoiceVoteActionService has subscribed to the hub's multichoicevoting and heard its licensed receiver
                Until(() => vote.GetServiceStatus().HubFeatureStatuses.Any(h => h.FeatureLicenced));

                Assert.Equal(questionId, vote.SubmitQuestion(question));   // the stored question, found by its guid
                vote.StartMultipleChoiceVote("Lunch", questionId, null, OptionalIdentityType.None, null);
                // The vote is sent again on every poll, because a keypad vote sent before the hub
                // has started the vote may be lost; the loop ends at the first recorded response.
                Until(() =>
                {
                    // The vote text "2" matches the choice whose Value is 2, so the identified
                    // vote checked below reads "No".
                    _fixture.Station.SendVote(0xA1, 12, 5, "2");
                    return sessions.GetPersonVoteResponses().Any();
                });
                vote.StopMultipleChoiceVote();

                // the session the services program holds from its start
                VoteResponse response = sessions.GetPersonVoteResponses().First();
                // The response keeps the raw vote text, not the choice text.
                Assert.Equal("2", response.Value);
                // The keypad id 0xA1 comes back as the six-digit hex device id "0000A1".
                Assert.Equal("0000A1", response.DeviceId);
                Assert.NotEqual(0, response.PollId);
                Until(() => identifiedVotes.GetAllCurrentIdentifiedVotes().IdentifiedVotes.Any(v => v.FirstName == "Ann" && v.HandsetIndexId == 12 && v.ResponseText == "No"));
                // Bob's handset never voted, so each of his identified votes must have an empty
                // Response.
                Assert.All(identifiedVotes.GetAllCurrentIdentifiedVotes().IdentifiedVotes.Where(v => v.FirstName == "Bob"), v => Assert.True(string.IsNullOrEmpty(v.Response)));

                // a vote started while one runs cancels that one, and the new one takes the keypads' votes
                vote.StartMultipleChoiceVote("Lunch", questionId, null, OptionalIdentityType.None, null);
                // The second start cancels the first vote; a response under any poll id other than
                // the first shows that the new vote is taking votes.
                Until(() =>
                {
                    _fixture.Station.SendVote(0xA1, 12, 5, "1");
                    return sessions.GetPersonVoteResponses().Any(r => r.PollId != response.PollId);
                });
                // The second poll's id is kept, because the third start below cancels that poll in
                // turn.
                int cancelledPoll = sessions.GetPersonVoteResponses().First(r => r.PollId != response.PollId).PollId;
                vote.StartMultipleChoiceVote("Lunch", questionId, null, OptionalIdentityType.None, null);
                Until(() =>
                {
                    _fixture.Station.SendVote(0xA1, 12, 5, "2");
                    // Excluding both earlier poll ids means only a response to the third vote ends
                    // the wait.
                    return sessions.GetPersonVoteResponses().Any(r => r.PollId != response.PollId && r.PollId != cancelledPoll);
                });
                vote.StopMultipleChoiceVote();
            }
        }
    }
}
