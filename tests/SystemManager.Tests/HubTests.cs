/*
 * Starts one hub on a free loopback address, shared by every test in the class, and checks that a
 * HubConnection reaches it. The connection reports an attempting state and then a connected one
 * through the event aggregator. HubFixture builds the hub after loading the DongleLicensing
 * assembly and registering the known event types, and disposes it after the class's tests.
 * ForgedLicence builds a licence document for a given receiver UID and signs it with a newly
 * generated RSA key.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using HubConnectionManager;
using LicensedReceivers;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Talrelia.Modules.Shared.Events;
using Xunit;

namespace SystemManager.Tests
{
    /// <summary>
    /// xUnit creates this once for the HubTests class and disposes it after the last test, so those
    /// tests share one hub and one address.
    /// </summary>
    public class HubFixture : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so the address is fixed before the
        /// hub is built on it.
        /// </summary>
        public readonly string Address = Loopback.FreeAddress();
        public readonly Talrelia.TalreliaHub.Hub Hub;

        public HubFixture()
        {
            Assembly.Load("DongleLicensing");
            // Known types must be registered before the first event arrives, because the
            // subscription contracts read them only once.
            Loopback.RegisterKnownTypes();
            Hub = new Talrelia.TalreliaHub.Hub(Address, "");
        }

        public void Dispose()
        {
            Hub.Dispose();
        }
    }

    /// <summary>The System Manager's side of the running hub (no receiver, no dongle, no licence file).</summary>
    public class HubTests : IClassFixture<HubFixture>
    {
        private readonly HubFixture _hub;

        public HubTests(HubFixture hub)
        {
            _hub = hub;
        }

        [Fact]
        public void HubConnectionReportsConnectedToTheRunningHub()
        {
            var aggregator = new EventAggregator();
            // A blocking collection lets the test thread wait for states that may be published
            // from another thread.
            var states = new BlockingCollection<HubConnectionState>();
            aggregator.GetEvent<HubConnectionEvent>().Subscribe(states.Add);

            new HubConnection(aggregator).AttemptToConnect(_hub.Address);

            HubConnectionState state;
            // Each take waits up to 10 seconds, and the two takes together require Attempting to
            // arrive before Connected.
            Assert.True(states.TryTake(out state, 10000));
            Assert.Equal(HubConnectionState.HubConnectionStates.Attempting, state.State);
            Assert.True(states.TryTake(out state, 10000));
            Assert.Equal(HubConnectionState.HubConnectionStates.Connected, state.State);
        }

        internal static string ForgedLicence(string receiverUid)
        {
            var document = new XmlDocument();
            document.LoadXml("<Licence><LicenceDetail ReceiverUID=\"" + receiverUid + "\" Type=\"Purchase\" ProductName=\"Click\" VersionMajor=\"4\" VersionMinor=\"0\" " +
                             "FromDateTime=\"2000-01-01\" ToDateTime=\"2099-01-01\" /></Licence>");
            var signedXml = new SignedXml(document) { SigningKey = new RSACryptoServiceProvider(1024) };
            // An empty URI references the whole document, and the enveloped transform leaves the
            // Signature element itself out of the digest.
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            // The signature is appended inside the root element, which is what makes it enveloped.
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document.OuterXml;
        }
    }
}
