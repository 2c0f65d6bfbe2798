// Test program: starts the hub as Talrelia.TalreliaHub's Program does, then, behind its licence checks, sets the licensed state from test code
// alone (the driver's licence and the receiver's dongle licence), as the hub tests do in their own process.
// Usage: LicensedHub.exe <base address> [<base station host:port> [connector]]. Prints "ready" once the base station is connected; then each line
// "satellite <address>" on standard input adds that satellite's connection, which the satellite licence check refuses without a dongle.
// "connector" also hosts the Connector hub stand-ins at the base address, as stubs/ConnectorHub's program does.
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using ClickController;
using SatelliteConnectionManager;
using VelleRa;

namespace LicensedHub
{
    static class Program
    {
        static void Main(string[] args)
        {
            Assembly.Load("DongleLicensing");
            Driver.Tests.XDisplay.Ensure();
            string baseStation = args.Length > 1 ? args[1] : "";
            using (var hub = new Talrelia.TalreliaHub.Hub(args[0], baseStation))
            {
                if (args.Length > 2 && args[2] == "connector")
                    ConnectorHub.Program.HostStandIns(hub, args[0]);
                var clickController = (ClickController.ClickController)Field(hub, "_clickController");
                typeof(ClickBase).GetField("Validated", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Field(clickController, "_baseStn"), true);
                var dongle = (ReceiverDongleLicense)Field(clickController, "_receiverDongleLicense");
                dongle.IsLicensed = true;
                dongle.MaxNumHandsets = 500;
                for (int i = 0; baseStation != "" && clickController.BaseStationStatus.Status != BaseStationStatus.StatusEnum.Connected; i++)
                {
                    if (i == 1500) throw new TimeoutException("base station " + clickController.BaseStationStatus.Status);
                    Thread.Sleep(20);
                }
                Console.WriteLine("ready");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.StartsWith("satellite "))
                    {
                        var uri = new Uri(line.Substring("satellite ".Length));
                        var satellites = (SatelliteConnections)hub.Satellites;
                        Type connectionType = typeof(SatelliteConnections).Assembly.GetType("SatelliteConnectionManager.SatelliteConnection");
                        object connection = Activator.CreateInstance(connectionType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { uri, satellites }, null);
                        ((IDictionary)Field(satellites, "_connections")).Add(uri, connection);
                        Console.WriteLine("added " + uri);
                    }
                }
            }
        }

        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }
    }
}
