/*
 * Tests ConnectorScreenManagementService in both directions over a real net.tcp channel on
 * loopback. Its Router reads basestations from an in-memory connection manager registered in a
 * Unity container. A proxy feeds the service's events into a blocking queue that the tests wait on
 * with timeouts. The constructor builds everything in order: known types, router, free port, open
 * host, proxy. It then waits for SubscribedEvent, so no test acts before the subscription is in
 * place. Xunit builds a new instance for each test and disposes it afterwards, so each test gets
 * its own host, router and proxy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using APIInterfaces;
using BasestationRouterInterface;
using Connector.RadioMessaging;
using ConnectorMessaging;
using ConnectorScreenManagementAPI;
using ConnectorScreenManagementAPIProxy;
using HandsetState;
using Microsoft.Practices.Unity;
using SubscriptionServices;
using Xunit;
using LinkMenuDescriptionType = ConnectorScreenManagementAPI.LinkMenuDescriptionType;

namespace ConnectorContracts.Tests
{
    public class ScreenManagementTests : IDisposable
    {
        /// <summary>
        /// Gives the service a fixed hub id, which comes back as the EndpointUID of its events
        /// (checked as "hub1" below).
        /// </summary>
        class Hub : IHubUID
        {
            public string GetHubUID() { return "hub1"; }
        }

        /// <summary>
        /// Serves as both the Router's connection manager and the service's basestation monitor.
        /// Raising an event that has no handler throws a NullReferenceException, so Add and Report
        /// depend on the router and service having attached their handlers in the constructor.
        /// </summary>
        class Basestations : IConnectionManager, IBasestationMonitor
        {
            /// <summary>
            /// A BlockingCollection, so the test thread can wait, with a timeout, for bytes the
            /// service sends from its own threads.
            /// </summary>
            public readonly BlockingCollection<byte[]> Sent = new BlockingCollection<byte[]>();
            public string Name { get { return "test"; } }
            public void Start() { }
            public void Stop() { }
            public void Dispose() { }
            public void SendMessage(byte[] data) { Sent.Add(data); }
            public event ConnectionListChangedEventHandler ConnectionListChangedEvent;
            public event MessageEventHandler MessageReceivedEvent;
            public event EventHandler<UpdateData> HubStatusUpdatedEvent;

            public void Add(uint uid)
            {
                HubStatusUpdatedEvent(this, new UpdateData { Added = new[] { new BaseStation { UID = uid } } });
            }

            /// <summary>
            /// Builds a ScreenLinkManagement message addressed to uid and delivers it as if it had
            /// arrived from the basestation. Each test gives its messages rising sequence numbers.
            /// </summary>
            public void Report(uint uid, byte sequence, BasestationSubFeature subFeature, params byte[] payload)
            {
                byte[] message = MessageHelpers.BuildMessage(uid, BasestationFeature.ScreenLinkManagement, subFeature, sequence, payload.ToList());
                MessageReceivedEvent(message, new BasestationConnectionInfo { BasestationUID = uid, LocationDescription = "hall" });
            }
        }

        class Subscriber : ISubscriptionEvent
        {
            public readonly BlockingCollection<EventBase> Events = new BlockingCollection<EventBase>();
            public void OnEvent(EventBase payload) { Events.Add(payload); }

            /// <summary>
            /// Takes events until one is a T that passes match. Every event skipped on the way is
            /// dropped and is gone for later calls. Example: with a CustomScreenListEvent and then
            /// an ActiveCustomScreensEvent queued, Next&lt;ActiveCustomScreensEvent&gt;() discards
            /// the first and returns the second. Each take waits at most 5000 ms, so the
            /// TimeoutException comes only after 5 seconds with no event at all.
            /// </summary>
            public T Next<T>(Func<T, bool> match = null) where T : EventBase
            {
                EventBase e;
                while (Events.TryTake(out e, 5000))
                {
                    if (e is T && (match == null || match((T)e)))
                        return (T)e;
                }
                throw new TimeoutException(typeof(T).Name);
            }
        }

        readonly Basestations _basestations = new Basestations();
        readonly Router _router;
        readonly ServiceHost _host;
        readonly Subscriber _subscriber = new Subscriber();
        readonly ConnectorScreenManagementProxy _proxy;

        public ScreenManagementTests()
        {
            ConnectorScreenManagementTypes.RegisterKnownTypes();

            var container = new UnityContainer();
            // Registered under the name "test", the same Name the object reports. The Router finds
            // its connection managers in this container through the factory.
            container.RegisterInstance<IConnectionManager>("test", _basestations);
            _router = new Router(new UnityConnectionManagersFactory(container));

            // Binding to port 0 makes the OS choose a free port. The listener is stopped at once
            // so that the host can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = new Uri("net.tcp://127.0.0.1:" + port + "/screenmanagement");
            var binding = new NetTcpBinding(SecurityMode.None);

            // Hosts this one service object, so the service works with the Hub and Basestations
            // objects above.
            _host = new ServiceHost(new ConnectorScreenManagementService(new Hub(), _router, _basestations));
            _host.AddServiceEndpoint(typeof(IConnectorScreenManagementAPISubscriptionService), binding, address);
            _host.Open();

            // Every event type that Next waits for in these tests is in this list, named by full
            // type name.
            var events = new List<string> { typeof(SubscribedEvent).FullName, typeof(CustomScreenListEvent).FullName, typeof(ActiveCustomScreensEvent).FullName };
            _proxy = new ConnectorScreenManagementProxyFactory().CreateInstance(string.Empty, "SystemManager", _subscriber, events, binding, new EndpointAddress(address), false);
            // Blocks until the subscription is confirmed. If no event arrives within 5 seconds,
            // construction throws and the test fails.
            _subscriber.Next<SubscribedEvent>();
        }

        public void Dispose()
        {
            _proxy.Dispose();
            _host.Abort();
            _router.Dispose();
        }

        [Fact]
        public void SetActiveCustomScreensThroughTheProxyComesBackAsEvent()
        {
            // Goes from the proxy to the host. The assertions expect the same values to come back
            // through the subscription as an event stamped with the hub id.
            _proxy.SetActiveCustomScreens("Welcome", "Menu", LinkMenuDescriptionType.Custom, "Our day");

            ActiveCustomScreensEvent active = _subscriber.Next<ActiveCustomScreensEvent>();
            Assert.Equal("hub1", active.EndpointUID);
            Assert.Equal("Welcome", active.HomeScreen);
            Assert.Equal("Menu", active.LinkScreen);
            Assert.Equal(LinkMenuDescriptionType.Custom, active.LinkMenuDescription);
            Assert.Equal("Our day", active.LinkMenuDescriptionCustomValue);
        }

        [Fact]
        public void BasestationScreenReportIsPublishedAndItsLinksAreSentBack()
        {
            // Station 7 is announced first, then five reports with sequences 1 to 5 follow.
            // Strings go as a length byte and then the characters: 4 then "Main", 3 then "cfg",
            // and 0 for an empty link.
            _basestations.Add(7);
            _basestations.Report(7, 1, BasestationSubFeature.ActiveCustomScreensNameReport, 1, 4, (byte)'M', (byte)'a', (byte)'i', (byte)'n');
            _basestations.Report(7, 2, BasestationSubFeature.ActiveCustomScreensLink, (byte)ScreenLinkType.Home, 4, (byte)'M', (byte)'a', (byte)'i', (byte)'n');
            _basestations.Report(7, 3, BasestationSubFeature.ActiveCustomScreensLink, (byte)ScreenLinkType.Link, 0);
            _basestations.Report(7, 4, BasestationSubFeature.ActiveLinkMenuDescription, (byte)Connector.RadioMessaging.LinkMenuDescriptionType.Sponsors, 0);
            _basestations.Report(7, 5, BasestationSubFeature.ActiveCustomScreensComplete, 3, (byte)'c', (byte)'f', (byte)'g');

            // Skips any list event that is not yet in the Ok state. The list must hold only
            // "Main", marked as root, under config "cfg".
            CustomScreenListEvent list = _subscriber.Next<CustomScreenListEvent>(e => e.State == CustomScreenDataState.Ok);
            Assert.Equal("cfg", list.ConfigUID);
            Assert.Equal("Main", list.CustomScreenList.Single().Name);
            Assert.True(list.CustomScreenList.Single().IsRoot);
            // The active screens event carries the Home link's "Main" and the Sponsors
            // description, taken from the radio enum into the API enum of the same name.
            _subscriber.Next<ActiveCustomScreensEvent>(e => e.HomeScreen == "Main" && e.LinkMenuDescription == LinkMenuDescriptionType.Sponsors);

            byte[] sent;
            // Drops messages sent to other addresses until one addressed to station 7 arrives.
            // Each wait is capped at 5 seconds.
            do
            {
                Assert.True(_basestations.Sent.TryTake(out sent, 5000));
            }
            while (MessageHelpers.ExtractMessageAddress(sent) != 7);
            // Header byte 6 holds the feature. The payload starts with the link type, then the
            // screen name as a string, so the Home link "Main" is sent back to the station.
            Assert.Equal((byte)BasestationFeature.ScreenLinkManagement, sent[6]);
            Assert.Equal((byte)BasestationSubFeature.StandbyScreenLink, MessageHelpers.ExtractMessageSubFeature(sent));
            Assert.Equal((byte)ScreenLinkType.Home, sent[MessageHelpers.HeaderLength]);
            Assert.Equal("Main", SerializeHelpers.ReadString(sent, MessageHelpers.HeaderLength + 1));
        }

        [Fact]
        public void ANewScreenReportReplacesTheBasestationsEarlierList()
        {
            // Station 8 first reports a full set under "cfg". The second report, under "cf2",
            // names only "Menu" and has no links.
            _basestations.Add(8);
            _basestations.Report(8, 1, BasestationSubFeature.ActiveCustomScreensNameReport, 1, 4, (byte)'M', (byte)'a', (byte)'i', (byte)'n');
            _basestations.Report(8, 2, BasestationSubFeature.ActiveCustomScreensLink, (byte)ScreenLinkType.Home, 4, (byte)'M', (byte)'a', (byte)'i', (byte)'n');
            _basestations.Report(8, 3, BasestationSubFeature.ActiveCustomScreensLink, (byte)ScreenLinkType.Link, 0);
            _basestations.Report(8, 4, BasestationSubFeature.ActiveLinkMenuDescription, (byte)Connector.RadioMessaging.LinkMenuDescriptionType.Sponsors, 0);
            _basestations.Report(8, 5, BasestationSubFeature.ActiveCustomScreensComplete, 3, (byte)'c', (byte)'f', (byte)'g');
            _subscriber.Next<CustomScreenListEvent>(e => e.ConfigUID == "cfg");

            _basestations.Report(8, 6, BasestationSubFeature.ActiveCustomScreensNameReport, 1, 4, (byte)'M', (byte)'e', (byte)'n', (byte)'u');
            _basestations.Report(8, 7, BasestationSubFeature.ActiveCustomScreensComplete, 3, (byte)'c', (byte)'f', (byte)'2');

            CustomScreenListEvent list = _subscriber.Next<CustomScreenListEvent>(e => e.ConfigUID == "cf2");
            // The later report replaces the earlier list, so it holds "Menu" alone and not "Main"
            // as well.
            Assert.Equal("Menu", list.CustomScreenList.Single().Name);
        }
    }
}
