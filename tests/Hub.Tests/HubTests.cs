/*
 * Starts one hub per test class on a free loopback address, with no receiver, dongle or licence
 * file. Each hosted service is checked as a subscriber sees it: the API version, receiver and
 * licence status, refusals while unlicensed, supported identities and screen state. The two
 * display tests add a ConnectorSatellite, attach it to the hub by reflection, feed it handset
 * traffic and inspect the display frames the satellite receives. Received, HeaderText and Until
 * filter those frames and poll for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.Text;
using System.Xml;
using APIInterfaces;
using APIInterfaces.Display;
using APIInterfaces.NumericVoting;
using APIInterfaces.Registration;
using APIStatusProxy;
using ClickManagementAPI;
using ConnectorMessaging;
using ConnectorScreenManagementAPI;
using Satellite;
using SatelliteConnectionManager;
using Xunit;

// Mono's System.Configuration is not thread-safe: test classes reading the configuration at once (the hub's settings, the
// fixtures' client endpoints) fail now and then, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hub.Tests
{
    public class HubFixture : IDisposable
    {
        public readonly string Address = Loopback.FreeAddress();
        public readonly Talrelia.TalreliaHub.Hub Hub;

        public HubFixture()
        {
            Assembly.Load("DongleLicensing");
            // as installed: the hub watches the licence folder when it finds one
            Directory.CreateDirectory(Path.Combine(Talrelia.Utils.GetTalreliaSharedDocumentsDirectory("TALRELIA"), "Licences"));
            Hub = new Talrelia.TalreliaHub.Hub(Address, "");
        }

        public void Dispose()
        {
            Hub.Dispose();
        }
    }

    /// <summary>The hub as started, with no receiver, no dongle and no licence file.</summary>
    public class HubTests : IClassFixture<HubFixture>
    {
        private readonly HubFixture _hub;

        public HubTests(HubFixture hub)
        {
            _hub = hub;
        }

        [Fact]
        public void ApiInformationGivesTheInterfaceVersion()
        {
            var proxy = new APIInterfaceInformationProxy(new NetTcpBinding(SecurityMode.None), new EndpointAddress(_hub.Address + "apiInformation"));
            Assert.Equal(VersionConstants.APIInterfaceVersion, proxy.GetInterfaceInformation().APIVersion);
        }

        [Fact]
        public void ClickManagementSubscriberGetsReceiverDataWithNoReceiver()
        {
            using (var client = new Client<IClickManagementSubscriptionService>(_hub.Address + "clickmanagement", typeof(ReceiverData)))
            {
                // Single proves that the state pushed on subscription is exactly one ReceiverData.
                ReceiverData receiver = Assert.IsType<ReceiverData>(Assert.Single(client.Current));
                Assert.False(receiver.Present);
                Assert.False(receiver.IsLicensed);
            }
        }

        [Fact]
        public void LicenceFileSignedWithAnotherKeyIsNotInstalled()
        {
            var document = new XmlDocument();
            document.LoadXml("<Licence><LicenceDetail ReceiverUID=\"654321\" Type=\"PurchaseLarge\" ProductName=\"Click\" VersionMajor=\"4\" VersionMinor=\"0\" " +
                             "FromDateTime=\"2000-01-01\" ToDateTime=\"2099-01-01\" /></Licence>");
            // Signed with a freshly generated 1024-bit key, so the document carries a well-formed
            // XML signature from a key the hub does not accept.
            var signedXml = new SignedXml(document) { SigningKey = new RSACryptoServiceProvider(1024) };
            var reference = new Reference("");
            // The enveloped transform with an empty reference signs the whole document except the
            // signature element itself, which is appended into it below.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));

            using (var client = new Client<IClickManagementSubscriptionService>(_hub.Address + "clickmanagement"))
            {
                ReceiverLicenseInstallInfo info = client.Service.InstallReceiverLicense(Encoding.UTF8.GetBytes(document.OuterXml), "Forged-654321.xml");
                Assert.False(info.Succeeded);
                // A refused install names no receiver and writes no file into the licence folder.
                Assert.Null(info.ReceiverUID);
            }
            Assert.False(File.Exists(Path.Combine(Talrelia.Utils.GetTalreliaSharedDocumentsDirectory("TALRELIA"), "Licences", "Forged-654321.xml")));
        }

        [Fact]
        public void LicenceFileCopiedIntoTheFolderGivesALicenceListNotAStream()
        {
            // A unique name keeps test runs from colliding in the shared folder.
            string file = Path.Combine(Talrelia.Utils.GetTalreliaSharedDocumentsDirectory("TALRELIA"), "Licences", "HubTests-" + Guid.NewGuid().ToString("N") + ".xml");
            using (var client = new Client<IClickManagementSubscriptionService>(_hub.Address + "clickmanagement", typeof(ReceiverFileLicenseDataEvent)))
            {
                try
                {
                    File.WriteAllText(file, "<Licence />");
                    client.WaitFor<ReceiverFileLicenseDataEvent>(e => e.Count > 0);
                    // Gives the watcher two seconds to push further events. The count must stay
                    // between 1 and 3, so reading the folder does not cause repeated
                    // notifications.
                    System.Threading.Thread.Sleep(2000);
                    // the watcher's own reading of the files is no change to them
                    Assert.InRange(client.WaitFor<ReceiverFileLicenseDataEvent>(e => true).Count, 1, 3);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void NumericVoteIsRefusedWhileUnlicensed()
        {
            using (var client = new Client<INumericVotingSubscriptionService>(_hub.Address + "numericvoting", typeof(FeatureStatusEvent)))
            {
                Assert.False(((FeatureStatusEvent)client.Current.Single()).Status.Licenced);
                // Opening a range vote from 1 to 5 fails while the feature is unlicensed.
                Assert.Equal(APIMethodInvocationResultType.OperationFailed, client.Service.RequestOpenModalRangeVote(1, 5, OptionalIdentityType.None, "Q").Result);
            }
        }

        [Fact]
        public void RegistrationOffersIndexAndSmartcardIdentities()
        {
            using (var client = new Client<IRegistrationSubscriptionService>(_hub.Address + "registration", typeof(RegistrationSupportedIdentitiesEvent)))
            {
                var identities = (RegistrationSupportedIdentitiesEvent)client.Current.Single();
                // Checks the order as well as the members: index identity first, then smartcard.
                Assert.Equal(new[] { typeof(IndexIdentity).FullName, typeof(SmartcardIdentity).FullName }, identities.IdentityTypes);
            }
        }

        [Fact]
        public void ScreenManagementHasNoCustomScreensWithoutBasestations()
        {
            using (var client = new Client<IConnectorScreenManagementAPISubscriptionService>(_hub.Address + "screenmanagement", typeof(CustomScreenListEvent)))
            {
                Assert.Equal(CustomScreenDataState.NotApplicable, ((CustomScreenListEvent)client.Current.Single()).State);
            }
        }

        [Fact]
        public void DisplayMessageReachesTheHandsetThroughTheSatelliteWholeAndNumbered()
        {
            int port = Loopback.FreePort();
            // A satellite on a free port, named "Hall", with one basestation, 0x10.
            using (var satellite = new ConnectorSatellite(port, "Hall", new List<uint> { 0x10 }))
            using (var client = new Client<IDisplaySubscriptionService>(_hub.Address + "display", typeof(FeatureStatusEvent)))
            {
                // The display feature reports itself licensed even with no licence installed.
                Assert.True(((FeatureStatusEvent)client.Current.Single()).Status.Licenced);
                // Mono's WCF sends no identity (interface-typed parameter): the display operations are called on the hosted service
                var hosts = (List<ServiceHost>)typeof(Talrelia.TalreliaHub.Hub).GetField("_hosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_hub.Hub);
                var display = hosts.Select(h => h.SingletonInstance).OfType<IDisplay>().Single();

                var uri = new Uri(ConnectorSatellite.Address(port));
                // The public route to the satellite is refused. Connect below adds the connection
                // directly instead.
                Assert.Equal(InternalSatelliteConfigurationResult.Unlicenced, _hub.Hub.Satellites.ConnectToSatellites(new List<Uri> { uri }));
                using (Connect(port))
                {
                    // Until the handset has been heard, the display call cannot find it.
                    Assert.Equal(APIMethodInvocationResultType.DeviceNotFound, display.DisplayMessage(new DeviceIdentity("ABCDEF"), "Hello", true, 0).Result);

                    // the handset is heard through the satellite's basestation
                    satellite.SendToHub(0x10, new byte[] { 0, 0xAB, 0xCD, 0xEF, 0, 0, 9, 1, 1 });
                    const string text = "The afternoon session starts at two, in the hall by the lake";
                    // Polled because the hub learns about the handset asynchronously after the
                    // satellite forwards the frame.
                    Until(() => display.DisplayMessage(new DeviceIdentity("ABCDEF"), text, true, 0).Result == APIMethodInvocationResultType.Complete);
                    Assert.Equal(APIMethodInvocationResultType.Complete, display.DisplayMessage(new DeviceIdentity("ABCDEF"), "Hello", true, 0).Result);

                    // Waits until the short "Hello" header has arrived, so the long text's frames
                    // were sent before it.
                    Until(() => Received(satellite, BasestationSubFeature.DisplayMessageString).Any(m => HeaderText(m) == "Hello"));
                    List<byte[]> headers = Received(satellite, BasestationSubFeature.DisplayMessageString);
                    byte[] first = headers.First(), hello = headers.Last();
                    Assert.Equal(0xABCDEFu, MessageHelpers.ExtractMessageAddress(first));
                    // Byte 9's low seven bits give the part count: one header plus the two
                    // multi-part frames collected below.
                    Assert.Equal(3, first[9] & 0x7F);   // part count
                    Assert.NotEqual(first[11], hello[11]);   // each message its own number

                    // A multi-part frame names its header's message number in byte 10's
                    // predecessor, byte 9, and its part index in byte 10. Its text starts at byte
                    // 11. Frames are grouped by part index, any repeat is ignored, and the parts
                    // are put in order.
                    Func<IEnumerable<string>> parts = () => Received(satellite, BasestationSubFeature.DisplayMessageStringMultiPart)
                        .Where(m => m[9] == first[11]).GroupBy(m => m[10]).OrderBy(g => g.Key).Select(g => SerializeHelpers.ReadString(g.First(), 11));
                    Until(() => parts().Count() == 2);
                    // The header text followed by the ordered parts must rebuild the full message.
                    Assert.Equal(text, HeaderText(first) + string.Concat(parts()));
                }
            }
        }

        [Fact]
        public void MessageToEveryoneIsModalUntilClosedAndPopupsReachTheirHandsets()
        {
            int port = Loopback.FreePort();
            // Basestation 0x11 is used here, apart from the other display test's 0x10.
            using (var satellite = new ConnectorSatellite(port, "Hall", new List<uint> { 0x11 }))
            using (var client = new Client<IDisplaySubscriptionService>(_hub.Address + "display", typeof(ModalStateEvent)))
            using (Connect(port))
            {
                Assert.False(((ModalStateEvent)client.Current.Single()).FeatureInUse);
                // Makes handsets 0xA1 and 0xB2 known to the hub through the satellite.
                satellite.SendToHub(0x11, new byte[] { 0, 0, 0, 0xA1, 0, 0, 9, 1, 1 });
                satellite.SendToHub(0x11, new byte[] { 0, 0, 0, 0xB2, 0, 0, 9, 1, 1 });
                uint[] handsets = { 0xA1, 0xB2 };
                Func<BasestationSubFeature, string, List<byte[]>> shown = (subFeature, text) => Received(satellite, subFeature)
                    .Where(m => handsets.Contains(MessageHelpers.ExtractMessageAddress(m)) && (text == null || HeaderText(m) == text)).ToList();

                // An empty device identity routes the message to every handset.
                var everyone = new List<MessageInformation> { new MessageInformation { IdentityToRouteTo = new DeviceIdentity(""), Message = "Coffee" } };
                APIMethodInvocationResult modal = null;
                // Polled until the call succeeds and "Coffee" headers have reached both distinct
                // handsets.
                Until(() => (modal = client.Service.DisplayMessages(everyone)).Result == APIMethodInvocationResultType.Success
                            && shown(BasestationSubFeature.DisplayMessageString, "Coffee").Select(MessageHelpers.ExtractMessageAddress).Distinct().Count() == 2);
                Assert.NotEqual(0u, modal.Handle);
                // The modal state event must report the feature in use under the same handle the
                // call returned.
                client.WaitFor<ModalStateEvent>(e => e.Any(m => m.FeatureInUse && m.ModeHandle == modal.Handle));

                Assert.True(client.Service.CloseModalDisplay(modal.Handle));
                client.WaitFor<ModalStateEvent>(e => !e.Last().FeatureInUse && e.Last().ModeHandle == 0);
                // Once closed, the handle is no longer valid, so a second close returns false.
                Assert.False(client.Service.CloseModalDisplay(modal.Handle));
                // each handset is told to clear the number of the message shown last on it
                Func<uint, BasestationSubFeature, string, byte[]> last = (handset, subFeature, text) => shown(subFeature, text).LastOrDefault(m => MessageHelpers.ExtractMessageAddress(m) == handset);
                // The ClearDisplay frame for each handset names, in byte 9, the message number
                // from byte 11 of the last "Coffee" header shown on it.
                Until(() => handsets.All(h => last(h, BasestationSubFeature.ClearDisplay, null) != null
                                              && last(h, BasestationSubFeature.ClearDisplay, null)[9] == last(h, BasestationSubFeature.DisplayMessageString, "Coffee")[11]));

                // Each handset is addressed by its address in hex, "A1" and "B2".
                var replies = handsets.Select(h => new MessageInformation { IdentityToRouteTo = new DeviceIdentity(h.ToString("X")), Message = "Yes" }).ToList();
                Assert.Equal(APIMethodInvocationResultType.Success, client.Service.PopupMessages(replies, true, 0).Result);
                Until(() => shown(BasestationSubFeature.DisplayMessageString, "Yes").Select(MessageHelpers.ExtractMessageAddress).Distinct().Count() == 2);
            }
        }

        /// <summary>Behind the satellite licence check: test code adds the connection ConnectToSatellites refuses without a dongle.</summary>
        private IDisposable Connect(int port)
        {
            var uri = new Uri(ConnectorSatellite.Address(port));
            var satellites = (SatelliteConnections)_hub.Hub.Satellites;
            // The connection type is internal, so it is found by name and built through its
            // non-public constructor with the URI and the owning SatelliteConnections.
            Type connectionType = typeof(SatelliteConnections).Assembly.GetType("SatelliteConnectionManager.SatelliteConnection");
            var connection = (IDisposable)Activator.CreateInstance(connectionType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { uri, satellites }, null);
            // Registers the connection in the private dictionary keyed by URI, the same key
            // ConnectToSatellites would use.
            var connections = (IDictionary)typeof(SatelliteConnections).GetField("_connections", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(satellites);
            connections.Add(uri, connection);
            // Disposing the result removes the dictionary entry before disposing the connection.
            return new Removal(() => { connections.Remove(uri); connection.Dispose(); });
        }

        private sealed class Removal : IDisposable
        {
            private readonly Action _remove;
            public Removal(Action remove) { _remove = remove; }
            public void Dispose() { _remove(); }
        }

        private static List<byte[]> Received(ConnectorSatellite satellite, BasestationSubFeature subFeature)
        {
            // Takes the satellite's lock because frames are added from another thread. Byte 6
            // holds the feature and byte 7 the sub-feature.
            lock (satellite.Received) return satellite.Received.Where(m => m[6] == (byte)BasestationFeature.Display && m[7] == (byte)subFeature).ToList();
        }

        /// <summary>The text of a message's first part: after [flags and part count][timeout][message number], to its end.</summary>
        private static string HeaderText(byte[] message)
        {
            // For a 17-byte "Hello" frame, this decodes bytes 12 to 16.
            return Encoding.UTF8.GetString(message, 12, message.Length - 12);
        }

        private static void Until(Func<bool> done)
        {
            // Tries up to 500 times at 20 ms intervals, about ten seconds, before timing out.
            for (int i = 0; !done(); i++)
            {
                if (i == 500) throw new TimeoutException();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
