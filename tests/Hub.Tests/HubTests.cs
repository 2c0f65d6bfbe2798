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

namespace Hub.Tests
{
    public class HubFixture : IDisposable
    {
        public readonly string Address = Loopback.FreeAddress();
        public readonly Talrelia.TalreliaHub.Hub Hub;

        public HubFixture()
        {
            Assembly.Load("DongleLicensing");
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
            var signedXml = new SignedXml(document) { SigningKey = new RSACryptoServiceProvider(1024) };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));

            using (var client = new Client<IClickManagementSubscriptionService>(_hub.Address + "clickmanagement"))
            {
                ReceiverLicenseInstallInfo info = client.Service.InstallReceiverLicense(Encoding.UTF8.GetBytes(document.OuterXml), "Forged-654321.xml");
                Assert.False(info.Succeeded);
                Assert.Null(info.ReceiverUID);
            }
            Assert.False(File.Exists(Path.Combine(Talrelia.Utils.GetTalreliaSharedDocumentsDirectory("TALRELIA"), "Licences", "Forged-654321.xml")));
        }

        [Fact]
        public void NumericVoteIsRefusedWhileUnlicensed()
        {
            using (var client = new Client<INumericVotingSubscriptionService>(_hub.Address + "numericvoting", typeof(FeatureStatusEvent)))
            {
                Assert.False(((FeatureStatusEvent)client.Current.Single()).Status.Licenced);
                Assert.Equal(APIMethodInvocationResultType.OperationFailed, client.Service.RequestOpenModalRangeVote(1, 5, OptionalIdentityType.None, "Q").Result);
            }
        }

        [Fact]
        public void RegistrationOffersIndexAndSmartcardIdentities()
        {
            using (var client = new Client<IRegistrationSubscriptionService>(_hub.Address + "registration", typeof(RegistrationSupportedIdentitiesEvent)))
            {
                var identities = (RegistrationSupportedIdentitiesEvent)client.Current.Single();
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
        public void DisplayMessageReachesTheHandsetThroughTheSatellite()
        {
            int port = Loopback.FreePort();
            using (var satellite = new ConnectorSatellite(port, "Hall", new List<uint> { 0x10 }))
            using (var client = new Client<IDisplaySubscriptionService>(_hub.Address + "display", typeof(FeatureStatusEvent)))
            {
                Assert.True(((FeatureStatusEvent)client.Current.Single()).Status.Licenced);
                // Mono's WCF sends no identity (interface-typed parameter): the display operations are called on the hosted service
                var hosts = (List<ServiceHost>)typeof(Talrelia.TalreliaHub.Hub).GetField("_hosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_hub.Hub);
                var display = hosts.Select(h => h.SingletonInstance).OfType<IDisplay>().Single();

                var uri = new Uri(ConnectorSatellite.Address(port));
                Assert.Equal(InternalSatelliteConfigurationResult.Unlicenced, _hub.Hub.Satellites.ConnectToSatellites(new List<Uri> { uri }));

                // Behind the satellite licence check: test code adds the connection ConnectToSatellites refuses without a dongle
                var satellites = (SatelliteConnections)_hub.Hub.Satellites;
                Type connectionType = typeof(SatelliteConnections).Assembly.GetType("SatelliteConnectionManager.SatelliteConnection");
                object connection = Activator.CreateInstance(connectionType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { uri, satellites }, null);
                ((IDictionary)typeof(SatelliteConnections).GetField("_connections", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(satellites)).Add(uri, connection);

                Assert.Equal(APIMethodInvocationResultType.DeviceNotFound, display.DisplayMessage(new DeviceIdentity("ABCDEF"), "Hello", true, 0).Result);

                // the handset is heard through the satellite's basestation
                satellite.SendToHub(0x10, new byte[] { 0, 0xAB, 0xCD, 0xEF, 0, 0, 9, 1, 1 });
                Until(() => display.DisplayMessage(new DeviceIdentity("ABCDEF"), "Hello", true, 0).Result == APIMethodInvocationResultType.Complete);

                Until(() => { lock (satellite.Received) return satellite.Received.Any(m => m[6] == (byte)BasestationFeature.Display); });
                byte[] message;
                lock (satellite.Received) message = satellite.Received.First(m => m[6] == (byte)BasestationFeature.Display);
                Assert.Equal(0xABCDEFu, MessageHelpers.ExtractMessageAddress(message));
                Assert.Equal("Hello", SerializeHelpers.ReadString(message, 13));
            }
        }

        private static void Until(Func<bool> done)
        {
            for (int i = 0; !done(); i++)
            {
                if (i == 500) throw new TimeoutException();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
