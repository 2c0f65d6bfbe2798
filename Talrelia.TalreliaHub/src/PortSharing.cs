/*
 * Runs a TCP listener on the base address and forwards each connection to a per-service port
 * chosen by Add. The constructor resolves the host to its first IPv4 address, starts listening and
 * begins accepting. Add reserves a free port for a service path and returns the address that
 * service is to listen on. Each accepted connection gets its own thread. That thread reads the
 * net.tcp preamble up to the via, looks up the port by the via's path, replays the bytes it read
 * to the service, then copies both directions until one side ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Talrelia.TalreliaHub
{
    /// <summary>
    /// Mono's net.tcp listeners cannot share a port, so each service listens on a port of its own and this
    /// passes every connection made to the base address on to the service its framing preamble's via names.
    /// </summary>
    public class PortSharing : IDisposable
    {
        private readonly IPAddress _ip;
        private readonly TcpListener _listener;
        private readonly Dictionary<string, int> _ports = new Dictionary<string, int>();

        public PortSharing(Uri baseAddress)
        {
            // First throws if the host has no IPv4 address.
            _ip = Dns.GetHostAddresses(baseAddress.DnsSafeHost).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            _listener = new TcpListener(_ip, baseAddress.Port);
            _listener.Start();
            _listener.BeginAcceptTcpClient(OnAccept, null);
        }

        /// <returns>the address the service at this address is to listen on</returns>
        public Uri Add(Uri address)
        {
            // Binding to port 0 lets the system pick a free port, which is released again at once
            // for the service to take.
            var free = new TcpListener(_ip, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            lock (_ports)
            {
                // Keyed by path only, so host and scheme do not matter; adding the same path again
                // replaces its port.
                _ports[address.AbsolutePath] = port;
            }
            return new UriBuilder(address) { Port = port }.Uri;
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private void OnAccept(IAsyncResult result)
        {
            TcpClient client;
            try
            {
                client = _listener.EndAcceptTcpClient(result);
                // The next accept starts before this client is handled, so new connections are
                // accepted while others are forwarded.
                _listener.BeginAcceptTcpClient(OnAccept, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            new Thread(() => Forward(client)) { IsBackground = true }.Start();
        }

        private void Forward(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                var preamble = new List<byte>();
                Func<int> next = () =>
                {
                    // Every byte read is also kept, so the service later receives the preamble
                    // unchanged.
                    int b = stream.ReadByte();
                    if (b < 0) throw new EndOfStreamException();
                    preamble.Add((byte)b);
                    return b;
                };

                // version record (0, major, minor), mode record (1, mode), then the via record (2, length, UTF-8 via)
                for (int i = 0; i < 6; i++) next();
                // The via length is a 7-bit variable-length integer, low group first, where a set
                // top bit means more bytes follow. Bytes 0x85 0x01 give 5 + (1 << 7) = 133. b
                // starts at 0x80 so the loop runs at least once.
                int length = 0;
                for (int shift = 0, b = 0x80; b >= 0x80; shift += 7)
                {
                    b = next();
                    length |= (b & 0x7F) << shift;
                }
                var via = new byte[length];
                for (int i = 0; i < length; i++) via[i] = (byte)next();

                int port;
                lock (_ports)
                {
                    // The via is parsed as a URI and matched on its path; an unknown path closes
                    // the client without a reply.
                    if (!_ports.TryGetValue(new Uri(Encoding.UTF8.GetString(via)).AbsolutePath, out port))
                    {
                        client.Close();
                        return;
                    }
                }
                var service = new TcpClient();
                service.Connect(_ip, port);
                NetworkStream serviceStream = service.GetStream();
                // The consumed preamble is written first, so the service sees the connection from
                // its very first byte.
                serviceStream.Write(preamble.ToArray(), 0, preamble.Count);
                // The service-to-client direction runs on a new thread, and the client-to-service
                // direction runs on this one.
                new Thread(() => Pump(serviceStream, stream, client, service)) { IsBackground = true }.Start();
                Pump(stream, serviceStream, client, service);
            }
            catch (Exception)
            {
                client.Close();
            }
        }

        private static void Pump(Stream from, Stream to, TcpClient client, TcpClient service)
        {
            try
            {
                from.CopyTo(to);
            }
            catch (Exception)
            {
            }
            // Whichever direction ends first closes both connections, which makes the copy in the
            // other direction end too.
            client.Close();
            service.Close();
        }
    }
}
