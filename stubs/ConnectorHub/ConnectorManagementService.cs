// Stand-in for the Connector hub's connector management service (handsets, basestations, satellites), state in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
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
        private AlarmState _alarmMode = AlarmState.Off;

        public ConnectorManagementService(string hubUid, ISatelliteEndpointConfiguration satellites, IEnumerable<DeviceStatus> devices)
        {
            _hubUid = hubUid;
            _satellites = satellites;
            foreach (DeviceStatus device in devices)
                (device.IsBaseStation == true ? _basestations : _handsets)[device.UID] = device;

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

        // Buzzing and flashing are radio commands to the handsets: nothing the API reports back.
        public void RequestIdentificationMode(uint handsetUID, IdentificationMode mode)
        {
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
                    _handsets.Remove(handset.UID);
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
            _subscribers.Publish(new SatelliteListEvent(_hubUid, _satellites.GetSatelliteList()));
            return SatelliteConfigurationResult.Success;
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
