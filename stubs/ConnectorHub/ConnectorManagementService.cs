// Stand-in for the Connector hub's connector management service: the basestations of the hub's satellites and the handsets heard
// through them, with the requested changes kept in memory; satellites are configured on the hub's own satellite manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using BasestationRouterInterface;
using ConnectorMessaging;
using ConnectorManagementAPI;
using SatelliteConnectionManager;
using SubscriptionServices;

namespace ConnectorHub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ConnectorManagementService : IConnectorManagementAPISubscriptionService
    {
        private readonly string _hubUid;
        private readonly ISatelliteEndpointConfiguration _satellites;
        private readonly SubscriberAccess _subscribers = new SubscriberAccess();
        private readonly Dictionary<string, DeviceStatus> _handsets = new Dictionary<string, DeviceStatus>();
        private readonly Dictionary<string, DeviceStatus> _basestations = new Dictionary<string, DeviceStatus>();
        private readonly Dictionary<string, IdentificationMode> _identification = new Dictionary<string, IdentificationMode>();
        private AlarmState _alarmMode = AlarmState.Off;

        public ConnectorManagementService(string hubUid, ISatelliteEndpointConfiguration satellites)
        {
            _hubUid = hubUid;
            _satellites = satellites;
            var connections = (IConnectionManager)satellites;
            connections.ConnectionListChangedEvent += OnBasestationsChanged;
            connections.MessageReceivedEvent += OnMessage;
            satellites.SatelliteListChangedEvent += list => _subscribers.Publish(new SatelliteListEvent(_hubUid, list));

            _subscribers.RegisterGetForType(typeof(ConnectedHandsetStatusListUpdateEvent).FullName, () => HandsetUpdate(new List<DeviceStatus>(), _handsets.Values));
            _subscribers.RegisterGetForType(typeof(ConnectedBasestationStatusListUpdateEvent).FullName, () => BasestationUpdate(_basestations.Values));
            _subscribers.RegisterGetForType(typeof(AlarmStateEvent).FullName, () => new AlarmStateEvent(_hubUid, _alarmMode));
            _subscribers.RegisterGetForType(typeof(SatelliteListEvent).FullName, () => new SatelliteListEvent(_hubUid, _satellites.GetSatelliteList()));
        }

        public List<EventBase> Subscribe(List<string> eventTypes, string subscriberName)
        {
            lock (_handsets)
                return _subscribers.Subscribe(eventTypes, subscriberName);
        }

        public void KeepAlive()
        {
        }

        // Handset 0 is every handset; a handset buzzes or flashes while its mode is not Off.
        public void RequestIdentificationMode(uint handsetUID, IdentificationMode mode)
        {
            lock (_handsets)
            {
                foreach (string uid in handsetUID == 0 ? _handsets.Keys.ToList() : new List<string> { handsetUID.ToString() })
                {
                    _identification[uid] = mode;
                    Console.WriteLine("Handset " + uid + " identification " + mode);
                }
            }
        }

        public void RequestAlarmMode(AlarmState mode)
        {
            _alarmMode = mode;
            _subscribers.Publish(new AlarmStateEvent(_hubUid, mode));
        }

        public void RequestChangeNetworkID(uint basestationUID, int networkID)
        {
            ChangeBasestation(basestationUID, b => b.NetworkID = (ushort)networkID);
        }

        public void RequestChangeRadioSequence(uint basestationUID, int radioSequence)
        {
            ChangeBasestation(basestationUID, b => b.RadioSequence = (byte)radioSequence);
        }

        public void RequestReindex(uint handsetUID, int index)
        {
            lock (_handsets)
            {
                DeviceStatus handset;
                if (!_handsets.TryGetValue(handsetUID.ToString(), out handset))
                    return;
                handset.Index = (ushort)index;
                foreach (DeviceStatus h in _handsets.Values)
                    h.DuplicateIndex = h.Index != 0 && _handsets.Values.Count(o => o.Index == h.Index) > 1;
                _subscribers.Publish(HandsetUpdate(new List<DeviceStatus>(), _handsets.Values));
            }
        }

        public void RequestPowerOff()
        {
            lock (_handsets)
            {
                foreach (DeviceStatus handset in _handsets.Values)
                    handset.Disconnected = true;
                _subscribers.Publish(HandsetUpdate(new List<DeviceStatus>(), _handsets.Values));
            }
        }

        public void PurgeDisconnectedHandsets()
        {
            lock (_handsets)
            {
                List<DeviceStatus> removed = _handsets.Values.Where(h => h.Disconnected).ToList();
                foreach (DeviceStatus handset in removed)
                {
                    _handsets.Remove(handset.UID);
                    _identification.Remove(handset.UID);
                }
                _subscribers.Publish(HandsetUpdate(removed, new DeviceStatus[0]));
            }
        }

        public SatelliteConfigurationResult ConfigureSatelliteAddresses(List<Uri> addresses)
        {
            switch (_satellites.ConnectToSatellites(addresses))
            {
                case InternalSatelliteConfigurationResult.Unlicenced:
                    return SatelliteConfigurationResult.NotLicenced;
                case InternalSatelliteConfigurationResult.LicenceLimitExceeded:
                    return SatelliteConfigurationResult.TooMany;
            }
            return SatelliteConfigurationResult.Success;
        }

        // The basestations now behind the satellites: new ones are connected, gone ones removed
        private void OnBasestationsChanged(string connectionManagerName, List<BasestationConnectionInfo> connections)
        {
            lock (_handsets)
            {
                List<DeviceStatus> removed = _basestations.Values.Where(b => connections.All(c => c.BasestationUID.ToString() != b.UID)).ToList();
                foreach (DeviceStatus basestation in removed)
                    _basestations.Remove(basestation.UID);
                foreach (BasestationConnectionInfo connection in connections)
                {
                    DeviceStatus basestation;
                    if (!_basestations.TryGetValue(connection.BasestationUID.ToString(), out basestation))
                        _basestations[connection.BasestationUID.ToString()] = basestation = new DeviceStatus { UID = connection.BasestationUID.ToString(), IsBaseStation = true, NetworkID = 0, RadioSequence = 0 };
                    basestation.Location = connection.LocationDescription;
                }
                _subscribers.Publish(new ConnectedBasestationStatusListUpdateEvent(_hubUid, removed, _basestations.Values.ToList()));
            }
        }

        // A message from another address than its basestation's was heard from a handset
        private void OnMessage(byte[] message, BasestationConnectionInfo basestation)
        {
            string uid = MessageHelpers.ExtractMessageAddress(message).ToString();
            if (uid == basestation.BasestationUID.ToString())
                return;
            lock (_handsets)
            {
                DeviceStatus handset;
                if (!_handsets.TryGetValue(uid, out handset))
                    _handsets[uid] = handset = new DeviceStatus { UID = uid, Index = 0, Disconnected = true };
                if (!handset.Disconnected && handset.Basestation == basestation.BasestationUID.ToString())
                    return;
                handset.Disconnected = false;
                handset.Basestation = basestation.BasestationUID.ToString();
                handset.Location = basestation.LocationDescription;
                _subscribers.Publish(HandsetUpdate(new List<DeviceStatus>(), new[] { handset }));
            }
        }

        private void ChangeBasestation(uint basestationUID, Action<DeviceStatus> change)
        {
            lock (_handsets)
            {
                DeviceStatus basestation;
                if (!_basestations.TryGetValue(basestationUID.ToString(), out basestation))
                    return;
                change(basestation);
                _subscribers.Publish(BasestationUpdate(new[] { basestation }));
            }
        }

        private EventBase HandsetUpdate(List<DeviceStatus> removed, IEnumerable<DeviceStatus> changed)
        {
            return new ConnectedHandsetStatusListUpdateEvent(_hubUid, removed, changed.ToList());
        }

        private EventBase BasestationUpdate(IEnumerable<DeviceStatus> changed)
        {
            return new ConnectedBasestationStatusListUpdateEvent(_hubUid, new List<DeviceStatus>(), changed.ToList());
        }
    }
}
