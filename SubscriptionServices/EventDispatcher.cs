/*
 * Queues incoming events in a BlockingCollection and has one background thread, started by the
 * constructor, call the handler registered for each event's runtime type. Events with no handler
 * are dropped, and a handler's exception is logged while the loop goes on. After Dispose, new
 * events are refused, but the thread still drains what was already queued and then ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Talrelia.Diagnostics;

namespace SubscriptionServices
{
    /// <summary>
    /// Hands the events an owner receives, one at a time and in order, to the handler registered for their type,
    /// on a thread of its own (so no handler runs on a WCF callback thread).
    /// </summary>
    public class EventDispatcher : IDisposable
    {
        private readonly Dictionary<Type, Action<EventBase>> _handlers = new Dictionary<Type, Action<EventBase>>();
        private readonly BlockingCollection<EventBase> _queue = new BlockingCollection<EventBase>();

        public EventDispatcher(ISubscriptionEvent owner)
        {
            // IsBackground lets the process exit while the thread waits. The owner is used only to
            // name the thread.
            Thread thread = new Thread(Run) { IsBackground = true, Name = owner.GetType().Name + " events" };
            thread.Start();
        }

        public void RegisterHandlerForType(Type eventType, Action<EventBase> handler)
        {
            lock (_handlers)
            {
                // Replaces any earlier handler for the same type. The lock is needed because Run
                // reads the dictionary on its own thread.
                _handlers[eventType] = handler;
            }
        }

        public void DispatchEvent(EventBase theEvent)
        {
            // Add throws InvalidOperationException once Dispose has called CompleteAdding, and the
            // event is then dropped without notice.
            try
            {
                _queue.Add(theEvent);
            }
            catch (InvalidOperationException)
            {
                // disposed
            }
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
        }

        private void Run()
        {
            // Blocks while the queue is empty, and ends once CompleteAdding has been called and
            // the queue is empty.
            foreach (EventBase theEvent in _queue.GetConsumingEnumerable())
            {
                Action<EventBase> handler;
                lock (_handlers)
                {
                    // The lookup is by exact type, so a subclass of a registered event type finds
                    // no handler and is skipped.
                    _handlers.TryGetValue(theEvent.GetType(), out handler);
                }
                if (handler == null)
                    continue;
                try
                {
                    handler(theEvent);
                }
                catch (Exception ex)
                {
                    Log.Error("Handling {0} failed: {1}", theEvent.GetType().Name, ex);
                }
            }
        }
    }
}
