/*
 * Tests the client's proxy modules against the services program the shared fixture serves at
 * _fixture.Server. Registered initialises a module's Module class in a fresh Unity container,
 * resolves the registered proxy module and publishes the server's address on the container's event
 * aggregator, which is how each test gets a connected module. The tests start and stop a vote,
 * restore and open a meeting database, check that each listed proxy module subscribes, and check
 * that a live backup request fails while its service reports itself unlicensed.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using APIInterfaces;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using System.Reflection;
using Microsoft.Practices.Unity;
using Talrelia.Data;
using Talrelia.Modules;
using Talrelia.Modules.DatabaseManagerServiceProxyModule;
using Talrelia.Services;
using LiveDatabaseBackup;
using Talrelia.LiveDatabaseBackup.ServiceContract;
using Xunit;
using static Services.Tests.ServicesFixture;

namespace Services.Tests
{
    public partial class ServicesTests
    {
        [Fact]
        public void VoteModuleStartsAMultipleChoiceVoteAndRelaysItsStart()
        {
            var container = new UnityContainer();
            var vote = (MultipleChoiceVoteActionServiceProxyModule)Registered<IMultipleChoiceVoteActionService>(container, typeof(MultipleChoiceVoteActionServiceProxyModule));
            var events = container.Resolve<IEventAggregator>();
            // Waits until the service status lists a licensed hub feature before any vote is
            // started.
            Until(() => vote.GetServiceStatus().HubFeatureStatuses.Any(h => h.FeatureLicenced));
            VoteAction started = null;
            // The handler keeps the action relayed by the module, so its name can be checked after
            // Pump returns.
            events.GetEvent<MultipleChoiceVoteStartedEvent>().Subscribe(a => started = a);
            var question = new ChoiceQuestion { Name = "Coffee?", MaxChoices = 1 };
            question.Choices.Add(new ChoiceSet { Text = "Yes" });
            Pump(() =>
            {
                // The submitted question's result is handed to the start call; the vote is then
                // stopped and the module disposed within the same Pump call.
                vote.StartMultipleChoiceVote("Coffee", vote.SubmitQuestion(question), null, OptionalIdentityType.None, null);
                Until(() => started != null);
                vote.StopMultipleChoiceVote();
                vote.Dispose();
            });

            Assert.Equal("Coffee", started.Name);
        }

        [Fact]
        public void MeetingManagerListsTheHostsMeetingsAndLooksUpTheOneToOpen()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IMeetingMessageViewModel>(new MessagePanel());
            var databases = (DatabaseManagerServiceProxyModule)Registered<IDatabaseManagerService>(container, typeof(DatabaseManagerServiceProxyModule));
            // Restores Talrelia_Board so the listing and the open below find it.
            databases.RestoreDatabase("Talrelia_Board", false);
            Assert.Contains(databases.GetDatabases(), d => d.DatabaseName == "Talrelia_Board");

            var helper = new DatabaseHelper(null, container, Dispatcher.CurrentDispatcher);
            helper.ServerName = _fixture.Server;
            helper.DatabaseName = "Board";
            Assert.Equal(DatabaseAccessibility.Ok, helper.GetDatabaseAccessibility());

            // DatabaseHelper.Open reports through the WPF MeetingManagerViewModel: the open is asked as the module forwards it
            Database opened = null;
            // Subscribed before the open, so the event raised once the meeting opens is not
            // missed.
            container.Resolve<IEventAggregator>().GetEvent<ServicesHaveOpenedMeetingSuccessfullyEvent>().Subscribe(d => opened = d);
            Pump(() =>
            {
                databases.OpenDatabase("Talrelia_Board");
                Until(() => opened != null);
                databases.Dispose();
            });

            Assert.Equal("Talrelia_Board", opened.DatabaseName);
        }

        [Fact]
        public void ProxyModulesOfTheClientAndViewPointSubscribeAtTheOneAddress()
        {
            // the proxy modules of the client's catalog and of ViewPoint whose services the services program serves (Talrelia.Modules.PersonRegistrationServiceProxyModule's adapter, the same proxy
            // base, stays out: its WPF types break Mono's configuration lookups in this process); each subscribes when the address is published
            foreach (Type module in new[] { typeof(DatabaseManagerServiceProxyModule), typeof(MailboxServiceProxyModule), typeof(AgendaServiceProxyModule),
                typeof(IdentifiedVoteServiceProxyModule), typeof(MultipleChoiceVoteActionServiceProxyModule), typeof(FundraiserActionServiceProxyModule),
                typeof(FundraiserCatalogManagerServiceProxyModule), typeof(NumericVoteResultCalculationServiceProxyModule) })
            {
                var container = new UnityContainer();
                // Run on a pool thread and bounded to 30 seconds, so a module that hangs fails the
                // assert with its name instead of stalling the test.
                Task<object> registered = Task.Run(() => Registered<object>(container, module));
                Assert.True(registered.Wait(30000), module.Name);
                // The module keeps its proxy in a private _proxy field, read here by reflection
                // and checked as an ISubscriptionService.
                object proxy = module.GetField("_proxy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(registered.Result);
                Assert.True(((ISubscriptionService)proxy).AmISubscribed(), module.Name);
            }
        }

        /// <summary>The module's registered service, pointed at the one address as the meeting manager does.</summary>
        private T Registered<T>(IUnityContainer container, Type moduleType)
        {
            // A fresh aggregator for each call, registered before the module initialises, so the
            // module and the test resolve this same instance from the container.
            var events = new EventAggregator();
            container.RegisterInstance<IEventAggregator>(events);
            ((IModule)Activator.CreateInstance(moduleType.Assembly.GetType(moduleType.Namespace + ".Module"), container)).Initialize();
            // The registration only exists after Initialize has run; First throws if none maps to
            // moduleType.
            ContainerRegistration registration = container.Registrations.First(r => r.MappedToType == moduleType);
            object module = container.Resolve(registration.RegisteredType, registration.Name);
            // Published after resolving, so the module is already built when the server address
            // goes out.
            events.GetEvent<EndpointAddressChangedEvent>().Publish(_fixture.Server);
            return (T)module;
        }

        [Fact]
        public void LiveBackupOfAMeetingIsRefusedWhileTheServiceIsUnlicensed()
        {
            LiveDatabaseBackupTypes.RegisterKnownTypes();
            using (var plugin = new LiveDatabaseBackupPlugin())
            {
                var failed = new ManualResetEventSlim();
                plugin.StartLiveBackupFailedEvent += reason => failed.Set();
                // The plugin takes a full net.tcp address, while the fixture holds only the server
                // part.
                plugin.SetEndpointAddress("net.tcp://" + _fixture.Server);
                Assert.Equal(LiveDatabaseBackupServiceState.Unlicensed, plugin.ServiceState);
                plugin.RequestLiveBackup("MEETINGPC", "MIRRORPC", "MIRRORPC\\SQLEXPRESS", "Talrelia_Board");
                // The request must end in StartLiveBackupFailedEvent within ten seconds.
                Assert.True(failed.Wait(10000));
            }
        }

        /// <summary>
        /// Registered by the meeting manager test as the container's IMeetingMessageViewModel; it
        /// has no view and only stores what is set.
        /// </summary>
        private class MessagePanel : IMeetingMessageViewModel
        {
            public IMeetingMessageView View { get { return null; } }
            public bool IsShowingMessage { get; set; }
            public string MessageText { get; set; }
            public string Title { get; set; }
            public MeetingMessageViewModel.MeetingMessageMode Mode { get; set; }
            public bool Response { get; set; }
        }
    }
}
