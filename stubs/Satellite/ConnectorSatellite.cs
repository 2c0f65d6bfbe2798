// Stand-in for a Connector satellite PC (a device relaying basestation radio packets): information service plus TCP data port on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using SubscriptionServices;
using TALRELIAConnectorSatellite;

namespace Satellite
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ConnectorSatellite : ISatelliteInformationSubscriptionService, IDisposable
    {
        private readonly string _location;
        private readonly List<uint> _basestations;
        private readonly SubscriberAccess _subscribers = new SubscriberAccess();
        private readonly ServiceHost _host;
        private readonly TcpListener _dataListener;
        private readonly Crc32 _crc32 = new Crc32();
        private Socket _hub;
        private readonly ManualResetEvent _hubConnected = new ManualResetEvent(false);

        /// <summary>The radio messages the hub sent, with a good checksum, in order.</summary>
        public readonly List<byte[]> Received = new List<byte[]>();

        public ConnectorSatellite(int port, string location, List<uint> basestations)
        {
            _location = location;
            _basestations = basestations;
            _dataListener = new TcpListener(IPAddress.Loopback, 0);
            _dataListener.Start();
            new Thread(ReceiveFromHub) { IsBackground = true }.Start();

            SatelliteInformationSubscriptionServiceProxy.RegisterKnownTypes();
            _subscribers.RegisterGetForType(typeof(SatelliteConnectionStatusEvent).FullName, () => new SatelliteConnectionStatusEvent(location, location, DataPort));
            _subscribers.RegisterGetForType(typeof(BasestationListEvent).FullName, () => new BasestationListEvent(location, _basestations));
            _host = new ServiceHost(this);
            _host.AddServiceEndpoint(typeof(ISatelliteInformationSubscriptionService), new NetTcpBinding(SecurityMode.None), Address(port));
            _host.Open();
        }

        public static string Address(int port)
        {
            return "net.tcp://127.0.0.1:" + port + "/satellite/";
        }

        public int DataPort
        {
            get { return ((IPEndPoint)_dataListener.LocalEndpoint).Port; }
        }

        public List<EventBase> Subscribe(List<string> eventTypes, string subscriberName)
        {
            // SatelliteConnectionManager lists the basestations at the satellite's location when their list comes: the location (connection status) goes first
            return _subscribers.Subscribe(eventTypes, subscriberName).OrderBy(e => e is BasestationListEvent).ToList();
        }

        public void KeepAlive()
        {
        }

        /// <summary>Passes a radio message heard by one of the basestations to the hub.</summary>
        public void SendToHub(uint basestation, byte[] message)
        {
            var packet = new List<byte>(BitConverter.GetBytes((ushort)(message.Length + 4)));
            packet.AddRange(BitConverter.GetBytes(basestation));
            packet.AddRange(message);
            _hubConnected.WaitOne(10000);
            _hub.Send(packet.ToArray());
        }

        private void ReceiveFromHub()
        {
            try
            {
                _hub = _dataListener.AcceptSocket();
                _hubConnected.Set();
                var stream = new NetworkStream(_hub);
                var reader = new BinaryReader(stream);
                while (true)
                {
                    int length = reader.ReadUInt16();
                    byte[] packet = reader.ReadBytes(length);
                    byte[] message = new byte[length - 4];
                    Buffer.BlockCopy(packet, 4, message, 0, message.Length);
                    if (BitConverter.ToUInt32(_crc32.ComputeChecksumBytes(message, 0), 0) != BitConverter.ToUInt32(packet, 0))
                    {
                        Console.WriteLine("Packet with a bad checksum dropped");
                        continue;
                    }
                    lock (Received)
                    {
                        Received.Add(message);
                        Monitor.PulseAll(Received);
                    }
                    Console.WriteLine("Radio message " + BitConverter.ToString(message));
                }
            }
            catch (Exception)
            {
                // hub gone or stand-in disposed
            }
        }

        public void Dispose()
        {
            _host.Abort();
            _dataListener.Stop();
            if (_hub != null) _hub.Close();
        }
    }
}
