using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Records, per topic, the callback channel of each subscribing client and publishes events to the live ones.
    /// A topic of the service's own enum reaches the subscribers of that topic; a topic of another enum (the
    /// service status topics every events contract inherits) reaches every subscriber. A subscriber is known by its
    /// session, as each call may hand out another callback object for the same channel.
    /// </summary>
    public class SubscriberAccess<TCallback> : ISubscriberAccess<TCallback> where TCallback : class
    {
        private class Subscription
        {
            public string SessionId;
            public TCallback Callback;
            public Enum Topic;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        private static string CallingSession
        {
            get { return OperationContext.Current.SessionId; }
        }

        public void Subscribe(Enum topic, string subscriberName)
        {
            string session = CallingSession;
            TCallback callback = OperationContext.Current.GetCallbackChannel<TCallback>();
            InheritedCallbackOperations.Add(callback, OperationContext.Current);
            lock (_subscriptions)
            {
                if (!_subscriptions.Any(s => s.SessionId == session && s.Topic.Equals(topic)))
                {
                    _subscriptions.Add(new Subscription { SessionId = session, Callback = callback, Topic = topic });
                }
            }
        }

        public void UnsubscribeFromAllTopics()
        {
            string session = CallingSession;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.SessionId == session);
            }
        }

        public bool AmISubscribed()
        {
            string session = CallingSession;
            lock (_subscriptions)
            {
                return _subscriptions.Any(s => s.SessionId == session);
            }
        }

        public void Publish(Enum topic, Action<TCallback> action)
        {
            List<Subscription> receivers;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => ((ICommunicationObject)s.Callback).State != CommunicationState.Opened);
                receivers = _subscriptions.GroupBy(s => s.SessionId)
                    .Where(g => g.Any(s => s.Topic.Equals(topic)) || g.All(s => s.Topic.GetType() != topic.GetType()))
                    .Select(g => g.First()).ToList();
            }

            foreach (Subscription receiver in receivers)
            {
                try
                {
                    action(receiver.Callback);
                }
                catch (Exception exception) when (exception is CommunicationException || exception is TimeoutException || exception is ObjectDisposedException)
                {
                    // the subscriber has gone: drop all its subscriptions
                    ((ICommunicationObject)receiver.Callback).Abort();
                    lock (_subscriptions)
                    {
                        _subscriptions.RemoveAll(s => s.SessionId == receiver.SessionId);
                    }
                }
                catch (Exception)
                {
                    // one subscriber's failing callback leaves the others and the service's call alone
                }
            }
        }

        public void Dispose()
        {
            lock (_subscriptions)
            {
                _subscriptions.Clear();
            }
        }
    }
}
