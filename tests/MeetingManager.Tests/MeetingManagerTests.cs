using System;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Talrelia.Data;
using Talrelia.Modules;
using Talrelia.Modules.DatabaseManagerServiceProxyModule;
using Talrelia.Services;
using Xunit;

// Mono's System.Configuration is not thread-safe: test classes reading the configuration at once (the hub's settings, the
// fixtures' client endpoints) fail now and then, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeetingManager.Tests
{
    public class MeetingInfoTests
    {
        [Fact]
        public void ListRowShowsTheMeetingWithoutItsDatabasePrefix()
        {
            var info = new MeetingInfo(new EventAggregator()) { Database = new Database { DatabaseName = "Talrelia_Board", Accessibility = DatabaseAccessibility.DoesNotExist } };

            Assert.Equal("Board", info.DatabaseName);
            Assert.Equal("Meeting not found", info.MeetingDetails);
        }
    }

    public class DatabaseHelperTests : IDisposable
    {
        private readonly TestDatabaseManagerService _service = new TestDatabaseManagerService();
        private readonly DatabaseHelper _helper;

        public DatabaseHelperTests()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IMeetingMessageViewModel>(new MessagePanel());
            _helper = new DatabaseHelper(null, container, Dispatcher.CurrentDispatcher);
        }

        public void Dispose()
        {
            _service.Dispose();
        }

        [Fact]
        public void LooksUpTheMeetingUnderItsDatabaseNameOnTheChosenHost()
        {
            _service.Databases.Add(new Database { DatabaseName = "Talrelia_Board", Accessibility = DatabaseAccessibility.ExistsAndIsAccessible });

            _helper.ServerName = _service.Server;
            _helper.DatabaseName = " Board ";

            Assert.Equal(new[] { "Talrelia_Board" }, _service.Calls);
            Assert.Equal(DatabaseAccessibility.ExistsAndIsAccessible, _helper.GetDatabaseAccessibility());
            Assert.NotNull(_service.Subscriber);
        }

        [Fact]
        public void RefusesAHostRunningOtherServicesVersion()
        {
            _service.MajorVersion = 2;

            var e = Assert.Throws<Exception>(() => _helper.ServerName = _service.Server);
            Assert.Equal("Incorrect version", e.Message);
        }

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

    public class DatabaseManagerServiceProxyModuleTests
    {
        [Fact]
        public void ForwardsToTheMeetingHostAndRelaysItsMeetingOpenedCallback()
        {
            using (var service = new TestDatabaseManagerService())
            {
                service.Databases.Add(new Database { DatabaseName = "Talrelia_Board" });
                var events = new EventAggregator();
                var module = new DatabaseManagerServiceProxyModule(events);
                var frame = new DispatcherFrame();
                Database opened = null;
                events.GetEvent<ServicesHaveOpenedMeetingSuccessfullyEvent>().Subscribe(d => { opened = d; frame.Continue = false; });

                events.GetEvent<EndpointAddressChangedEvent>().Publish(service.Server);
                Assert.Equal("Talrelia_Board", module.GetCurrentDatabase().DatabaseName);
                service.Subscriber.ServicesHaveOpenedMeetingSuccessfully(service.Databases[0]);
                var timeout = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
                timeout.Tick += (s, e) => frame.Continue = false;
                timeout.Start();
                Dispatcher.PushFrame(frame);

                Assert.Equal("Talrelia_Board", opened.DatabaseName);
                module.Dispose();
            }
        }
    }
}
