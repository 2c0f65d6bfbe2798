/*
 * Keeps one SatelliteConnection per satellite URI and acts as the connection manager for them.
 * Outgoing messages are queued on every connection, and incoming packets are raised through
 * MessageReceivedEvent one at a time. Each connection calls RefreshSatelliteInformation and
 * RefreshAccessPointList to publish fresh snapshots. ConnectToSatellites checks the licence and
 * then reconciles the dictionary with the requested addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BasestationRouterInterface;
using Talrelia.Licensing;
using Talrelia.Diagnostics;

namespace SatelliteConnectionManager
{
    public class SatelliteConnections : IConnectionManager, ISatelliteEndpointConfiguration, IDisposable
    {
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event ConnectionListChangedEventHandler ConnectionListChangedEvent = (name, idList) => { };
        public event SatelliteListChanged SatelliteListChangedEvent = (satelliteList) => { };

        public event MessageEventHandler MessageReceivedEvent = (data, basestation) => { };
        /// <summary>
        /// Serialises MessageReceivedEvent across the receive threads of different connections.
        /// </summary>
        private object _returnPacketSyncObject = new object();

        public SatelliteConnections()
        {
            _connections = new Dictionary<Uri, SatelliteConnection>();
            _licenceChecker = new LicenseCheck(null);
        }

        public string Name { get { return "SAT"; } }

        /// <summary>
        /// Does nothing; connections are created, and start their threads, in ConnectToSatellites.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Each connection frames and queues its own copy, and connections that are not subscribed
        /// drop the message.
        /// </summary>
        public void SendMessage(byte[] data)
        {
            lock (_connections)
            {
                foreach (SatelliteConnection connection in _connections.Values)
                {
                    connection.QueueMessageToSend(data);
                }
            }
        }

        public void Dispose()
        {
            foreach (IDisposable connection in _connections.Values)
            {
                connection.Dispose();
            }

        }

        /// <summary>
        /// Returns Unlicenced when the licence check fails and LicenceLimitExceeded when more
        /// addresses are requested than maxCount allows. Otherwise it diffs the requested addresses
        /// against the current ones; for example, current {A,B} and requested {B,C} dispose A,
        /// create C and leave B untouched.
        /// </summary>
        public InternalSatelliteConfigurationResult ConnectToSatellites(List<Uri> addresses)
        {
            uint maxCount;
            int leeway;
            if (_licenceChecker.AmILicensed(ProductId.Satellite, "2.1.0.3", out maxCount, out leeway) == false) {
                return InternalSatelliteConfigurationResult.Unlicenced;
            }
            if ((UInt32)addresses.Count > maxCount) {
                return InternalSatelliteConfigurationResult.LicenceLimitExceeded;
            }

            // The keys are copied first, so removing entries inside the lock does not disturb the
            // lazy Except sequences built from this list.
            List<Uri> currentAddresses = _connections.Keys.ToList();

            IEnumerable<Uri> toBeAdded = addresses.Except(currentAddresses);
            IEnumerable<Uri> toBeRemoved = currentAddresses.Except(addresses);

            lock (_connections)
            {
                foreach (Uri address in toBeRemoved)
                {
                    _connections[address].Dispose();
                    _connections.Remove(address);
                }

                foreach (Uri address in toBeAdded)
                {
                    // A connection whose constructor throws is logged and skipped, and the method
                    // still returns Success.
                    try
                    {
                        _connections.Add(address, new SatelliteConnection(address, this));
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Excpetion connecting to satellites : " + ex);
                    }
                }
            }

            RefreshAccessPointList();
            RefreshSatelliteInformation();

            return InternalSatelliteConfigurationResult.Success;
        }

        internal void RefreshSatelliteInformation()
        {
            SatelliteListChangedEvent(GetSatelliteList());
        }

        /// <summary>
        /// Builds a snapshot under the lock, reading each connection's properties once.
        /// </summary>
        public List<SatelliteInfo> GetSatelliteList()
        {
            List<SatelliteInfo> satelliteList = new List<SatelliteInfo>();
            lock (_connections)
            {
                foreach (SatelliteConnection connection in _connections.Values)
                {
                    satelliteList.Add(new SatelliteInfo
                    {
                        Address = connection.Address,
                        DataPort = connection.DataPort,
                        Connected = connection.Connected,
                        LastPingResult = connection.LastPing,
                        SendQueueLength = connection.SendQueueLength,
                        Location = connection.SatelliteLocation
                    });
                }
            }
            return satelliteList;
        }

        internal void HandleReturnPacket(byte [] returnPacket, BasestationConnectionInfo originatingBasestation)
        {
            lock (_returnPacketSyncObject)
            {
                MessageReceivedEvent(returnPacket, originatingBasestation);
            }
        }

        /// <summary>
        /// Flattens every connection's UIDs into one list, tagging each with its satellite's
        /// location, and raises it under the name "SAT".
        /// </summary>
        internal void RefreshAccessPointList()
        {
            List<BasestationConnectionInfo> basestationList = new List<BasestationConnectionInfo>();
            lock (_connections)
            {
                foreach (SatelliteConnection connection in _connections.Values)
                {
                    foreach (uint uid in connection.BasestationUIDList)
                    {
                        basestationList.Add(new BasestationConnectionInfo { BasestationUID = uid, LocationDescription = connection.SatelliteLocation });
                    }
                }
            }
            ConnectionListChangedEvent(Name, basestationList);
        }

        private Dictionary<Uri, SatelliteConnection> _connections;

        private LicenseCheck _licenceChecker;

    }
}
