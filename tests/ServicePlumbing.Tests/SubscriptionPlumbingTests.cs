/*
 * Tests the topic-based publish and subscribe plumbing shared by the subscription proxies and
 * services, using a small duplex contract of its own. TestService keeps its subscribers in a
 * SubscriberAccess and publishes by topic; TestServiceProxy reaches it through
 * SubscriptionServiceProxyBase, invoking operations by name; Listener queues each callback so a
 * test can wait for it. Each test gets its own host on a fresh loopback address, warmed by one
 * Echo in the constructor and aborted in Dispose. The tests cover topic filtering, a closed peer
 * channel, a topic of another enum, resubscription after the host restarts, and an inherited
 * operation.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using Talrelia.Services;
using Xunit;

namespace ServicePlumbing.Tests
{
    [ServiceContract]
    public interface ITestService
    {
        [OperationContract]
        string Echo(string text);
    }

    [ServiceContract]
    public interface ITestServiceEvents
    {
        /// <summary>
        /// One-way, so publishing does not wait for a subscriber to answer.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Published(string message);
    }

    public enum TestTopics { First, Second }

    /// <summary>
    /// A second topic enum, distinct from TestTopics, that no proxy here subscribes to.
    /// </summary>
    public enum StatusTopics { Changed }

    [ServiceContract(CallbackContract = typeof(ITestServiceEvents))]
    public interface ITestSubscriptionService : ITestService, ISubscriptionService
    {
        /// <summary>
        /// One-way, so the caller gets no confirmation; the tests ask AmISubscribed afterwards.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Subscribe(TestTopics topic, string subscriberName);

        [OperationContract]
        void Publish(TestTopics topic, string message);

        [OperationContract]
        void PublishStatus(string message);
    }

    /// <summary>
    /// A single instance for all channels, so subscriptions made through one proxy are seen by
    /// Publish called through another.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class TestService : ITestSubscriptionService
    {
        private readonly SubscriberAccess<ITestServiceEvents> _subscribers = new SubscriberAccess<ITestServiceEvents>();

        public string Echo(string text) { return text; }
        public void Subscribe(TestTopics topic, string subscriberName) { _subscribers.Subscribe(topic, subscriberName); }
        public void UnsubscribeFromAllTopics() { _subscribers.UnsubscribeFromAllTopics(); }
        public bool AmISubscribed() { return _subscribers.AmISubscribed(); }
        public void Publish(TestTopics topic, string message) { _subscribers.Publish(topic, c => c.Published(message)); }
        /// <summary>
        /// Publishes on StatusTopics.Changed, a topic nobody subscribed to, which the tests expect
        /// to reach every subscriber.
        /// </summary>
        public void PublishStatus(string message) { _subscribers.Publish(StatusTopics.Changed, c => c.Published(message)); }
    }

    public class TestServiceProxy : SubscriptionServiceProxyBase<ITestSubscriptionService, ITestServiceEvents>
    {
        public TestServiceProxy(ITestServiceEvents callback, string address) : base(callback, "TestServiceClient", address + "/TestService") { RetryOpen = false; }
        /// <summary>
        /// Goes through the base's Subscribe, whose topics the restart test expects to be sent
        /// again on a new channel.
        /// </summary>
        public void Subscribe(TestTopics topic, string subscriberName) { base.Subscribe(topic, subscriberName); }
        /// <summary>
        /// Operations are invoked by name; Echo is declared on ITestService, which
        /// ITestSubscriptionService inherits.
        /// </summary>
        public string Echo(string text) { return Invoke<string>("Echo", text); }
        public void Publish(TestTopics topic, string message) { Invoke("Publish", topic, message); }
        public void PublishStatus(string message) { Invoke("PublishStatus", message); }
    }

    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Listener : ITestServiceEvents
    {
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
        public void Published(string message) { Received.Add(message); }

        /// <summary>
        /// Waits up to ten seconds for the oldest undelivered message and fails the test otherwise.
        /// </summary>
        public string Next()
        {
            string message;
            Assert.True(Received.TryTake(out message, TimeSpan.FromSeconds(10)), "nothing published reached the subscriber");
            return message;
        }
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own address, host and
    /// TestService, and Dispose aborts that host.
    /// </summary>
    public class SubscriptionPlumbingTests : IDisposable
    {
        private readonly string _address = Loopback.FreeAddress();
        private ServiceHost _host;

        public SubscriptionPlumbingTests()
        {
            _host = Loopback.Host<ITestSubscriptionService>(new TestService(), _address + "/TestService");
            // Mono opens a singleton's instance context on its first request and loses a request racing it
            new TestServiceProxy(new Listener(), _address).Echo("");
        }

        public void Dispose()
        {
            _host.Abort();
        }

        [Fact]
        public void SubscriberReceivesOnlyWhatIsPublishedOnItsTopic()
        {
            var first = new Listener();
            var second = new Listener();
            using (var firstProxy = new TestServiceProxy(first, _address))
            using (var secondProxy = new TestServiceProxy(second, _address))
            using (var publisher = new TestServiceProxy(new Listener(), _address))
            {
                firstProxy.Subscribe(TestTopics.First, "first");
                secondProxy.Subscribe(TestTopics.Second, "second");
                // Subscribe is one-way, so publishing waits for this request and reply checking
                // that the service reports each proxy subscribed.
                Assert.True(firstProxy.AmISubscribed() && secondProxy.AmISubscribed());

                // The two messages go to different topics, so each listener should see its own
                // first.
                publisher.Publish(TestTopics.First, "to first");
                publisher.Publish(TestTopics.Second, "to second");

                Assert.Equal("to first", first.Next());
                Assert.Equal("to second", second.Next());
            }
        }

        [Fact]
        public void PublishingReachesTheOtherSubscriberAfterOneChannelIsClosed()
        {
            var staying = new Listener();
            var leaving = new Listener();
            using (var stayingProxy = new TestServiceProxy(staying, _address))
            using (var leavingProxy = new TestServiceProxy(leaving, _address))
            using (var publisher = new TestServiceProxy(new Listener(), _address))
            {
                stayingProxy.Subscribe(TestTopics.First, "staying");
                leavingProxy.Subscribe(TestTopics.First, "leaving");
                Assert.True(stayingProxy.AmISubscribed() && leavingProxy.AmISubscribed());
                // opened before the close: Mono stalls a connection opened while another one closes
                publisher.Echo("");

                // Closes one subscriber's channel without unsubscribing first; the publish below
                // must still reach the other.
                leavingProxy.Close();
                publisher.Publish(TestTopics.First, "after close");

                Assert.Equal("after close", staying.Next());
            }
        }

        [Fact]
        public void TopicOfAnotherEnumReachesEverySubscriber()
        {
            var first = new Listener();
            var second = new Listener();
            using (var firstProxy = new TestServiceProxy(first, _address))
            using (var secondProxy = new TestServiceProxy(second, _address))
            {
                firstProxy.Subscribe(TestTopics.First, "first");
                secondProxy.Subscribe(TestTopics.Second, "second");
                Assert.True(firstProxy.AmISubscribed() && secondProxy.AmISubscribed());

                // Sent through firstProxy, yet neither proxy subscribed to StatusTopics; both
                // listeners still receive it.
                firstProxy.PublishStatus("status");

                Assert.Equal("status", first.Next());
                Assert.Equal("status", second.Next());
            }
        }

        [Fact]
        public void TopicsAreSubscribedAgainOnTheNextChannelAfterTheChannelBreaks()
        {
            var listener = new Listener();
            using (var subscriber = new TestServiceProxy(listener, _address))
            {
                subscriber.Subscribe(TestTopics.First, "subscriber");
                Assert.True(subscriber.AmISubscribed());

                // Aborting the host breaks the subscriber's channel; the replacement at the same
                // address runs a fresh TestService with no subscriptions.
                _host.Abort();
                _host = Loopback.Host<ITestSubscriptionService>(new TestService(), _address + "/TestService");
                // The same warm-up request the constructor gives the first host.
                new TestServiceProxy(new Listener(), _address).Echo("");
                try
                {
                    // This first call still finds the broken channel and may time out or fail;
                    // either outcome is expected.
                    subscriber.Echo("on the broken channel");
                }
                catch (TimeoutException)
                {
                }
                catch (CommunicationException)
                {
                }
                // This call succeeds, so the proxy is now on a new channel.
                Assert.Equal("renewed", subscriber.Echo("renewed"));
                new TestServiceProxy(new Listener(), _address).Publish(TestTopics.First, "again");

                // The fresh service can only know this listener if the proxy sent its First
                // subscription again on the new channel.
                Assert.Equal("again", listener.Next());
            }
        }

        [Fact]
        public void InvokeReachesAnOperationOfAnInheritedInterface()
        {
            using (var proxy = new TestServiceProxy(new Listener(), _address))
            {
                // Echo is reached through Invoke although it belongs to the inherited ITestService
                // contract.
                Assert.Equal("echo", proxy.Echo("echo"));
            }
        }
    }
}
