using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel.Configuration;
using System.Threading;
using SubscriptionServices;
using Talrelia.Data;
using Talrelia.Services;
using Talrelia.TalreliaHub;
using TalreliaServicesHost;
using TalreliaServicesStandIn;
using Xunit;

namespace Services.Tests
{
    /// <summary>The hub, the stand-ins and the services host on free loopback ports, as the README starts them.</summary>
    public class ServicesFixture : IDisposable
    {
        public readonly string HubAddress = FreeAddress() + "/TalreliaHub/";
        public readonly Hub Hub;
        private readonly StandInHost _standIns;
        public readonly ServicesHost Services;

        public ServicesFixture()
        {
            Assembly.Load("DongleLicensing");
            string services = FreeAddress(), standIns = FreeAddress();
            // the configuration's client endpoints point at the free ports
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            foreach (ChannelEndpointElement endpoint in ((ClientSection)config.GetSection("system.serviceModel/client")).Endpoints)
            {
                endpoint.Address = new Uri(endpoint.Address.ToString().Replace("net.tcp://127.0.0.1:8735", services).Replace("net.tcp://127.0.0.1:8740", standIns));
            }
            config.Save();
            ConfigurationManager.RefreshSection("system.serviceModel/client");

            Hub = new Hub(HubAddress, "");
            _standIns = new StandInHost(standIns);
            Services = new ServicesHost(services);
            Services.ConnectToHubs(new List<string> { HubAddress }).Wait();
        }

        private static string FreeAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            Services.Dispose();
            _standIns.Dispose();
            Hub.Dispose();
        }
    }

    public class ServicesTests : IClassFixture<ServicesFixture>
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
                    List<IdentifiedVote> votes = identifiedVotes.GetAllCurrentIdentifiedVotes().IdentifiedVotes;
                    return votes != null && votes.Any(v => v.FirstName == "Ann" && v.HandsetIndexId == 1) && votes.Any(v => v.LastName == "Birch" && v.HandsetIndexId == 2);
                });
            }
        }

        [Fact]
        public void MailboxMessageToEveryoneReachesTheHubDisplayService()
        {
            using (var mailbox = new MailboxServiceSendOnlyProxy("MailboxServiceClient"))
            {
                // the mailbox joins the hub's display service once the workflow manager has named the hub
                Until(() =>
                {
                    mailbox.SendMessageToEveryone("Coffee at eleven", false);
                    return mailbox.GetMessageSentToEveryone() == "Coffee at eleven";
                });
            }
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
