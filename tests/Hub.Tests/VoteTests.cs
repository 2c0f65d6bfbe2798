/*
 * Runs votes end to end. The fixture starts a hub pointed at a KeypadBaseStation, licenses the
 * driver and receiver by reflection, and waits until the base station is Connected. Each test
 * opens a vote through a service client, has the station send keypad votes, waits for the pushed
 * result events, and closes the vote it opened. Keypads 0000A1 at address 12 and 0000B2 at address
 * 101 are used throughout. One fixture is shared by every test in the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using APIInterfaces;
using APIInterfaces.DeviceStatus;
using APIInterfaces.MultiChoiceVoting;
using APIInterfaces.NumericVoting;
using BaseStation;
using ClickController;
using ClickManagementAPI;
using VelleRa;
using Driver.Tests;
using Xunit;

namespace Hub.Tests
{
    /// <summary>A hub on the stand-in base station, with the driver and the receiver licensed by test code.</summary>
    public class LicensedBaseStationFixture : IDisposable
    {
        public readonly string Address = Loopback.FreeAddress();
        public readonly KeypadBaseStation Station = new KeypadBaseStation(0, 0x123456, 3, 10, "Hall");
        public readonly Talrelia.TalreliaHub.Hub Hub;
        /// <summary>Subscribed to the vote mode before the receiver connects.</summary>
        public readonly Client<IClickManagementSubscriptionService> ClickManagement;

        public LicensedBaseStationFixture()
        {
            XDisplay.Ensure();
            // The second argument is the base station's host and port.
            Hub = new Talrelia.TalreliaHub.Hub(Address, "127.0.0.1:" + Station.Port);
            ClickManagement = new Client<IClickManagementSubscriptionService>(Address + "clickmanagement", typeof(VoteMode));
            // Reaches the controller, its driver and its dongle licence through private fields.
            // The driver is marked validated, and the dongle is licensed for 500 handsets.
            var clickController = (ClickController.ClickController)Field(Hub, "_clickController");
            typeof(ClickBase).GetField("Validated", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Field(clickController, "_baseStn"), true);
            var dongle = (ReceiverDongleLicense)Field(clickController, "_receiverDongleLicense");
            dongle.IsLicensed = true;
            dongle.MaxNumHandsets = 500;
            // Waits up to 750 tries at 20 ms, about 15 seconds, and names the last status if it
            // times out.
            for (int i = 0; clickController.BaseStationStatus.Status != BaseStationStatus.StatusEnum.Connected; i++)
            {
                if (i == 750) throw new TimeoutException("base station " + clickController.BaseStationStatus.Status);
                Thread.Sleep(20);
            }
        }

        private static object Field(object owner, string name)
        {
            // Finds a public or non-public instance field on the owner's runtime type.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        public void Dispose()
        {
            ClickManagement.Dispose();
            Hub.Dispose();
            Station.Dispose();
        }
    }

    public class VoteTests : IClassFixture<LicensedBaseStationFixture>
    {
        private readonly LicensedBaseStationFixture _hub;

        public VoteTests(LicensedBaseStationFixture hub)
        {
            _hub = hub;
        }

        [Fact]
        public void NumericVoteGivesEachKeypadsValue()
        {
            using (var client = new Client<INumericVotingSubscriptionService>(_hub.Address + "numericvoting", typeof(SingleResultsEvent)))
            {
                APIMethodInvocationResult opened = client.Service.RequestOpenModalRangeVote(1, 5, OptionalIdentityType.None, "Q");
                Assert.Equal(APIMethodInvocationResultType.Success, opened.Result);
                _hub.Station.SendVote(0xA1, 12, 5, "3");
                _hub.Station.SendVote(0xB2, 101, 5, "7");

                // Waits until the pushed events hold two results in total, one per keypad.
                List<NumericSingleResult> results = client.WaitFor<SingleResultsEvent>(e => e.SelectMany(r => r.Results).Count() == 2).SelectMany(r => r.Results).ToList();
                Assert.Equal(3, results.Single(r => r.UID == "0000A1").Value);
                // The range is 1 to 5, so the 7 sent is reported as -1.
                Assert.Equal(-1, results.Single(r => r.UID == "0000B2").Value);   // out of range
                // The keypad's index identity is the address it voted from.
                Assert.Equal(12, ((IndexIdentity)results.Single(r => r.UID == "0000A1").Identities.Single()).Index);
                Assert.True(client.Service.CloseModalRangeVote(opened.Handle));
            }
        }

        [Fact]
        public void MultiChoiceVoteGivesEachKeypadsChoices()
        {
            using (var client = new Client<IMultiChoiceVotingSubscriptionService>(_hub.Address + "multichoicevoting", typeof(MultiChoiceResultsEvent)))
            {
                // as ViewPoint asks for it
                APIMethodInvocationResult opened = client.Service.RequestOpenModalMultiChoiceVote(new List<string> { "a", "b", "c" }, 1, 2, MultiChoiceVotingFlags.NoFlags, OptionalIdentityType.Anonymous, "Q");
                Assert.Equal(APIMethodInvocationResultType.Success, opened.Result);
                // "31" becomes the choices 3 and 1, one digit per choice, in the order sent.
                _hub.Station.SendVote(0xA1, 12, 5, "31");
                _hub.Station.SendVote(0xB2, 101, 5, "4");

                List<MultiChoiceResults> results = client.WaitFor<MultiChoiceResultsEvent>(e => e.SelectMany(r => r.Results).Count() == 2).SelectMany(r => r.Results).ToList();
                Assert.Equal(new byte[] { 3, 1 }, results.Single(r => r.UID == "0000A1").Responses);
                // There is no fourth choice, so "4" leaves no responses.
                Assert.Empty(results.Single(r => r.UID == "0000B2").Responses);   // no such choice
                Assert.True(client.Service.CloseModalMultiChoiceVote(opened.Handle).IsClosedSuccessfully);
            }
        }

        [Fact]
        public void MultiDigitAnswerAboveAByteIsInvalidAndTheOthersStillCount()
        {
            using (var client = new Client<IMultiChoiceVotingSubscriptionService>(_hub.Address + "multichoicevoting", typeof(MultiChoiceResultsEvent)))
            {
                // Twelve choices, named "1" to "12", so two-digit answers are possible.
                List<string> choices = Enumerable.Range(1, 12).Select(c => c.ToString()).ToList();
                APIMethodInvocationResult opened = client.Service.RequestOpenModalMultiChoiceVote(choices, 1, 1, MultiChoiceVotingFlags.NoFlags, OptionalIdentityType.Anonymous, "Q");
                Assert.Equal(APIMethodInvocationResultType.Success, opened.Result);
                // "300" does not fit in a byte, so the whole answer is dropped. "11" is still read
                // as the single choice 11.
                _hub.Station.SendVote(0xA1, 12, 5, "300");
                _hub.Station.SendVote(0xB2, 101, 5, "11");

                List<MultiChoiceResults> results = client.WaitFor<MultiChoiceResultsEvent>(e => e.SelectMany(r => r.Results).Count() == 2).SelectMany(r => r.Results).ToList();
                Assert.Empty(results.Single(r => r.UID == "0000A1").Responses);
                Assert.Equal(new byte[] { 11 }, results.Single(r => r.UID == "0000B2").Responses);
                Assert.True(client.Service.CloseModalMultiChoiceVote(opened.Handle).IsClosedSuccessfully);
            }
        }

        [Fact]
        public void MultiChoiceVotingServesTheReceiversAccessPoint()
        {
            using (var client = new Client<IMultiChoiceVotingSubscriptionService>(_hub.Address + "multichoicevoting", typeof(AccessPointListUpdateEvent)))
            {
                AccessPoint accessPoint = ((AccessPointListUpdateEvent)client.Current.Single()).AccessPoints.Single();
                // The access point's hex identifier parses back to the station's serial.
                Assert.Equal(_hub.Station.Serial, Convert.ToInt32(accessPoint.Identifier, 16));
            }
        }

        [Fact]
        public void ConnectingReceiverReportsItsSingleDigitVoteMode()
        {
            // The first VoteMode pushed when the receiver connected reports single-digit mode.
            Assert.False(_hub.ClickManagement.WaitFor<VoteMode>(e => e.Count > 0).First().IsMultiDigit);
        }
    }
}
