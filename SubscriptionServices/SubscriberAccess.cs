/*
 * Server-side registry of a hub service's subscribers. Subscribe records the caller's callback
 * channel with its event-type names and returns current-state events from the getters added
 * through RegisterGetForType. Publish sends an event to each subscriber whose set holds the
 * event's full type name. A subscriber leaves when its channel faults or closes, when a callback
 * throws, or, with all the others, on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Talrelia.Diagnostics;

namespace SubscriptionServices
{
    public interface ISubscriberAccess : IDisposable
    {
        List<EventBase> Subscribe(List<string> eventTypes, string subscriberName);

        void Publish(EventBase theEvent);

        /// <summary>
        /// The key is a type's full name, compared with the strings subscribers pass to Subscribe.
        /// </summary>
        void RegisterGetForType(string typeFullName, Func<EventBase> getCurrent);
    }

    /// <summary>
    /// Holds the subscribers of a hub service: each one's callback channel and the event types it asked for.
    /// Subscribe must be called inside the service operation (it takes the caller's callback channel).
    /// </summary>
    public class SubscriberAccess : ISubscriberAccess
    {
        private class Subscriber
        {
            public string Name;
            public ISubscriptionEvent Callback;
            public HashSet<string> EventTypes;
        }

        private readonly List<Subscriber> _subscribers = new List<Subscriber>();
        private readonly Dictionary<string, Func<EventBase>> _getters = new Dictionary<string, Func<EventBase>>();

        public void RegisterGetForType(string typeFullName, Func<EventBase> getCurrent)
        {
            // Replaces an earlier getter under the same name. _getters takes no lock here, and
            // Subscribe reads it without one.
            _getters[typeFullName] = getCurrent;
        }

        public List<EventBase> Subscribe(List<string> eventTypes, string subscriberName)
        {
            // OperationContext.Current is set only on a thread running a service operation.
            ISubscriptionEvent callback = OperationContext.Current.GetCallbackChannel<ISubscriptionEvent>();
            Subscriber subscriber = new Subscriber { Name = subscriberName, Callback = callback, EventTypes = new HashSet<string>(eventTypes) };

            ICommunicationObject channel = (ICommunicationObject)callback;
            // Either channel event removes the subscriber. Remove ignores a subscriber already
            // gone, so these handlers and Publish can all report the same one.
            channel.Faulted += (s, e) => Remove(subscriber);
            channel.Closed += (s, e) => Remove(subscriber);

            lock (_subscribers)
            {
                _subscribers.Add(subscriber);
            }
            Log.Info("Subscriber {0} subscribed", subscriberName);

            // Example: for eventTypes A and B, where only A has a getter and it returns null, the
            // result is an empty list. B is still subscribed to even though it has no getter.
            List<EventBase> current = new List<EventBase>();
            foreach (string eventType in eventTypes)
            {
                Func<EventBase> getCurrent;
                if (_getters.TryGetValue(eventType, out getCurrent))
                {
                    EventBase theEvent = getCurrent();
                    if (theEvent != null)
                        current.Add(theEvent);
                }
            }
            return current;
        }

        public void Publish(EventBase theEvent)
        {
            string eventType = theEvent.GetType().FullName;
            List<Subscriber> subscribers;
            lock (_subscribers)
            {
                // Matching subscribers are copied under the lock and called outside it. A slow
                // callback then does not hold up Subscribe or Remove, and Remove can change the
                // list while the copy is iterated.
                subscribers = _subscribers.Where(s => s.EventTypes.Contains(eventType)).ToList();
            }

            foreach (Subscriber subscriber in subscribers)
            {
                // A callback that throws is aborted and removed, and the loop goes on with the
                // remaining subscribers.
                try
                {
                    subscriber.Callback.OnEvent(theEvent);
                }
                catch (Exception ex)
                {
                    Log.Warning("Publishing to {0} failed: {1}", subscriber.Name, ex.Message);
                    ((ICommunicationObject)subscriber.Callback).Abort();
                    Remove(subscriber);
                }
            }
        }

        public void Dispose()
        {
            lock (_subscribers)
            {
                // Forgets every subscriber without closing or aborting their channels.
                _subscribers.Clear();
            }
        }

        private void Remove(Subscriber subscriber)
        {
            lock (_subscribers)
            {
                if (_subscribers.Remove(subscriber))
                    Log.Info("Subscriber {0} removed", subscriber.Name);
            }
        }
    }
}
