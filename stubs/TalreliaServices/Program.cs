// Stand-in program: hosts the in-memory stand-ins of the servers the repo holds only as contracts and proxies, and with them,
// at the same base address on the same port, the real services of TalreliaServicesHost.
using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel.Configuration;
using System.Threading;
using Talrelia.TalreliaHub;
using TalreliaServicesHost;

namespace TalreliaServicesStandIn
{
    class Program
    {
        static void Main()
        {
            string baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            // every service the services call is served here
            foreach (ChannelEndpointElement endpoint in ((ClientSection)ConfigurationManager.GetSection("system.serviceModel/client")).Endpoints)
            {
                endpoint.Address = new Uri(baseAddress + endpoint.Address.AbsolutePath);
            }
            var portSharing = new PortSharing(new Uri(baseAddress));
            using (var standIns = new StandInHost(baseAddress, portSharing))
            using (var services = new ServicesHost(baseAddress, portSharing))
            {
                standIns.SubscribeToOtherServices();
                services.ConnectToHubs(ConfigurationManager.AppSettings["HubEndpoints"].Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList());
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("Service stand-ins and Talrelia services at " + baseAddress + " (Ctrl+C stops)");
                stop.WaitOne();
            }
        }
    }
}
