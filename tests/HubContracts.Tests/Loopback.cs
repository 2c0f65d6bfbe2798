using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;

namespace HubContracts.Tests
{
    internal static class Loopback
    {
        /// <summary>A net.tcp base address on 127.0.0.1 with a free port, ending in '/' as hub addresses do.</summary>
        public static string FreeAddress()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://127.0.0.1:" + port + "/hub/";
        }

        public static ServiceHost Host(object service, Type contract, string address)
        {
            ServiceHost host = new ServiceHost(service, new Uri(address));
            host.AddServiceEndpoint(contract, new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            return host;
        }
    }
}
