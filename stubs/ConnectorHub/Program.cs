// Stand-in for the Connector hub's own services: starts the real hub (Talrelia.TalreliaHub) as its Program does and hosts connector management, audio
// and microphones with the hub's services, at its one base address (BaseAddress and BaseStationAddress of the hub's App.config).
using System;
using System.Configuration;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using APIInterfaces.Microphone;
using ConnectorAudioAPI;
using ConnectorManagementAPI;
using Talrelia.TalreliaHub;

namespace ConnectorHub
{
    public static class Program
    {
        public static void Main()
        {
            // The licence checks look for the dongle library among the loaded assemblies
            Assembly.Load("DongleLicensing");

            string address = ConfigurationManager.AppSettings["BaseAddress"];
            using (var hub = new Hub(address, ConfigurationManager.AppSettings["BaseStationAddress"]))
            {
                HostStandIns(hub, address);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("Talrelia hub with the Connector hub stand-in at " + address + " (Ctrl+C stops)");
                stop.WaitOne();
            }
        }

        /// <summary>Hosts the stand-in services on the hub's port; connector management uses the hub's satellites.</summary>
        public static void HostStandIns(Hub hub, string address)
        {
            ConnectorManagementAPI.ConnectorManagementService.RegisterKnownTypes();
            AudioAPI.AudioService.RegisterKnownTypes();

            string hubUid = new HubUID().GetHubUID();
            var binding = new NetTcpBinding(SecurityMode.None);
            hub.Host(new ConnectorManagementService(hubUid, hub.Satellites), typeof(IConnectorManagementAPISubscriptionService), address + "connectormanagement", binding);
            hub.Host(new AudioService(hubUid), typeof(IConnectorAudioAPISubscriptionService), address + "audio", binding);
            hub.Host(new MicrophoneService(hubUid), typeof(IMicrophoneSubscriptionService), address + "microphones", binding);
        }
    }
}
