/*
 * Exercises the Router with a loopback connection manager that records what is sent and can inject
 * received messages. The first test checks inbound dispatch. Per-feature subscribers see only
 * their feature, while all-message subscribers see everything. A repeat from the same handset with
 * the same sequence is dropped, and a too-short message is ignored. The second test checks the
 * send order within a pass: a guaranteed-rate message goes first, then a response-priority one,
 * then a background one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BasestationRouterInterface;
using Microsoft.Practices.Unity;
using Xunit;

namespace Talrelia.Tests
{
    public class RouterTests
    {
        class LoopConnectionManager : IConnectionManager
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            public string Name { get { return "loop"; } }
            public void Start() { }
            public void Stop() { }
            public void Dispose() { }
            /// <summary>
            /// Locked because the router sends from its own thread while the test reads the list.
            /// </summary>
            public void SendMessage(byte[] data) { lock (Sent) Sent.Add(data); }
            public event ConnectionListChangedEventHandler ConnectionListChangedEvent;
            public event MessageEventHandler MessageReceivedEvent;
            public void Receive(byte[] message)
            {
                // Raises the event without a null check, so it relies on the router having
                // subscribed when it was built.
                MessageReceivedEvent(message, new BasestationConnectionInfo { BasestationUID = 7, LocationDescription = "hall" });
            }
        }

        class Recorder : IMessageCallback
        {
            public readonly List<byte[]> Messages = new List<byte[]>();
            public void OnNewMessage(byte[] message, uint basestation, string location) { Messages.Add(message); }
        }

        static byte[] Message(byte uidLow, byte feature, byte seq)
        {
            // Nine bytes, with the handset UID's low byte at index 3, the feature at index 6 and
            // the sequence at index 8; every other byte is zero.
            return new byte[] { 0, 0, 0, uidLow, 0, 0, feature, 0, seq };
        }

        static Router CreateRouter(LoopConnectionManager manager)
        {
            var container = new UnityContainer();
            container.RegisterInstance<IConnectionManager>("loop", manager);
            return new Router(new UnityConnectionManagersFactory(container));
        }

        [Fact]
        public void InboundMessagesAreDispatchedByFeatureAndRepeatsDropped()
        {
            var manager = new LoopConnectionManager();
            var router = CreateRouter(manager);
            var display = new Recorder();
            var all = new Recorder();
            router.SubscribeForInboundMessages(3, display);
            router.SubscribeForAllInboundMessages(all);

            manager.Receive(Message(1, 3, 10));
            manager.Receive(Message(1, 3, 10)); // same handset, same sequence: a repeat
            manager.Receive(Message(1, 4, 11));
            manager.Receive(Message(2, 3, 10)); // other handset
            manager.Receive(new byte[5]);        // too short

            // Traced: feature 3 sees (1,3,10) and (2,3,10), which is 2; the repeat and the short
            // message never arrive. All-message sees those two plus (1,4,11), which is 3.
            Assert.Equal(2, display.Messages.Count);
            Assert.Equal(3, all.Messages.Count);
            router.Dispose();
        }

        [Fact]
        public void TimedMessagesGoBeforeResponsesAndBackground()
        {
            var manager = new LoopConnectionManager();
            var router = CreateRouter(manager);
            bool go = false, armed = false;
            int timed = 0, background = 0, response = 0;
            // the router may be amid a pass when go is set: the suppliers start together when the timed one is next asked, at a pass's start
            router.AddBackgroundPriorityCallback(() => armed && background++ < 1 ? new byte[] { 3 } : null);
            router.AddResponsePriorityCallback(1, () => armed && response++ < 1 ? new byte[] { 2 } : null);
            // Each call copies go into armed, so the other two suppliers produce nothing until the
            // timed supplier has seen go.
            router.AddGuaranteedRateCallback(1, () => (armed = go) && timed++ < 1 ? new List<byte[]> { new byte[] { 1 } } : new List<byte[]>());
            go = true;

            // Waits up to 5 seconds for three sends. A timeout is not an error here, because the
            // assertion below catches it.
            SpinWait.SpinUntil(() => { lock (manager.Sent) return manager.Sent.Count >= 3; }, 5000);
            router.Dispose();
            lock (manager.Sent)
            {
                // The first bytes 1, 2 and 3 identify the timed, response and background messages
                // in the order they were sent.
                Assert.Equal(new byte[] { 1, 2, 3 }, manager.Sent.Take(3).Select(m => m[0]).ToArray());
            }
        }
    }
}
