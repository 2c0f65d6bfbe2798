using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using APIInterfaces;
using APIInterfaces.MultiChoiceVoting;
using MultiChoiceVotingAPIProxy;
using SubscriptionServices;
using Xunit;

namespace HubContracts.Tests
{
    public class MultiChoiceProxyFactory : ISubscriptionServiceProxyFactory<MultiChoiceVotingProxy>
    {
        public MultiChoiceVotingProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
        {
            return new MultiChoiceVotingProxy(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails);
        }

        public MultiChoiceVotingProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
        {
            return new MultiChoiceVotingProxy(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails);
        }

        public MultiChoiceVotingProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
        {
            return new MultiChoiceVotingProxy(hubUid, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails);
        }
    }

    /// <summary>Records what reaches the aggregator's handlers, in order.</summary>
    public class RecordingAggregator : SubscriptionServiceProxyAggregatorBase<MultiChoiceVotingProxy, MultiChoiceProxyFactory>
    {
        public readonly BlockingCollection<string> Seen = new BlockingCollection<string>();

        public RecordingAggregator()
        {
            _eventDispatcher.RegisterHandlerForType(typeof(FeatureStatusEvent),
                e => Seen.Add("status " + e.EndpointUID + " " + _proxies.ContainsKey(e.EndpointUID)));
        }

        public void Connect(params SubscriptionEndpoint[] endpoints)
        {
            ConnectToEndpoints("test", endpoints, "multichoicevoting", new List<string> { typeof(FeatureStatusEvent).FullName }, false);
        }

        public bool Subscribed(string hubUid) { lock (_proxies) return _proxies[hubUid].Subscribed; }

        protected override void HandleSubscribedEvent(EventBase theEvent) { Seen.Add("subscribed " + theEvent.EndpointUID); }

        protected override void HandleFaultedEvent(EventBase theEvent) { Seen.Add("faulted " + theEvent.EndpointUID); }
    }

    public class AggregatorTests
    {
        static AggregatorTests()
        {
            KnownTypesRegistration.RegisterTypes();
        }

        private static string Next(RecordingAggregator aggregator)
        {
            string seen;
            Assert.True(aggregator.Seen.TryTake(out seen, 10000));
            return seen;
        }

        [Fact]
        public void HubStateReachesHandlersAndAnUnreachableHubFaults()
        {
            string address = Loopback.FreeAddress();
            ServiceHost host = Loopback.Host(new MultiChoiceHub(), typeof(IMultiChoiceVotingSubscriptionService), address + "multichoicevoting");
            RecordingAggregator aggregator = new RecordingAggregator();
            try
            {
                aggregator.Connect(new SubscriptionEndpoint { EndpointUID = "hub:1", Address = address },
                                   new SubscriptionEndpoint { EndpointUID = "hub:2", Address = Loopback.FreeAddress() });

                List<string> seen = new List<string> { Next(aggregator), Next(aggregator), Next(aggregator) };

                Assert.True(seen.IndexOf("status hub:1 True") < seen.IndexOf("subscribed hub:1"));
                Assert.Contains("faulted hub:2", seen);
                Assert.True(aggregator.Subscribed("hub:1"));
                Assert.False(aggregator.Subscribed("hub:2"));
            }
            finally
            {
                aggregator.Dispose();
                host.Abort();
            }
        }
    }
}
