using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using APIInterfaces;
using APIInterfaces.MultiChoiceVoting;
using MultiChoiceVotingAPIProxy;
using SubscriptionServices;
using Xunit;

namespace HubContracts.Tests
{
    /// <summary>A multiple-choice hub front: grants handle 7 and publishes one keypad's answer through SubscriberAccess.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MultiChoiceHub : IMultiChoiceVotingSubscriptionService
    {
        public readonly SubscriberAccess Subscribers = new SubscriberAccess();

        public MultiChoiceHub()
        {
            Subscribers.RegisterGetForType(typeof(FeatureStatusEvent).FullName, () => new FeatureStatusEvent("hub:1", new FeatureStatus(true, true) { LicensedDeviceLimit = 25 }));
            // as ClickController's KeypadData getter: publishes the state instead of returning it
            Subscribers.RegisterGetForType(typeof(ModalStateEvent).FullName, () =>
            {
                Subscribers.Publish(new ModalStateEvent("hub:1", true, 3));
                return null;
            });
        }

        public List<EventBase> Subscribe(List<string> eventTypes, string subscriberName) { return Subscribers.Subscribe(eventTypes, subscriberName); }

        public void KeepAlive() { }

        public APIMethodInvocationResult RequestOpenModalMultiChoiceVote(List<string> choices, byte minNumResponses, byte maxNumResponses,
                                                                         MultiChoiceVotingFlags flags, OptionalIdentityType requiredIdentityOption, string shortCaption)
        {
            MultiChoiceResults result = new MultiChoiceResults { UID = "A1", NumResponses = 2, Responses = new List<byte> { 2, 3 }, VoteTimer = 40 };
            result.Identities.Add(new IndexIdentity(12));
            Subscribers.Publish(new MultiChoiceResultsEvent("hub:1", 0, 7, new List<MultiChoiceResults> { result }));
            return new APIMethodInvocationResult(7);
        }

        public CloseModalMultiChoiceReturnValue CloseModalMultiChoiceVote(uint handle)
        {
            return new CloseModalMultiChoiceReturnValue { IsClosedSuccessfully = handle == 7 };
        }
    }

    public class EventSink : ISubscriptionEvent
    {
        private readonly List<EventBase> _events = new List<EventBase>();

        public void OnEvent(EventBase payload) { lock (_events) _events.Add(payload); }

        /// <summary>The first event of type T received, waiting up to 10 s for it.</summary>
        public T First<T>() where T : EventBase
        {
            for (int i = 0; i < 1000; i++)
            {
                lock (_events)
                    foreach (EventBase e in _events)
                        if (e is T)
                            return (T)e;
                Thread.Sleep(10);
            }
            throw new TimeoutException("no " + typeof(T).Name);
        }
    }

    public class MultiChoiceVotingTests
    {
        static MultiChoiceVotingTests()
        {
            KnownTypesRegistration.RegisterTypes();
        }

        [Fact]
        public void VoteResultAndResultsEventSurviveTheWire()
        {
            string address = Loopback.FreeAddress();
            ServiceHost host = Loopback.Host(new MultiChoiceHub(), typeof(IMultiChoiceVotingSubscriptionService), address);
            EventSink sink = new EventSink();
            MultiChoiceVotingProxy proxy = new MultiChoiceVotingProxy("hub:1", "test", sink,
                new List<string> { typeof(FeatureStatusEvent).FullName, typeof(ModalStateEvent).FullName, typeof(MultiChoiceResultsEvent).FullName },
                new NetTcpBinding(SecurityMode.None), new EndpointAddress(address), false);
            try
            {
                Assert.Equal(25u, sink.First<FeatureStatusEvent>().Status.LicensedDeviceLimit);
                Assert.Equal(3u, sink.First<ModalStateEvent>().ModeHandle);
                sink.First<SubscribedEvent>();

                APIMethodInvocationResult result = proxy.RequestOpenModalMultiChoiceVote(new List<string> { "a", "b", "c" }, 1, 2,
                    MultiChoiceVotingFlags.NoFlags, OptionalIdentityType.None, "Q");
                Assert.Equal(APIMethodInvocationResultType.Success, result.Result);
                Assert.Equal(7u, result.Handle);

                MultiChoiceResultsEvent results = sink.First<MultiChoiceResultsEvent>();
                Assert.Equal("hub:1", results.EndpointUID);
                Assert.Equal(7u, results.Handle);
                Assert.Equal(new List<byte> { 2, 3 }, results.Results[0].Responses);
                Assert.Equal(12, ((IndexIdentity)Assert.Single(results.Results[0].Identities)).Index);
                Assert.True(proxy.CloseModalMultiChoiceVote(7).IsClosedSuccessfully);
            }
            finally
            {
                proxy.Dispose();
                host.Abort();
            }
        }
    }
}
