/*
 * Supplies the hub's identity and status to the API services. The machine name serves as the hub
 * UID, which the information service reports together with the API version. The monitor records
 * which handset addresses have been heard through the basestation router, and which basestations
 * each connection manager reports. It subscribes to the router and to every connection manager's
 * list-changed event in its constructor, so it starts collecting as soon as it is built. Its
 * handset set and its basestation map each have their own lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using APIInterfaces;
using BasestationRouterInterface;
using ConnectorMessaging;
using HandsetState;

namespace Talrelia.TalreliaHub
{
    public class HubUID : IHubUID
    {
        public string GetHubUID()
        {
            return Environment.MachineName;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class APIInterfaceInformationService : IAPIInterfaceInformation
    {
        private readonly string _hubUid;

        public APIInterfaceInformationService(IHubUID uidProvider)
        {
            // The UID is read once at construction and reused for every call.
            _hubUid = uidProvider.GetHubUID();
        }

        public InterfaceInformation GetInterfaceInformation()
        {
            // The display name is the UID itself.
            return new InterfaceInformation { APIVersion = VersionConstants.APIInterfaceVersion, HubUid = _hubUid, DisplayName = _hubUid };
        }
    }

    /// <summary>
    /// Keeps the basestations the connection managers report and the handsets heard through the router.
    /// </summary>
    public class HandsetStatusMonitor : IHandsetStatusMonitor, IBasestationMonitor, IMessageCallback
    {
        private readonly HashSet<uint> _handsets = new HashSet<uint>();
        private readonly Dictionary<string, List<uint>> _basestations = new Dictionary<string, List<uint>>();

        public event EventHandler<UpdateData> HubStatusUpdatedEvent = delegate { };

        public HandsetStatusMonitor(IBasestationRouter router, IEnumerable<IConnectionManager> connectionManagers)
        {
            router.SubscribeForAllInboundMessages(this);
            foreach (IConnectionManager connectionManager in connectionManagers)
            {
                connectionManager.ConnectionListChangedEvent += OnConnectionListChanged;
            }
        }

        public void OnNewMessage(byte[] message, uint basestation, string location)
        {
            uint address = MessageHelpers.ExtractMessageAddress(message);
            // A message whose address equals the basestation that delivered it is that
            // basestation's own traffic, so only other addresses are recorded; the set ignores
            // repeats.
            if (address != basestation)
            {
                lock (_handsets)
                {
                    _handsets.Add(address);
                }
            }
        }

        /// <summary>A handset is named by a DeviceIdentity holding its radio address in hex.</summary>
        public uint LookupHandsetAddressFromIdentity(IIdentity identity)
        {
            var device = identity as DeviceIdentity;
            uint address;
            lock (_handsets)
            {
                // The DeviceId is parsed as hexadecimal, so "1A2B" gives 6699. A
                // non-DeviceIdentity, an unparsable ID or an address never heard each fall through
                // to HandsetNotFoundException.
                if (device != null && uint.TryParse(device.DeviceId, NumberStyles.HexNumber, null, out address) && _handsets.Contains(address))
                {
                    return address;
                }
            }
            throw new HandsetNotFoundException();
        }

        public List<IIdentity> GetHandsetIdentities()
        {
            lock (_handsets)
            {
                // Uppercase hex with no padding, the same form the lookup parses, so 6699 becomes
                // "1A2B".
                return _handsets.Select(a => (IIdentity)new DeviceIdentity(a.ToString("X"))).ToList();
            }
        }

        private void OnConnectionListChanged(string connectionManagerName, List<BasestationConnectionInfo> connections)
        {
            List<uint> now = connections.Select(c => c.BasestationUID).ToList();
            List<uint> before;
            lock (_basestations)
            {
                // A manager seen for the first time has an empty previous list, so every
                // basestation it reports counts as added.
                if (!_basestations.TryGetValue(connectionManagerName, out before))
                {
                    before = new List<uint>();
                }
                _basestations[connectionManagerName] = now;
            }
            // The event is raised outside the lock, and the diff is by UID: before {1,2} and now
            // {2,3} give Added {3} and Removed {1}.
            HubStatusUpdatedEvent(this, new UpdateData
            {
                Added = now.Except(before).Select(uid => new BaseStation { UID = uid }).ToList(),
                Removed = before.Except(now).Select(uid => new BaseStation { UID = uid }).ToList()
            });
        }
    }
}
