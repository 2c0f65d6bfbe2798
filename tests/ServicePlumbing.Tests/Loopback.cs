using System.Net;
using System.Net.Sockets;
using System.ServiceModel;

namespace ServicePlumbing.Tests
{
    public static class Loopback
    {
        public static string FreeAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://127.0.0.1:" + port;
        }

        public static ServiceHost Host<TContract>(object service, string address)
        {
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(TContract), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            return host;
        }
    }
}
