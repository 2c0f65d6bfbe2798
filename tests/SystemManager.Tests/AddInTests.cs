/*
 * Tests the System Manager add-ins' view models against a hub process that shares one
 * ConnectorHubFixture with a satellite and the keypad base station. Each view model connects
 * itself once a HubConnection on its event aggregator reports the hub. HandsetManager plays the
 * handset manager's part: it subscribes to the connector management events and queues them, and
 * Next takes queued events until a device matches. Device commands then go out through its proxy
 * or through the dialogs' view models, and each result is waited for as a device status update.
 * Hub output lines and the base station's own channel and addressing confirm what reached the hub.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using BaseStation;
using ClickManagementAPI;
using ClickStatusManager;
using ConnectorManagementAPI;
using ConnectorManagementAPIProxy;
using ConnectorMessaging;
using ConnectorScreenManagementAPIProxy;
using HubConnectionManager;
using LicensedReceivers;
using MicrophoneManager.View;
using MicrophoneManager.ViewModel;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Programs;
using Satellite;
using ScreenManager.View;
using ScreenManager.ViewModel;
using SubscriptionServices;
using Talrelia.CALExtensions;
using Talrelia.Modules.Shared.Events;
using Talrelia.SystemManager.AudioManager.View;
using Talrelia.SystemManager.AudioManager.ViewModel;
using Talrelia.SystemManager.HandsetManager.View;
using Talrelia.SystemManager.HandsetManager.ViewModel;
using Xunit;
using LinkMenuDescriptionType = ConnectorScreenManagementAPI.LinkMenuDescriptionType;

namespace SystemManager.Tests
{
    /// <summary>
    /// The hub with the Connector hub stand-ins at its one address, in a process of its own (LicensedHub with "connector": the satellite
    /// licence is set by test code there), on the stand-in base station (channel 7, static addressing), with a satellite (a device here)
    /// whose basestation B5 is in the "Gallery".
    /// </summary>
    public class ConnectorHubFixture : IDisposable
    {
        /// <summary>
        /// Every test in the class uses this one hub address and these one base station and
        /// satellite.
        /// </summary>
        public readonly string Address = "net.tcp://127.0.0.1:" + ProgramProcess.FreePort() + "/TalreliaHub/";
        /// <summary>
        /// The base station starts on channel 7 with addressing 0, static, which the click module
        /// test reads back before it changes both.
        /// </summary>
        public readonly KeypadBaseStation Station = new KeypadBaseStation(0, 0x123456, 3, 10, "Hall") { Channel = 7, Addressing = 0 };
        public readonly ConnectorSatellite Satellite;
        public readonly ProgramProcess Hub;

        public ConnectorHubFixture()
        {
            Loopback.RegisterKnownTypes();
            int satellitePort = ProgramProcess.FreePort();
            Satellite = new ConnectorSatellite(satellitePort, "Gallery", new List<uint> { 0xB5 });
            // The "connector" argument starts the hub with the Connector parts the satellite
            // needs.
            Hub = new ProgramProcess("tests/LicensedHub/bin/Debug/LicensedHub.exe", null, Address, "127.0.0.1:" + Station.Port, "connector");
            Hub.WaitFor("ready");
            // The satellite is added through a command written to the hub's input, and the
            // constructor waits for the hub's "added" line before any test runs.
            Hub.WriteLine("satellite " + ConnectorSatellite.Address(satellitePort));
            Hub.WaitFor("added");
        }

        public void Dispose()
        {
            // The hub is stopped before the satellite and base station it talks to.
            Hub.Dispose();
            Satellite.Dispose();
            Station.Dispose();
        }
    }

    /// <summary>The System Manager add-ins' modules as the host example creates them (their view models; Mono has no WPF), at the hub's address.</summary>
    public class AddInTests : IClassFixture<ConnectorHubFixture>
    {
        // The handset manager's connection, as HandsetManagerViewModel (WPF) subscribes and requests; the dialogs' view models send through it
        class HandsetManager : IHandsetManagerViewModel, ISubscriptionEvent
        {
            /// <summary>
            /// The proxy's callbacks add events here and the test thread takes them, so a blocking
            /// collection hands them across threads.
            /// </summary>
            public readonly BlockingCollection<EventBase> Events = new BlockingCollection<EventBase>();
            public ConnectorManagementProxy Proxy;

            public void Subscribe(string address)
            {
                // Only these three event types are asked for: the subscription confirmation and
                // the handset and basestation status lists.
                var events = new List<string> { typeof(SubscribedEvent).FullName, typeof(ConnectedHandsetStatusListUpdateEvent).FullName, typeof(ConnectedBasestationStatusListUpdateEvent).FullName };
                // The management endpoint is the hub address with "connectormanagement" appended,
                // reached over net.tcp with no security and an empty SPN identity.
                var endpoint = new EndpointAddress(new Uri(address + "connectormanagement"), EndpointIdentity.CreateSpnIdentity(string.Empty));
                Proxy = new ConnectorManagementAPIProxyFactory().CreateInstance(string.Empty, "SystemManager", this, events, new NetTcpBinding(SecurityMode.None), endpoint, false);
            }

            public void OnEvent(EventBase payload) { Events.Add(payload); }

            /// <summary>
            /// Takes events in order and discards each one that is not a T, has no device with the
            /// uid among those the selector returns, or fails match. Skipped events are gone, so a
            /// later call only sees newer events. The first match is returned; a TimeoutException
            /// is thrown when a single wait of 20 seconds yields nothing.
            /// </summary>
            public DeviceStatus Next<T>(string uid, Func<T, List<DeviceStatus>> devices, Func<DeviceStatus, bool> match) where T : EventBase
            {
                EventBase e;
                while (Events.TryTake(out e, 20000))
                {
                    DeviceStatus device = e is T ? devices((T)e).FirstOrDefault(d => d.UID == uid) : null;
                    if (device != null && match(device))
                        return device;
                }
                throw new TimeoutException(typeof(T).Name + " " + uid);
            }

            public ObservableCollection<MenuComponent> MenuItems { get { return null; } }
            public IHandsetManagerView View { get { return null; } }
            public IHandsetsView HandsetsViewAdvanced { get { return null; } }
            public IHandsetsView HandsetsViewSimple { get { return null; } }
            public IBaseStationsView BaseStationsViewAdvanced { get { return null; } }
            public IBaseStationsView BaseStationsViewSimple { get { return null; } }
            public ISatellitesView SatellitesView { get { return null; } }
            public void BaseStationsGotFocus() { }
            public void HandsetsGotFocus() { }
            /// <summary>
            /// The dialogs' view models call these members, which pass the values straight on to
            /// the management proxy.
            /// </summary>
            public void RequestChangeNetworkID(uint basestationUID, int networkID) { Proxy.RequestChangeNetworkID(basestationUID, networkID); }
            public void RequestChangeRadioSequence(uint basestationUID, int radioSequence) { Proxy.RequestChangeRadioSequence(basestationUID, radioSequence); }
            public void RequestReindex(uint basestationUID, int startIndex) { Proxy.RequestReindex(basestationUID, startIndex); }
        }

        /// <summary>
        /// One object is the view for every dialog and manager here, through explicit interface
        /// properties, so each view model can be given a view without WPF.
        /// </summary>
        class Views : IAudioManagerView, IMicrophoneManagerView, IScreenManagerView, IReindexHandsetsView, ISetRadioSequenceView
        {
            IAudioManagerViewModel IAudioManagerView.ViewModel { get; set; }
            IMicrophoneManagerViewModel IMicrophoneManagerView.ViewModel { get; set; }
            IScreenManagerViewModel IScreenManagerView.ViewModel { get; set; }
            IReindexHandsetsViewModel IReindexHandsetsView.ViewModel { get; set; }
            ISetRadioSequenceViewModel ISetRadioSequenceView.ViewModel { get; set; }
        }

        private readonly ConnectorHubFixture _hub;

        public AddInTests(ConnectorHubFixture hub)
        {
            _hub = hub;
        }

        [Fact]
        public void ConnectorModulesListTheSatellitesDevicesAndTheirSettingsReachTheServices()
        {
            // The two audio view models share one aggregator, so a volume set on the first can be
            // seen arriving at the second through the audio service.
            var aggregator = new EventAggregator();
            var audio = new AudioManagerViewModel(new Views(), aggregator);
            var otherAudio = new AudioManagerViewModel(new Views(), aggregator);
            var microphone = new MicrophoneManagerViewModel(new Views(), aggregator);
            var screens = new ScreenManagerViewModel(new Views(), aggregator);
            var handsets = new HandsetManager();
            // The handset manager subscribes only when the connection event reports the hub as
            // Valid, using the address it gives.
            aggregator.GetEvent<HubConnectionEvent>().Subscribe(s => { if (s.State == HubConnectionState.HubConnectionStates.Valid) handsets.Subscribe(s.Address); });
            new HubConnection(aggregator).AttemptToConnect(_hub.Address);
            // All four view models and the handset proxy must be connected before any device is
            // checked.
            Loopback.PumpUntil(() => audio.Connected && otherAudio.Connected && microphone.Connected && screens.Connected && handsets.Proxy != null);

            // The satellite's basestation at its location, and a handset heard through it
            var basestation = new HandsetViewModel(handsets.Next<ConnectedBasestationStatusListUpdateEvent>("181", e => e.ChangedDevices, d => true));
            Assert.Equal("Gallery", basestation.Location);
            // A display identity message from handset address 0x1234, sent through basestation
            // 0xB5, makes the hub see a handset there.
            _hub.Satellite.SendToHub(0xB5, MessageHelpers.BuildMessage(0x1234, BasestationFeature.Display, BasestationSubFeature.DisplayIdentity, 1, new List<byte>()));
            // The handset's UID "4660" is 0x1234 in decimal; the match waits for a status where it
            // is connected.
            var handset = new HandsetViewModel(handsets.Next<ConnectedHandsetStatusListUpdateEvent>("4660", e => e.ChangedDevices, d => !d.Disconnected));
            Assert.Equal("181", handset.Basestation);
            Assert.Equal("Gallery", handset.Location);

            // Find, network ID, radio sequence, reindex, power off, purge
            handsets.Proxy.RequestIdentificationMode(0x1234, IdentificationMode.Both);
            // The hub prints the identification request it received, and this wait checks that it
            // arrived.
            _hub.Hub.WaitFor("Handset 4660 identification Both");
            handsets.RequestChangeNetworkID(0xB5, 9); // SetNetworkIDViewModel (its MessageBox is WPF) hands on the dialog's values so
            // The change is seen as a basestation status whose NetworkID is 9.
            handsets.Next<ConnectedBasestationStatusListUpdateEvent>("181", e => e.ChangedDevices, d => d.NetworkID == 9);
            // The dialog view model's command sends the radio sequence through
            // HandsetManager.RequestChangeRadioSequence.
            new SetRadioSequenceViewModel(new Views(), handsets) { BasestationUID = 0xB5, RadioSequence = 4 }.SetRadioSequenceCommand.Execute(null);
            handsets.Next<ConnectedBasestationStatusListUpdateEvent>("181", e => e.ChangedDevices, d => d.RadioSequence == 4);
            // Reindexing the one handset from 5 means its index becomes 5.
            new ReindexHandsetsViewModel(new Views(), handsets) { Handsets = new ObservableCollection<HandsetViewModel> { handset }, StartIndex = 5 }.ReindexHandsetsCommand.Execute(null);
            handsets.Next<ConnectedHandsetStatusListUpdateEvent>("4660", e => e.ChangedDevices, d => d.Index == 5);
            handsets.Proxy.RequestPowerOff();
            // After power off the handset is reported as disconnected, and purging then lists it
            // among the removed devices.
            handsets.Next<ConnectedHandsetStatusListUpdateEvent>("4660", e => e.ChangedDevices, d => d.Disconnected);
            handsets.Proxy.PurgeDisconnectedHandsets();
            handsets.Next<ConnectedHandsetStatusListUpdateEvent>("4660", e => e.RemovedDevices, d => true);

            // Audio and microphone settings reach their services, which report them to every subscriber
            audio.SpeakerVolume.Value = 20;
            microphone.StartMicrophoneSessionCommand.Execute(MicBehaviorType.Latch);
            // A latched session means the microphone reports itself open with the Latched session
            // state.
            Loopback.PumpUntil(() => otherAudio.SpeakerVolume.Value == 20 && microphone.IsMicrophoneOpen && microphone.MicSessionState == APIInterfaces.Microphone.MicrophoneSessionType.Latched);

            // The basestation reports its custom screens through the satellite; the change goes to the hub's screen management
            Report(1, BasestationSubFeature.ActiveCustomScreensNameReport, 1, 4, (byte)'M', (byte)'a', (byte)'i', (byte)'n');
            Report(2, BasestationSubFeature.ActiveCustomScreensLink, (byte)Connector.RadioMessaging.ScreenLinkType.Home, 0);
            Report(3, BasestationSubFeature.ActiveCustomScreensLink, (byte)Connector.RadioMessaging.ScreenLinkType.Link, 0);
            Report(4, BasestationSubFeature.ActiveLinkMenuDescription, (byte)Connector.RadioMessaging.LinkMenuDescriptionType.Sponsors, 0);
            Report(5, BasestationSubFeature.ActiveCustomScreensComplete, 3, (byte)'c', (byte)'f', (byte)'g');
            Loopback.PumpUntil(() => screens.Valid);
            // The name report's bytes spell "Main", the one custom screen listed.
            Assert.Equal(new[] { "Main" }, screens.CustomScreenNames);
            // The screen manager's private proxy is taken by reflection to send the change it
            // would send from its popup.
            var proxy = (ConnectorScreenManagementProxy)typeof(ScreenManagerViewModel).GetField("_screenManagementProxy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screens);
            proxy.SetActiveCustomScreens("Main", ChangeInteractiveScreensPopupViewModel.LinkScreenDefault, LinkMenuDescriptionType.Custom, "Our day");
            // The home screen and the custom link menu description come back to the view model
            // once the hub's screen management has applied them.
            Loopback.PumpUntil(() => screens.HomeScreen == "Main" && screens.LinkScreenMenuDescription == "Our day");
            // The handset proxy is aborted, so its connection does not outlive the test.
            handsets.Proxy.Abort();
        }

        /// <summary>
        /// Each report is a screen link management message addressed from basestation 0xB5 and sent
        /// to the hub through the satellite, with its sequence and payload bytes.
        /// </summary>
        private void Report(byte sequence, BasestationSubFeature subFeature, params byte[] payload)
        {
            _hub.Satellite.SendToHub(0xB5, MessageHelpers.BuildMessage(0xB5, BasestationFeature.ScreenLinkManagement, subFeature, sequence, payload.ToList()));
        }

        [Fact]
        public void ReadmesConnectorHubServesTheHubAndTheStandInsAtOneAddressWhereSatellitesStayUnlicensedAndStartsThereAgainAtOnce()
        {
            string address = "net.tcp://127.0.0.1:" + ProgramProcess.FreePort() + "/TalreliaHub/";
            // Both runs of the program get the same BaseAddress, which is what the second run
            // tests.
            var settings = new Dictionary<string, string> { { "BaseAddress", address } };
            var handsets = new HandsetManager();
            using (var program = new ProgramProcess("stubs/ConnectorHub/bin/Debug/ConnectorHub.exe", settings))
            {
                program.WaitFor("stand-in at " + address);
                var aggregator = new EventAggregator();
                aggregator.GetEvent<HubConnectionEvent>().Subscribe(s => { if (s.State == HubConnectionState.HubConnectionStates.Valid) handsets.Subscribe(s.Address); });
                new HubConnection(aggregator).AttemptToConnect(address);

                EventBase e;
                // Events are skipped until the subscription confirmation; on a timeout e holds the
                // last event taken, or null, and the IsType assertion fails.
                while (handsets.Events.TryTake(out e, 20000) && !(e is SubscribedEvent)) { }
                Assert.IsType<SubscribedEvent>(e);
                // A satellite address is refused as NotLicenced here, unlike the fixture's hub,
                // whose satellite licence is set at start.
                Assert.Equal(SatelliteConfigurationResult.NotLicenced, handsets.Proxy.ConfigureSatelliteAddresses(new List<Uri> { new Uri(ConnectorSatellite.Address(ProgramProcess.FreePort())) }));
            }
            // stopped while its client still holds a connection (its end of it waits to close on the port), it starts again there at once
            using (var program = new ProgramProcess("stubs/ConnectorHub/bin/Debug/ConnectorHub.exe", settings))
            {
                program.WaitFor("stand-in at " + address);
            }
            // The handset connection is aborted only after both runs.
            handsets.Proxy.Abort();
        }

        [Fact]
        public void ClickModulesShowAndChangeTheReceiverListItsLicencesAndRefuseAForgedLicenceFile()
        {
            var aggregator = new EventAggregator();
            var licensedReceivers = new LicensedReceiversViewModel(aggregator, new UnityContainer());
            var status = new ClickStatusManagerViewModel(aggregator);
            bool listed = false;
            // A PropertyChanged with an empty name marks the view model's whole refresh, taken as
            // the receiver list having been loaded.
            licensedReceivers.PropertyChanged += (s, e) => listed |= e.PropertyName == string.Empty;
            new HubConnection(aggregator).AttemptToConnect(_hub.Address);

            // Channel 7 is the base station's channel from the fixture, read back through the
            // click status module.
            Loopback.PumpUntil(() => listed && status.ReceiverChannel == 7);
            Assert.Equal(ReceiverData.ReceiverAddressingMode.Static, status.ReceiverAddressingMode);
            Assert.Empty(licensedReceivers.LicensedReceivers);

            // The file contains the licence HubTests.ForgedLicence makes for "765432"; validating
            // it must report "Licence invalid" and add no receiver.
            string path = Path.Combine(Path.GetTempPath(), "Forged-765432.xml");
            File.WriteAllText(path, HubTests.ForgedLicence("765432"));
            var addLicenseKey = new AddLicenseKeyViewModel(licensedReceivers) { LicenseKeyfilePath = path };
            addLicenseKey.ValidateLicenseKeyfileCommand.Execute(null);
            Assert.Equal("Licence invalid", addLicenseKey.LicenseKeyValidationProgress);
            Assert.Empty(licensedReceivers.LicensedReceivers);

            // the change dialog's OK, on the values edited there
            status.ReceiverChannelNumberTemp = 12;
            status.IsReceiverAddressModeDynamicTemp = true;
            status.ChangeReceiverSettingsCommand.Execute(null);
            Loopback.PumpUntil(() => status.ReceiverChannel == 12 && status.ReceiverAddressingMode == ReceiverData.ReceiverAddressingMode.Dynamic);
            // The base station itself now has channel 12 and addressing 1, which matches the
            // Dynamic mode; the fixture began with addressing 0 for Static.
            Assert.Equal(12, _hub.Station.Channel);
            Assert.Equal(1, _hub.Station.Addressing);
        }
    }
}
