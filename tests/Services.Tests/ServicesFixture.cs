using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel.Configuration;
using Talrelia.TalreliaHub;
using TalreliaServicesHost;
using TalreliaServicesStandIn;

namespace Services.Tests
{
    /// <summary>The hub, the stand-ins and the services host on free loopback ports, as the README starts them.</summary>
    public class ServicesFixture : IDisposable
    {
        public readonly string HubAddress = FreeAddress() + "/TalreliaHub/";
        public readonly Hub Hub;
        private readonly StandInHost _standIns;
        public readonly ServicesHost Services;

        private static readonly string[] HostedServices = { "/WorkflowManagerService", "/MultipleChoiceVoteActionService", "/MailboxService", "/IdentifiedVoteService" };

        public ServicesFixture()
        {
            Assembly.Load("DongleLicensing");
            string services = FreeAddress(), standIns = FreeAddress();
            // the configuration's client endpoints point at the free ports
            foreach (ChannelEndpointElement endpoint in ((ClientSection)ConfigurationManager.GetSection("system.serviceModel/client")).Endpoints)
            {
                string path = endpoint.Address.AbsolutePath;
                endpoint.Address = new Uri((HostedServices.Contains(path) ? services : standIns) + path);
            }

            Hub = new Hub(HubAddress, "");
            _standIns = new StandInHost(standIns);
            Services = new ServicesHost(services);
            Services.ConnectToHubs(new List<string> { HubAddress }).Wait();
        }

        private static string FreeAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            Services.Dispose();
            _standIns.Dispose();
            Hub.Dispose();
        }
    }
}
