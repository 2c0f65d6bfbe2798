using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ConnectorMessaging;
using Satellite;
using SatelliteConnectionManager;
using Talrelia.Services;
using Xunit;

namespace Services.Tests
{
    public partial class ServicesTests
    {
        [Fact]
        public void MailboxMessageToEveryoneReachesTheHandsetThroughTheSatellite()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var satellite = new ConnectorSatellite(port, "Hall", new List<uint> { 0x20 }))
            using (var mailbox = new MailboxServiceSendOnlyProxy("MailboxServiceClient"))
            {
                // Behind the satellite licence check: test code adds the connection ConnectToSatellites refuses without a dongle
                var uri = new Uri(ConnectorSatellite.Address(port));
                var satellites = (SatelliteConnections)_fixture.Hub.Satellites;
                Type connectionType = typeof(SatelliteConnections).Assembly.GetType("SatelliteConnectionManager.SatelliteConnection");
                object connection = Activator.CreateInstance(connectionType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { uri, satellites }, null);
                ((IDictionary)Field(typeof(SatelliteConnections), "_connections").GetValue(satellites)).Add(uri, connection);

                // the handset is heard through the satellite's basestation
                satellite.SendToHub(0x20, new byte[] { 0, 0x12, 0x34, 0x56, 0, 0, 9, 1, 1 });
                var proxies = (IDictionary)_fixture.Services.Mailbox.GetType().BaseType.GetField("_proxies", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).GetValue(_fixture.Services.Mailbox);
                Console.Error.WriteLine("DBG proxies " + proxies.Count);
                var hosts = (List<System.ServiceModel.ServiceHost>)typeof(Talrelia.TalreliaHub.Hub).GetField("_hosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_fixture.Hub);
                var display = hosts.Select(h => h.SingletonInstance).OfType<APIInterfaces.Display.IDisplay>().Single();
                System.Threading.Thread.Sleep(1000);
                Console.Error.WriteLine("DBG direct " + display.DisplayMessages(new List<APIInterfaces.Display.MessageInformation> { new APIInterfaces.Display.MessageInformation { IdentityToRouteTo = new APIInterfaces.DeviceIdentity(""), Message = "x" } }).Result);
                foreach (DictionaryEntry e in proxies) { try { Console.Error.WriteLine("DBG via proxy " + ((DisplayStateProxy)e.Value).DisplayMessages(new List<APIInterfaces.Display.MessageInformation> { new APIInterfaces.Display.MessageInformation { IdentityToRouteTo = new APIInterfaces.DeviceIdentity(""), Message = "x" } }).Result); } catch (Exception ex) { Console.Error.WriteLine("DBG " + ex); } }
                _fixture.Services.Mailbox.SendMessageToEveryone("direct", false);
                Console.Error.WriteLine("DBG mailbox direct: " + _fixture.Services.Mailbox.GetMessageSentToEveryone());
                var sw = System.Diagnostics.Stopwatch.StartNew();
                try { mailbox.SendMessageToEveryone("Lunch is served", false); Console.Error.WriteLine("DBG via wcf: " + mailbox.GetMessageSentToEveryone() + " " + sw.ElapsedMilliseconds); } catch (Exception ex) { Console.Error.WriteLine("DBG wcf " + sw.ElapsedMilliseconds + ex); }
                Until(() =>
                {
                    mailbox.SendMessageToEveryone("Lunch is served", false);
                    return mailbox.GetMessageSentToEveryone() == "Lunch is served";
                });

                Until(() => { lock (satellite.Received) return satellite.Received.Any(m => m[6] == (byte)BasestationFeature.Display); });
                byte[] message;
                lock (satellite.Received) message = satellite.Received.First(m => m[6] == (byte)BasestationFeature.Display);
                Assert.Equal(0x123456u, MessageHelpers.ExtractMessageAddress(message));
                Assert.Equal("Lunch is served", SerializeHelpers.ReadString(message, 13));
            }
        }
    }
}
