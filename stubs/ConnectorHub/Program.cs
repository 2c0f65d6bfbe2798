// Stand-in for the Connector hub's own services: hosts connector management, audio and microphones over net.tcp.
using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using APIInterfaces;
using APIInterfaces.Microphone;
using ConnectorAudioAPI;
using ConnectorManagementAPI;
using SatelliteConnectionManager;
using Talrelia.TalreliaHub;

namespace ConnectorHub
{
    public static class Program
    {
        // Argument: the base address, ending in "/" (default net.tcp://127.0.0.1:8010/).
        public static void Main(string[] args)
        {
            // The satellite licence check looks for the dongle library among the loaded assemblies
            Assembly.Load("DongleLicensing");
            KnownTypesRegistration.RegisterTypes();
            ConnectorManagementAPI.ConnectorManagementService.RegisterKnownTypes();
            AudioAPI.AudioService.RegisterKnownTypes();

            string address = args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:8010/";
            const string hubUid = "ConnectorHub";
            var portSharing = new PortSharing(new Uri(address));
            ServiceHost[] hosts =
            {
                Host(portSharing, new ConnectorManagementService(hubUid, new SatelliteConnections(), new DeviceStatus[0]), typeof(IConnectorManagementAPISubscriptionService), address + "connectormanagement"),
                Host(portSharing, new AudioService(hubUid), typeof(IConnectorAudioAPISubscriptionService), address + "audio"),
                Host(portSharing, new MicrophoneService(hubUid), typeof(IMicrophoneSubscriptionService), address + "microphones")
            };
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            Console.WriteLine("Connector hub stand-in at " + address + " (Ctrl+C stops)");
            stop.WaitOne();
            foreach (ServiceHost host in hosts)
                host.Abort();
            portSharing.Dispose();
        }

        // Mono's net.tcp listeners cannot share a port: the hub's PortSharing passes each connection on.
        public static ServiceHost Host(PortSharing portSharing, object service, Type contract, string address)
        {
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, new NetTcpBinding(SecurityMode.None), new Uri(address), portSharing.Add(new Uri(address)));
            host.Open();
            return host;
        }
    }
}
