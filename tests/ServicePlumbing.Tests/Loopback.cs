using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Xunit;

// the WCF of Mono loses requests that race each other on a fresh host: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
            host.AddServiceEndpoint(typeof(TContract), new NetTcpBinding(SecurityMode.None) { SendTimeout = System.TimeSpan.FromSeconds(3) }, address);
            host.Open();
            return host;
        }
    }
}
