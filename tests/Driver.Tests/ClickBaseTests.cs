/*
 * Drives the ClickBase driver over TCP against KeypadBaseStation, a base station run inside the
 * test process on a local port. Each test gets a fresh station and driver. Connect sets the
 * driver's private validated flag by reflection before connecting. Votes are polled with NextVote,
 * which splits the pipe-separated vote string into its fields. Errors raised through OnError are
 * collected under a lock because they arrive on the driver's threads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using BaseStation;
using VelleRa;
using Xunit;

namespace Driver.Tests
{
    public class ClickBaseTests : IDisposable
    {
        /// <summary>
        /// The tests show what these arguments become on the driver: serial 0x123456 reads back as
        /// "123456", 3 and 10 as firmware "3.10", and "Hall A" as the base name.
        /// </summary>
        private readonly KeypadBaseStation station = new KeypadBaseStation(0, 0x123456, 3, 10, "Hall A");
        private readonly ClickBase driver;
        /// <summary>
        /// Written from the driver's callback threads and read by the tests, so each access takes
        /// the list's lock.
        /// </summary>
        private readonly List<string> errors = new List<string>();

        public ClickBaseTests()
        {
            // Called before the driver is constructed.
            XDisplay.Ensure();
            driver = new ClickBase();
            driver.OnError += (baseSerial, data) => { lock (errors) errors.Add(data); };
        }

        public void Dispose()
        {
            // The driver is shut down before the station it talks to.
            driver.Disconnect();
            driver.Dispose();
            station.Dispose();
        }

        // The licence check stays in force; only test code sets the validated state.
        private void Validate()
        {
            typeof(ClickBase).GetField("Validated", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(driver, true);
        }

        private void Connect()
        {
            Validate();
            Assert.True(driver.Connect("127.0.0.1", station.Port));
        }

        private string[] NextVote()
        {
            // Polls up to 300 times at 10 ms, about three seconds. An empty string means no vote
            // is queued yet.
            for (int i = 0; i < 300; i++)
            {
                string vote = driver.GetNextKeypadVote();
                if (vote.Length > 0)
                {
                    return vote.Split('|');
                }
                Thread.Sleep(10);
            }
            throw new TimeoutException("no vote");
        }

        [Fact]
        public void UserLicenceWithoutVendorKeyLeavesDriverLocked()
        {
            // Validating with this user licence alone does not unlock the driver, so the following
            // Connect throws.
            driver.ValidateAPI(new byte[] { 149, 158, 93, 215, 58, 44, 66, 101, 247, 196, 139, 45, 3, 145, 126, 106, 150, 190, 108, 62, 247, 170, 134, 31, 235, 199, 156, 234, 82, 58, 182, 47 });
            Assert.Throws<Exception>(() => driver.Connect("127.0.0.1", station.Port));
        }

        [Fact]
        public void ConnectOverTcpReadsSerialAndFirmware()
        {
            Connect();
            Assert.Equal("123456", driver.BaseSerial);
            Assert.Equal("3.10", driver.BaseVersion);
            Assert.Equal("Hall A", driver.BaseName);
        }

        [Fact]
        public void NoUsbReceiverIsFoundWhenNoneIsAttached()
        {
            Validate();
            Assert.Equal("No device found", driver.GetAvailableBases());
        }

        [Fact]
        public void BaseOptionIsStoredByTheBase()
        {
            Connect();
            // Each option set here is checked on the station, which shows the driver passed it
            // through to the base.
            driver.BaseChannel = 7;
            driver.MenuAccess = ClickBase.MnuAccess.mnuContrast;
            driver.DynamicAddressTimeout = ClickBase.DAddressTimeout.Eight;
            Assert.Equal(7, station.Channel);
            Assert.Equal(0x10 | 1, station.Menu);   // menu access kept beside the timeout
        }

        [Fact]
        public void VotesAreReadInDocumentedFieldOrder()
        {
            Connect();
            driver.AddKeypad("0000A1", 12, false);
            driver.AddKeypad("0000B2", 101, false);
            driver.BeginQuestion(4, ClickBase.AnswerType.SingleDigit);
            station.SendVote(0xA1, 12, 5, "3");
            station.SendVote(0xB2, 101, 6, "7");

            string[] first = NextVote();
            string[] second = NextVote();
            // Serial|Address|TimeStamp|Firmware|Battery|Message|QuestionNumber|KeypadType
            Assert.Equal(new[] { "0000A1", "12", "1.00", "3", "3", "4", "5" }, new[] { first[0], first[1], first[3], first[4], first[5], first[6], first[7] });
            Assert.Equal(new[] { "0000B2", "101", "7", "4", "6" }, new[] { second[0], second[1], second[5], second[6], second[7] });
        }

        [Fact]
        public void AVoteFromBeyondTheKeypadTableLeavesNoTextForTheNextVote()
        {
            Connect();
            driver.AddKeypad("0000A1", 12, false);
            driver.BeginQuestion(4, ClickBase.AnswerType.SingleDigit);
            // Address 550 was never added. Its vote is not queued, and its text "9" does not carry
            // into the next vote read.
            station.SendVote(0xD4, 550, 5, "9");
            station.SendVote(0xA1, 12, 5, "3");

            Assert.Equal("3", NextVote()[5]);
        }

        [Fact]
        public void QueuedKeypadMessageIsSentAndAcknowledged()
        {
            Connect();
            string acked = null;
            // Acknowledgements are enabled and the handler attached before any message is sent.
            driver.MsgAckEnabled = true;
            driver.OnMessageAck += (baseSerial, serial, id) => acked = serial + " " + id;
            driver.AddKeypad("0000A1", 112, false);
            // The keypad is trained at address 112 before a message is sent to that address.
            Assert.True(driver.TrainKeypad("0000A1", 112, 1));
            driver.SendMsgByID(112, "Please return your keypad at the desk");
            // Waits up to about two seconds for the acknowledgement, which arrives on another
            // thread.
            for (int i = 0; i < 200 && acked == null; i++)
            {
                Thread.Sleep(10);
            }
            // The acknowledgement names the keypad's serial and the address the message was sent
            // to.
            Assert.Equal("0000A1 112", acked);
        }

        [Fact]
        public void FrameWithBadChecksumIsReportedAndDoesNotBlockTheQueue()
        {
            Connect();
            driver.AddKeypad("0000C3", 3, false);
            driver.BeginQuestion(1, ClickBase.AnswerType.SingleDigit);
            // The damaged frame is sent first. The good frame after it must still come through.
            station.SendVote(0xC3, 3, 5, "1", badChecksum: true);
            station.SendVote(0xC3, 3, 5, "2");

            Assert.Equal("2", NextVote()[5]);
            // Waits up to about one second for the checksum error to be reported.
            for (int i = 0; i < 100 && !errors.Exists(e => e.Contains("checksum")); i++)
            {
                Thread.Sleep(10);
            }
            lock (errors) Assert.Contains(errors, e => e.Contains("Invalid checksum"));
            // Only the good vote was queued, so none are left after it is read.
            Assert.Equal(0, driver.NumberOfKeypadVotes);
        }
    }
}
