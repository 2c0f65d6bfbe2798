/*
 * Runs the client's service proxies against WCF hosts started in this process on a loopback port.
 * Each test hosts a small singleton service with Loopback.Host, drives the real proxy type against
 * it, and aborts the host in a finally block even when an assertion fails. The mailbox test
 * follows a request, a one-way subscribe and a send back through the duplex callback into a
 * MailboxListener queue. The database test redirects a configured proxy's factory to the test host
 * by reflection and checks the answer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Reflection;
using Talrelia.Data;
using Talrelia.Services;
using Xunit;

namespace ServicePlumbing.Tests
{
    /// <summary>
    /// One instance serves every channel, so the message stored by SendMessageToEveryone is what a
    /// later GetMessageSentToEveryone returns; calls are handled one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class TestMailboxService : IMailboxSubscriptionService
    {
        private readonly SubscriberAccess<IMailboxServiceEvents> _subscribers = new SubscriberAccess<IMailboxServiceEvents>();
        private string _message;

        public void ClearMessageSentToEveryone() { _message = null; }
        public void ReplyToMessages(List<int> messageIds, string message, bool alert) { }
        public string GetMessageSentToEveryone() { return _message; }

        public void SendMessageToEveryone(string message, bool alert)
        {
            // Stored before publishing, so a caller woken by the callback already finds the new
            // message when it asks for it.
            _message = message;
            // Publishes on ServiceAvailabilityAndConfiguration, the topic the test subscribes to.
            _subscribers.Publish(MailBoxServiceSubscriptionTopics.ServiceAvailabilityAndConfiguration, c => c.MessageSentToEveryoneChanged(message));
        }

        public void Subscribe(MailBoxServiceSubscriptionTopics topic, string subscriberName) { _subscribers.Subscribe(topic, subscriberName); }
        public void UnsubscribeFromAllTopics() { _subscribers.UnsubscribeFromAllTopics(); }
        public bool AmISubscribed() { return _subscribers.AmISubscribed(); }
        public ServiceInitialisationStatus GetServiceInitialisationStatus() { return ServiceInitialisationStatus.Open; }
        public Version GetServiceVersion() { return new Version(3, 0); }
        public void SubscribeToOtherServices() { }
        public void UnsubscribeAll() { }
        public void CloseService() { }
        public void OpenService() { }
    }

    /// <summary>
    /// Callbacks run on WCF's own threads rather than a synchronization context and may arrive
    /// while a proxy call is outstanding, so a test thread blocked in Next does not hold them up.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MailboxListener : IMailboxServiceEvents
    {
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
        public void MessageSentToEveryoneChanged(string message) { Received.Add(message); }
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName) { }

        /// <summary>
        /// Blocks up to ten seconds for the oldest undelivered callback and fails the test with a
        /// message if none arrives.
        /// </summary>
        public string Next()
        {
            string message;
            Assert.True(Received.TryTake(out message, TimeSpan.FromSeconds(10)), "no callback came back");
            return message;
        }
    }

    /// <summary>
    /// The part of the DatabaseAccessService contract the test's service answers; same name and namespace on the wire.
    /// </summary>
    [ServiceContract(Name = "IDatabaseAccessService")]
    public interface IChoiceSetAccess
    {
        [OperationContract]
        List<ChoiceSet> GetChoiceSetsForQuestion(int questionId);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class TestChoiceSetAccess : IChoiceSetAccess
    {
        /// <summary>
        /// Echoes the question id into its single answer, so the caller can tell the argument
        /// crossed the wire.
        /// </summary>
        public List<ChoiceSet> GetChoiceSetsForQuestion(int questionId)
        {
            return new List<ChoiceSet> { new ChoiceSet { QuestionId = questionId, Text = "Yes", Value = 1 } };
        }
    }

    public class ServiceProxyTests
    {
        [Fact]
        public void MailboxProxyCallReachesTheServiceAndItsCallbackComesBack()
        {
            string address = Loopback.FreeAddress();
            ServiceHost host = Loopback.Host<IMailboxSubscriptionService>(new TestMailboxService(), address + "/MailboxService");
            try
            {
                var listener = new MailboxListener();
                // Given the bare base address, while the host listens below it at /MailboxService;
                // the using closes the proxy before the host is aborted.
                using (var proxy = new MailboxServiceProxy(listener, "MailboxServiceClient", address))
                {
                    // a request before the one-way one: Mono loses a request racing the first one to a singleton
                    Assert.Null(proxy.GetMessageSentToEveryone());
                    // Subscribing before the send puts this channel among those
                    // SendMessageToEveryone publishes to.
                    proxy.Subscribe(MailBoxServiceSubscriptionTopics.ServiceAvailabilityAndConfiguration, "test");
                    proxy.SendMessageToEveryone("hello", false);

                    // The callback comes first; the stored value then shows the service kept the
                    // message as well.
                    Assert.Equal("hello", listener.Next());
                    Assert.Equal("hello", proxy.GetMessageSentToEveryone());
                }
            }
            finally
            {
                // Abort tears the host down without waiting for channels still open, so a failed
                // assertion cannot leave the test hanging on close.
                host.Abort();
            }
        }

        [Fact]
        public void DatabaseAccessProxyCallReachesTheServiceAndItsAnswerComesBack()
        {
            string address = Loopback.FreeAddress() + "/DatabaseAccessService";
            ServiceHost host = Loopback.Host<IChoiceSetAccess>(new TestChoiceSetAccess(), address);
            try
            {
                var proxy = new DatabaseAccessServiceProxy("DatabaseAccessServiceClient");
                // the configured endpoint, moved to the test's free port
                var factory = (ChannelFactory)typeof(ServiceProxyBase<IDatabaseAccessService>)
                    .GetField("_factory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
                // Set before the first operation, so GetChoiceSetsForQuestion goes to the test
                // host instead of the configured address.
                factory.Endpoint.Address = new EndpointAddress(address);
                List<ChoiceSet> choices = proxy.GetChoiceSetsForQuestion(7);
                proxy.Close();

                // The 7 sent comes back as the QuestionId TestChoiceSetAccess copied into its one
                // ChoiceSet.
                Assert.Equal(7, choices[0].QuestionId);
                Assert.Equal("Yes", choices[0].Text);
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
