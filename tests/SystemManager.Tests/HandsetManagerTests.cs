using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using ConnectorHub;
using ConnectorManagementAPI;
using ConnectorManagementAPIProxy;
using SatelliteConnectionManager;
using SubscriptionServices;
using Talrelia.CALExtensions;
using Talrelia.SystemManager.HandsetManager.View;
using Talrelia.SystemManager.HandsetManager.ViewModel;
using Xunit;

namespace SystemManager.Tests
{
    /// <summary>The handset manager's dialogs against the Connector hub stand-in.</summary>
    public class HandsetManagerTests : IDisposable
    {
        // Sends the dialogs' requests on the Connector management proxy, as HandsetManagerViewModel does
        class HandsetManager : IHandsetManagerViewModel, ISubscriptionEvent
        {
            public readonly BlockingCollection<EventBase> Events = new BlockingCollection<EventBase>();
            public ConnectorManagementProxy Proxy;

            public void OnEvent(EventBase payload) { Events.Add(payload); }

            public T Next<T>(Func<T, bool> match) where T : EventBase
            {
                EventBase e;
                while (Events.TryTake(out e, 10000))
                {
                    if (e is T && match((T)e))
                        return (T)e;
                }
                throw new TimeoutException(typeof(T).Name);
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
            public void RequestChangeNetworkID(uint basestationUID, int networkID) { Proxy.RequestChangeNetworkID(basestationUID, networkID); }
            public void RequestChangeRadioSequence(uint basestationUID, int radioSequence) { Proxy.RequestChangeRadioSequence(basestationUID, radioSequence); }
            public void RequestReindex(uint basestationUID, int startIndex) { Proxy.RequestReindex(basestationUID, startIndex); }
        }

        class ReindexView : IReindexHandsetsView
        {
            public IReindexHandsetsViewModel ViewModel { get; set; }
        }

        class RadioSequenceView : ISetRadioSequenceView
        {
            public ISetRadioSequenceViewModel ViewModel { get; set; }
        }

        readonly ServiceHost _host;
        readonly HandsetManager _handsetManager = new HandsetManager();
        readonly List<DeviceStatus> _handsets;

        public HandsetManagerTests()
        {
            Loopback.RegisterKnownTypes();
            var devices = new[]
            {
                new DeviceStatus { UID = "100", IsBaseStation = true, NetworkID = 1, RadioSequence = 1 },
                new DeviceStatus { UID = "3", Basestation = "100", Index = 0 },
                new DeviceStatus { UID = "1", Basestation = "100", Index = 0 },
                new DeviceStatus { UID = "2", Basestation = "100", Index = 7 }
            };
            string address = Loopback.FreeAddress() + "connectormanagement";
            var binding = new NetTcpBinding(SecurityMode.None);
            _host = new ServiceHost(new ConnectorHub.ConnectorManagementService("hub1", new SatelliteConnections(), devices));
            _host.AddServiceEndpoint(typeof(IConnectorManagementAPISubscriptionService), binding, new Uri(address));
            _host.Open();

            var events = new List<string> { typeof(SubscribedEvent).FullName, typeof(ConnectedHandsetStatusListUpdateEvent).FullName, typeof(ConnectedBasestationStatusListUpdateEvent).FullName };
            _handsetManager.Proxy = new ConnectorManagementAPIProxyFactory().CreateInstance(string.Empty, "SystemManager", _handsetManager, events, binding, new EndpointAddress(address), false);
            _handsets = _handsetManager.Next<ConnectedHandsetStatusListUpdateEvent>(e => true).ChangedDevices;
            _handsetManager.Next<SubscribedEvent>(e => true);
        }

        public void Dispose()
        {
            _handsetManager.Proxy.Abort();
            _host.Abort();
        }

        [Fact]
        public void ReindexNumbersTheHandsetsInListOrderFromTheStartIndex()
        {
            var viewModel = new ReindexHandsetsViewModel(new ReindexView(), _handsetManager)
            {
                Handsets = new ObservableCollection<HandsetViewModel>(_handsets.Select(d => new HandsetViewModel(d))),
                StartIndex = 5
            };
            viewModel.ReindexHandsetsCommand.Execute(null);

            ConnectedHandsetStatusListUpdateEvent update = _handsetManager.Next<ConnectedHandsetStatusListUpdateEvent>(e => e.ChangedDevices.All(d => d.Index >= 5));
            Assert.Equal(_handsets.Select(d => d.UID), update.ChangedDevices.OrderBy(d => d.Index).Select(d => d.UID));
            Assert.Equal(new ushort?[] { 5, 6, 7 }, update.ChangedDevices.OrderBy(d => d.Index).Select(d => d.Index));
            Assert.All(update.ChangedDevices, d => Assert.False(d.DuplicateIndex));
        }

        [Fact]
        public void SetRadioSequenceChangesTheBasestationsSequence()
        {
            var viewModel = new SetRadioSequenceViewModel(new RadioSequenceView(), _handsetManager) { BasestationUID = 100, RadioSequence = 4 };
            viewModel.SetRadioSequenceCommand.Execute(null);

            DeviceStatus basestation = _handsetManager.Next<ConnectedBasestationStatusListUpdateEvent>(e => true).ChangedDevices.Single();
            Assert.Equal("100", basestation.UID);
            Assert.Equal((byte?)4, basestation.RadioSequence);
        }
    }
}
