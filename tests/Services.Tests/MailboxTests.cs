using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ConnectorMessaging;
using Programs;
using Satellite;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Talrelia.Modules;
using Talrelia.Services;
using Xunit;
using static Services.Tests.ServicesFixture;

namespace Services.Tests
{
    public partial class ServicesTests
    {
        [Fact]
        public void MailboxMessageToEveryoneReachesTheHandsetThroughTheSatellite()
        {
            int port = ProgramProcess.FreePort();
            var container = new UnityContainer();
            using (var satellite = new ConnectorSatellite(port, "Hall", new List<uint> { 0x20 }))
            using (var mailbox = (MailboxServiceProxyModule)Registered<IMailboxService>(container, typeof(MailboxServiceProxyModule)))
            {
                // Behind the satellite licence check: test code in the hub's process adds the connection ConnectToSatellites refuses without a dongle
                string uri = ConnectorSatellite.Address(port);
                _fixture.Hub.WriteLine("satellite " + uri);
                _fixture.Hub.WaitFor("added " + new Uri(uri));

                // the handset is heard through the satellite's basestation
                satellite.SendToHub(0x20, new byte[] { 0, 0x12, 0x34, 0x56, 0, 0, 9, 1, 1 });
                Until(() =>
                {
                    mailbox.SendMessageToEveryone("Lunch is served", false);
                    return mailbox.GetMessageSentToEveryone() == "Lunch is served";
                });

                Until(() =>
                {
                    lock (satellite.Received) return satellite.Received.Any(m => m[7] == (byte)BasestationSubFeature.DisplayMessageString
                        && MessageHelpers.ExtractMessageAddress(m) == 0x123456u && Encoding.UTF8.GetString(m, 12, m.Length - 12) == "Lunch is served");
                });

                // the hub gave the display a handle: clearing it takes the message off the handset, and the mailbox drops it and tells its clients
                string published = "none";
                container.Resolve<IEventAggregator>().GetEvent<MessageSentToEveryoneChangedEvent>().Subscribe(m => published = m);
                Pump(() =>
                {
                    mailbox.ClearMessageSentToEveryone();
                    Until(() =>
                    {
                        lock (satellite.Received) return satellite.Received.Any(m => m[7] == (byte)BasestationSubFeature.ClearDisplay && MessageHelpers.ExtractMessageAddress(m) == 0x123456u);
                    });
                    Until(() => published == null);
                });
                Assert.Null(mailbox.GetMessageSentToEveryone());
            }
        }
    }
}
