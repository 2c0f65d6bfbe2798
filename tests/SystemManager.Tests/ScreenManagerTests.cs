/*
 * Hosts the screen-management service over net.tcp on loopback, backed by a real Router and a fake
 * basestation source, and drives the ScreenManager view model against it end to end. The fake
 * Basestations acts both as the router's connection manager and as the basestation monitor. Add
 * announces a basestation through the status event. Report injects a ScreenLinkManagement message
 * as if that basestation had sent it. The test pumps the dispatcher until the view model connects,
 * shows the reported screens, and reflects a change sent through its own proxy.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using APIInterfaces;
using BasestationRouterInterface;
using Connector.RadioMessaging;
using ConnectorMessaging;
using ConnectorScreenManagementAPI;
using ConnectorScreenManagementAPIProxy;
using HandsetState;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using ScreenManager.View;
using ScreenManager.ViewModel;
using Talrelia.Modules.Shared.Events;
using Xunit;
using LinkMenuDescriptionType = ConnectorScreenManagementAPI.LinkMenuDescriptionType;

namespace SystemManager.Tests
{
    public class ScreenManagerTests
    {
        class Hub : IHubUID
        {
            /// <summary>
            /// A fixed hub UID is enough here; nothing in the test compares it.
            /// </summary>
            public string GetHubUID() { return "hub1"; }
        }

        class View : IScreenManagerView
        {
            public IScreenManagerViewModel ViewModel { get; set; }
        }

        // The basestations as the hub's router and monitor see them.
        class Basestations : IConnectionManager, IBasestationMonitor
        {
            public string Name { get { return "test"; } }
            public void Start() { }
            public void Stop() { }
            public void Dispose() { }
            public void SendMessage(byte[] data) { }
            public event ConnectionListChangedEventHandler ConnectionListChangedEvent;
            public event MessageEventHandler MessageReceivedEvent;
            public event EventHandler<UpdateData> HubStatusUpdatedEvent;

            public void Add(uint uid)
            {
                // The event is raised without a null check, so Add must only be called after
                // something has subscribed to HubStatusUpdatedEvent.
                HubStatusUpdatedEvent(this, new UpdateData { Added = new[] { new HandsetState.BaseStation { UID = uid } } });
            }

            public void Report(uint uid, byte sequence, BasestationSubFeature subFeature, params byte[] payload)
            {
                // The caller gives each message its own sequence number, because the router drops
                // a message that repeats a sequence from the same source.
                byte[] message = MessageHelpers.BuildMessage(uid, BasestationFeature.ScreenLinkManagement, subFeature, sequence, payload.ToList());
                MessageReceivedEvent(message, new BasestationConnectionInfo { BasestationUID = uid, LocationDescription = "hall" });
            }
        }

        [Fact]
        public void ListsTheCustomScreensOfTheBasestationsAndChangesTheActiveOnes()
        {
            Loopback.RegisterKnownTypes();
            var basestations = new Basestations();
            var container = new UnityContainer();
            // The registration name matches Name, and the router obtains its connection managers
            // from this container through the factory.
            container.RegisterInstance<IConnectionManager>("test", basestations);
            string address = Loopback.FreeAddress();
            using (var router = new Router(new UnityConnectionManagersFactory(container)))
            {
                var host = new ServiceHost(new ConnectorScreenManagementService(new Hub(), router, basestations));
                host.AddServiceEndpoint(typeof(IConnectorScreenManagementAPISubscriptionService), new NetTcpBinding(SecurityMode.None), new Uri(address + "screenmanagement"));
                host.Open();
                try
                {
                    var aggregator = new EventAggregator();
                    var viewModel = new ScreenManagerViewModel(new View(), aggregator);
                    // Publishing Connected with the base address is what starts the view model's
                    // connection. PumpUntil then runs the dispatcher, where the view model handles
                    // the event.
                    aggregator.GetEvent<HubConnectionEvent>().Publish(new HubConnectionState(HubConnectionState.HubConnectionStates.Connected, address));
                    Loopback.PumpUntil(() => viewModel.Connected);

                    // Basestation 7 is announced before it reports, and its five reports carry
                    // sequences 1 to 5 so that none is dropped as a repeat.
                    basestations.Add(7);
                    basestations.Report(7, 1, BasestationSubFeature.ActiveCustomScreensNameReport, 1, 4, (byte)'M', (byte)'a', (byte)'i', (byte)'n');
                    basestations.Report(7, 2, BasestationSubFeature.ActiveCustomScreensLink, (byte)ScreenLinkType.Home, 0);
                    basestations.Report(7, 3, BasestationSubFeature.ActiveCustomScreensLink, (byte)ScreenLinkType.Link, 0);
                    basestations.Report(7, 4, BasestationSubFeature.ActiveLinkMenuDescription, (byte)Connector.RadioMessaging.LinkMenuDescriptionType.Sponsors, 0);
                    // The complete report closes the set; its trailing bytes are the text that the
                    // assertions below expect as ConfigUID.
                    basestations.Report(7, 5, BasestationSubFeature.ActiveCustomScreensComplete, 3, (byte)'c', (byte)'f', (byte)'g');
                    // Waits until the view model marks the set valid. The screen name comes from
                    // the first report and the config UID from the last.
                    Loopback.PumpUntil(() => viewModel.Valid);
                    Assert.Equal(new[] { "Main" }, viewModel.CustomScreenNames);
                    Assert.Equal("cfg", viewModel.ConfigUID);

                    // What the change dialog offers and sends
                    var popup = new ChangeInteractiveScreensPopupViewModel(viewModel, viewModel.HomeScreen, viewModel.LinkScreen, LinkMenuDescriptionType.Custom, "Our day");
                    // The popup offers the default home screen first, then the names the
                    // basestation reported.
                    Assert.Equal(new[] { ChangeInteractiveScreensPopupViewModel.HomeScreenDefault, "Main" }, popup.HomeScreenNames);
                    popup.HomeScreen = "Main";
                    popup.LinkScreen = ChangeInteractiveScreensPopupViewModel.LinkScreenDefault;
                    // Reads a private field by name, so renaming _screenManagementProxy makes
                    // GetField return null and the test fail here.
                    var proxy = (ConnectorScreenManagementProxy)typeof(ScreenManagerViewModel).GetField("_screenManagementProxy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel);
                    // The change is sent straight through the proxy with the popup's chosen
                    // values, without going through the popup's own commands.
                    proxy.SetActiveCustomScreens(popup.HomeScreen, popup.LinkScreen, popup.LinkMenuDescription, popup.LinkMenuDescriptionCustomValue);

                    // Waits until the view model shows the new home screen. It then checks that
                    // the link screen is the default and that the custom menu text arrived.
                    Loopback.PumpUntil(() => viewModel.HomeScreen == "Main");
                    Assert.Equal(ChangeInteractiveScreensPopupViewModel.LinkScreenDefault, viewModel.LinkScreen);
                    Assert.Equal("Our day", viewModel.LinkScreenMenuDescription);
                }
                finally
                {
                    // Abort tears the host down at once, even if the test failed while a client
                    // was still connected.
                    host.Abort();
                }
            }
        }
    }
}
