/*
 * Maintains one satellite link. A WCF net.tcp subscription proxy delivers events through an
 * EventDispatcher to handlers that update the location, the data port and the basestation UID
 * list, and then notify the parent SatelliteConnections. When the subscription succeeds, a raw TCP
 * data socket is opened to the satellite's IPv4 address. A send thread drains a queue of
 * CRC-framed packets onto that socket, and a receive thread reads length-prefixed frames and
 * passes them to the parent. A self-rearming timer pings the host, and the _running flag, cleared
 * by Dispose, stops both threads and the ping cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SubscriptionServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using TALRELIAConnectorSatellite;
using Talrelia.Diagnostics;
using System.Net.Sockets;
using System.Net;
using System.Collections.Concurrent;
using System.Threading;
using System.Timers;
using System.Net.NetworkInformation;

namespace SatelliteConnectionManager
{
    internal class SatelliteConnection : ISubscriptionEvent, IDisposable
    {
        private ISatelliteInformationSubscriptionServiceProxy _proxy;
        private EventDispatcher _eventDispatcher;
        private SatelliteConnections _parent;

        /// <summary>
        /// Holds fully framed packets built by QueueMessageToSend and drained by SendPacketsThread;
        /// a concurrent queue is used because callers and the send thread run on different threads.
        /// </summary>
        private ConcurrentQueue<byte[]> _packetsToSendQueue;

        private Uri _satelliteUri;
        private string _satelliteLocation;
        private List<uint> _basestationUIDList;

        private Crc32 _crc32 = new Crc32();

        /// <summary>
        /// Milliseconds: the ping reply timeout and the delay before the next ping after a success;
        /// PING_ERROR_WAIT is the delay after any failure.
        /// </summary>
        private const int PING_TIMEOUT = 10000;
        private const int PING_ERROR_WAIT = 30000;

        public SatelliteConnection(Uri address, SatelliteConnections parent)
        {
            _parent = parent;

            _basestationUIDList = new List<uint>();
            _satelliteLocation = "UNKNOWN";
            _packetsToSendQueue = new ConcurrentQueue<byte[]>();
            _satelliteUri = address;
            // Only the host part is kept; HandleSubscribedEvent resolves it through DNS to open
            // the data socket.
            _satelliteIP = _satelliteUri.Host;
            // Stays 0 until a SatelliteConnectionStatusEvent reports the satellite's data port,
            // and the data socket connects to whatever value is current at subscription time.
            _dataPort = 0;

            // Handlers are registered before the proxy is created at the end of the constructor,
            // because the proxy is given this object as its event sink and forwards events through
            // OnEvent.
            _eventDispatcher = new EventDispatcher(this);
            _eventDispatcher.RegisterHandlerForType(typeof(SubscribedEvent), HandleSubscribedEvent);
            _eventDispatcher.RegisterHandlerForType(typeof(FaultedEvent), HandleFaultedEvent);
            _eventDispatcher.RegisterHandlerForType(typeof(SatelliteConnectionStatusEvent), SatelliteConnectionStatusEvent);
            _eventDispatcher.RegisterHandlerForType(typeof(BasestationListEvent), HandleBasestationListEvent);

            _lastPingResult = String.Empty;

            _ping = new Ping();
            _pingTimer = new System.Timers.Timer();
            _pingTimer.AutoReset = false;
            _pingTimer.Elapsed += new ElapsedEventHandler(Ping);
            // Staggers the first ping between 10000 and 19999 ms; for example, Next returning 2500
            // gives 12500 ms. AutoReset is false, so each ping schedules the next one itself.
            _pingTimer.Interval = PING_TIMEOUT + (new Random()).Next(PING_TIMEOUT);
            _pingTimer.Start();

            // Set before the threads start, because both loops exit as soon as they see it false.
            _running = true;
            ThreadStart sendPacketsDelegate = new ThreadStart(SendPacketsThread);
            Thread sendPacketsThread = new Thread(sendPacketsDelegate);
            sendPacketsThread.Start();

            ThreadStart receivePacketsDelegate = new ThreadStart(ReceivePacketsThread);
            Thread receivePacketsThread = new Thread(receivePacketsDelegate);
            receivePacketsThread.Start();


            // The subscription asks only for these two event types, identified by their full type
            // names.
            List<string> eventNames = new List<string>();
            eventNames.Add(typeof(BasestationListEvent).FullName);
            eventNames.Add(typeof(SatelliteConnectionStatusEvent).FullName);

            EndpointAddress endpointAddress = new EndpointAddress(_satelliteUri, EndpointIdentity.CreateSpnIdentity(String.Empty));
            NetTcpBinding tcpBinding = new NetTcpBinding();
            tcpBinding.OpenTimeout = new TimeSpan(0, 0, 10);
            if (tcpBinding.ReliableSession != null) // Mono's NetTcpBinding has no reliable session
            {
            tcpBinding.ReliableSession.InactivityTimeout = new TimeSpan(0, 0, 30);
            tcpBinding.ReliableSession.Enabled = true;
            }
            tcpBinding.Security.Mode = SecurityMode.None;

            // The proxy receives this object as its ISubscriptionEvent callback, so its
            // subscribed, faulted and data events all arrive through OnEvent.
            _proxy = new SatelliteInformationSubscriptionServiceProxy(String.Empty, Environment.MachineName, this, eventNames, tcpBinding, endpointAddress);
        }

        /// <summary>
        /// Clearing _running makes the send and receive loops end on their next check and makes any
        /// later ping callback return without rearming the timer.
        /// </summary>
        public void Dispose()
        {
            _eventDispatcher.Dispose();
            _running = false;

            _proxy.Dispose();
            if (_clientSocket != null)
            {
                _clientSocket.Close();
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while
        /// HandleBasestationListEvent or HandleFaultedEvent rewrites the list.
        /// </summary>
        internal List<uint> BasestationUIDList
        {
            get
            {
                lock(_basestationUIDList)
                {
                    return new List<uint>(_basestationUIDList);
                }
            }
        }

        /// <summary>
        /// Reflects the subscription state of the proxy, not whether the data socket is connected.
        /// </summary>
        internal bool Connected
        {
            get
            {
                return _proxy.Subscribed;
            }
        }

        internal Uri Address
        {
            get
            {
                return _satelliteUri;

            }
        }

        internal int DataPort
        {
            get
            {
                return _dataPort;
            }
        }

        internal string SatelliteLocation
        {
            get
            {
                return _satelliteLocation;
            }
        }

        /// <summary>
        /// Holds a round-trip time such as "42 ms", a ping status name, an exception message or
        /// "FAILED"; it is empty until the first ping finishes.
        /// </summary>
        internal string LastPing {
            get
            {

                return _lastPingResult;
            }
        }

        internal int SendQueueLength
        {
            get
            {
                return _packetsToSendQueue.Count;
            }
        }
        
        #region ISubscriptionEvent Members

        public void OnEvent(EventBase payload)
        {
            _eventDispatcher.DispatchEvent(payload);
        }

        #endregion

        /// <summary>
        /// Records the location that is attached to every received packet and the data port that
        /// the next data-socket connect will use.
        /// </summary>
        private void SatelliteConnectionStatusEvent(EventBase theEvent)
        {
            SatelliteConnectionStatusEvent connectionStatusEvent = theEvent as SatelliteConnectionStatusEvent;
            if(connectionStatusEvent != null)
            {
                _satelliteLocation = connectionStatusEvent.Location;
                _dataPort = connectionStatusEvent.DataPort;
            }
        }

        /// <summary>
        /// Resolves the satellite host, takes the first IPv4 address and connects a TCP socket to
        /// the current data port. Any exception is logged and not rethrown; if Connect throws,
        /// _clientSocket is left unconnected, so both worker threads keep idling.
        /// </summary>
        private void HandleSubscribedEvent(EventBase theEvent)
        {
            try
            {
                Log.Info("Subscribed to Satellite");

                IPAddress[] addresses = System.Net.Dns.GetHostAddresses(_satelliteIP);

                // Only an IPv4 address is usable, because the socket is created with
                // AddressFamily.InterNetwork.
                IPAddress selectedIP = addresses.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                if (selectedIP != null)
                {
                    IPEndPoint satelliteIPEndPoint = new IPEndPoint(selectedIP, _dataPort);
                    _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sentCount = 0;
                    _clientSocket.Connect(satelliteIPEndPoint);
                    Log.Info("Socket connected to Satellite");
                }
                else
                {
                    Log.Info("Failed to resolve ip address of satellite");
                }

                _parent.RefreshSatelliteInformation();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Clears the cached state and drops the data socket; with _clientSocket null, both worker
        /// threads go back to sleeping until a new subscription connects.
        /// </summary>
        private void HandleFaultedEvent(EventBase theEvent)
        {
            lock (_basestationUIDList)
            {
                _basestationUIDList.Clear();
                _satelliteLocation = "UNKNOWN";
                
            }

            if (_clientSocket != null)
            {
                _clientSocket.Dispose();
                _clientSocket = null;
            }
            _parent.RefreshSatelliteInformation();
            _parent.RefreshAccessPointList();
        }

        /// <summary>
        /// Replaces the whole UID list under the lock, then has the parent rebuild its combined
        /// access-point list.
        /// </summary>
        private void HandleBasestationListEvent(EventBase theEvent)
        {
            BasestationListEvent basestationListEvent = theEvent as BasestationListEvent;
            lock (_basestationUIDList)
            {
                _basestationUIDList.Clear();
                foreach (UInt32 uid in basestationListEvent.BasestationUIDs)
                {
                    _basestationUIDList.Add(uid);
                }
            }

            _parent.RefreshAccessPointList();
        }

        /// <summary>
        /// Builds the frame [2-byte packet length][4-byte CRC][payload]. Data is queued only while
        /// the proxy is subscribed; otherwise it is dropped without notice. For example, 10 data
        /// bytes give messageLen 10, packetLen 14 and a 16-byte buffer.
        /// </summary>
        internal void QueueMessageToSend(byte[] data)
        {
            if (_proxy.Subscribed == true)
            {
                // The payload is cut to 38 bytes, so 50 input bytes yield a messageLen of 38 and
                // the extra 12 bytes are not sent.
                ushort messageLen = (ushort)(data.Length < 38 ? data.Length : 38); // Maximum 38 Byte Payload
                ushort packetLen = (ushort)(messageLen + 4); // Add crc

                byte[] crcPadded = new byte[packetLen + 2];

                Buffer.BlockCopy(data, 0, crcPadded, 6, messageLen);

                // The checksum comes from _crc32, given the buffer and offset 6, where the payload
                // starts. It is written at offset 2, and packetLen is written in host byte order
                // at offset 0.
                byte[] crc = _crc32.ComputeChecksumBytes(crcPadded, 6);
                Buffer.BlockCopy(crc, 0, crcPadded, 2, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(packetLen), 0, crcPadded, 0, 2);

                _packetsToSendQueue.Enqueue(crcPadded);
            }
        }

        /// <summary>
        /// Counts Send calls that returned since the last connect; HandleSubscribedEvent resets it
        /// to 0.
        /// </summary>
        private int sentCount;

        /// <summary>
        /// Polls every 5 ms and empties the whole queue once the socket is connected. A packet
        /// whose Send throws has already been dequeued, so it is logged and not queued again.
        /// </summary>
        private void SendPacketsThread()
        {
            while (_running == true)
            {
                if (_packetsToSendQueue.Count != 0 && _clientSocket != null && _clientSocket.Connected == true)
                {
                    while (_packetsToSendQueue.Count != 0)
                    {
                        byte[] packetToSend;
                        if (_packetsToSendQueue.TryDequeue(out packetToSend))
                        {
                            try
                            {
                                int sent = _clientSocket.Send(packetToSend);
                                if(sent != packetToSend.Length)
                                {
                                    Log.Info("didn't send all!!!");
                                }
                                sentCount++;
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Exception in sendpacketsthread : " + ex);
                            }
                        }
                    }
                }
                else
                {
                    Thread.Sleep(5);
                }
            }
        }

        /// <summary>
        /// Reads frames of [2-byte length][length bytes]. The first 4 bytes of the body are the
        /// basestation UID and the rest is the message, passed to the parent in a 38-byte buffer.
        /// </summary>
        private void ReceivePacketsThread()
        {
            int recCount = 0;
            while (_running == true)
            {
                if (_clientSocket != null && _clientSocket.Connected == true)
                {
                    byte[] head = new byte[2];
                    try
                    {
                        int rec = 0;
                        int currentRec = 0;
                        // Receive can return fewer bytes than requested, so the loop keeps reading
                        // until the header is full or Receive returns 0, which means the peer
                        // closed the connection.
                        rec = currentRec = _clientSocket.Receive(head);

                        while (currentRec < head.Length && rec > 0) {
                            rec = _clientSocket.Receive(head, currentRec, head.Length - currentRec, SocketFlags.None);
                            currentRec += rec;
                        }

                        // After Close, the socket no longer reports Connected, so the loop idles
                        // until a later subscription opens a new socket.
                        if (currentRec < head.Length) {
                            Log.Info("Satellite closed the data socket");
                            _clientSocket.Close();
                            continue;
                        }

                        // The length is read in host byte order; on a little-endian machine the
                        // header bytes 0x14 0x00 mean a 20-byte body.
                        UInt16 messageLen = BitConverter.ToUInt16(head, 0);
                        byte[] data = new byte[messageLen];
                        recCount++;

                        currentRec = 0;
                        rec = currentRec = _clientSocket.Receive(data);
                        int loopCount = 0;
                        while (currentRec < messageLen && rec > 0) {
                            rec = _clientSocket.Receive(data, currentRec, messageLen - currentRec, SocketFlags.None);
                            currentRec += rec;

                            if (loopCount++ > 0) {
                                Log.Info("looped on rec");
                            }
                        }

                        // For a 20-byte body, the UID comes from bytes 0 to 3, the next 16 bytes
                        // are copied into messageData, and its last 22 bytes stay zero. A body
                        // shorter than 4 bytes or longer than 42 makes these calls throw, and the
                        // catch below logs the error.
                        UInt32 basestationUID = BitConverter.ToUInt32(data, 0);

                        byte[] messageData = new byte[38];
                        Buffer.BlockCopy(data, 4, messageData, 0, data.Length - 4);
                        // The location is read when the packet is handled, so packets carry
                        // whatever location the last status event set.
                        _parent.HandleReturnPacket(messageData, new BasestationRouterInterface.BasestationConnectionInfo
                        {
                             LocationDescription = _satelliteLocation,
                             BasestationUID = basestationUID
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Exception in readpacketsthread : " + ex);
                    }
                }
                else
                {
                    Thread.Sleep(5);
                }
            }
        }

        private String _satelliteIP;
        private int _dataPort;
        System.Timers.Timer _pingTimer;
        Ping _ping;
        String _lastPingResult;

        /// <summary>
        /// Runs on a timer thread. A successful reply schedules the next ping after PING_TIMEOUT,
        /// and a failed status or an exception schedules it after PING_ERROR_WAIT. The result is
        /// then published through the parent's satellite list.
        /// </summary>
        private void Ping(object sender, EventArgs ev)
        {
            // Once Dispose has cleared _running, returning here without restarting the timer ends
            // the ping cycle.
            if (!_running)
                return;

            try
            {
                Log.Info("Pinging " + Address.DnsSafeHost);
                PingReply reply = _ping.Send(Address.DnsSafeHost, PING_TIMEOUT);
                if (reply.Status == IPStatus.Success)
                {
                    _lastPingResult = reply.RoundtripTime.ToString() + " ms";
                    _pingTimer.Interval = PING_TIMEOUT;
                }
                else {
                    _lastPingResult = reply.Status.ToString();
                    _pingTimer.Interval = PING_ERROR_WAIT;
                }
            }
            catch (PingException ex)
            {
                _lastPingResult = ex.InnerException.Message;
                _pingTimer.Interval = PING_ERROR_WAIT;
            }
            catch
            {
                _lastPingResult = "FAILED";
                _pingTimer.Interval = PING_ERROR_WAIT;
            }
            Log.Info(Address.DnsSafeHost + ": " + _lastPingResult);
            _parent.RefreshSatelliteInformation();

            // The timer must be started again because AutoReset is false, and it is started only
            // if it is not already enabled.
            if (!_pingTimer.Enabled) {
                _pingTimer.Start();
            }
        }

        /// <summary>
        /// Read by the worker threads and the ping callback without a lock; set true in the
        /// constructor and false in Dispose.
        /// </summary>
        private bool _running;
        private Socket _clientSocket;
    }
}
