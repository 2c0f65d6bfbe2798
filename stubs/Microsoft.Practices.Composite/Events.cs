// Stand-in for Prism v2 CAL (Composite Application Library): event aggregator and composite events.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : CompositeEventBase, new();
    }

    // Not named EventBase: modules import this namespace together with SubscriptionServices and mean that EventBase.
    public abstract class CompositeEventBase
    {
        internal Dispatcher UIDispatcher { get; set; }
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, CompositeEventBase> _events = new Dictionary<Type, CompositeEventBase>();

        // Built by the bootstrapper on the UI thread: UIThread subscribers are called on this dispatcher.
        private readonly Dispatcher _uiDispatcher = Dispatcher.CurrentDispatcher;

        public TEventType GetEvent<TEventType>() where TEventType : CompositeEventBase, new()
        {
            lock (_events)
            {
                CompositeEventBase ev;
                if (!_events.TryGetValue(typeof(TEventType), out ev))
                {
                    // UIThread subscribers run on the dispatcher of the thread that built this
                    // aggregator, whereas Prism uses the WPF application's dispatcher.
                    ev = new TEventType { UIDispatcher = _uiDispatcher };
                    _events.Add(typeof(TEventType), ev);
                }
                return (TEventType)ev;
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public class CompositePresentationEvent<TPayload> : Microsoft.Practices.Composite.Events.CompositeEventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// Prism's Subscribe returns a SubscriptionToken and accepts a filter predicate; this one
        /// returns nothing, takes no filter and has no matching Unsubscribe.
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
        {
            lock (_subscriptions)
            {
                _subscriptions.Add(new Subscription(action, threadOption, keepSubscriberReferenceAlive));
            }
        }

        public void Publish(TPayload payload)
        {
            var calls = new List<KeyValuePair<Action<TPayload>, ThreadOption>>();
            lock (_subscriptions)
            {
                foreach (Subscription subscription in _subscriptions.ToArray())
                {
                    Action<TPayload> action = subscription.GetAction();
                    if (action == null)
                        _subscriptions.Remove(subscription); // its subscriber was collected
                    else
                        calls.Add(new KeyValuePair<Action<TPayload>, ThreadOption>(action, subscription.ThreadOption));
                }
            }

            foreach (var call in calls)
            {
                Action<TPayload> action = call.Key;
                if (call.Value == ThreadOption.UIThread && UIDispatcher != null)
                    UIDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => action(payload)));
                else if (call.Value == ThreadOption.BackgroundThread)
                    ThreadPool.QueueUserWorkItem(state => action(payload));
                else
                    action(payload);
            }
        }

        private class Subscription
        {
            private readonly Action<TPayload> _action;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            public Subscription(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
            {
                ThreadOption = threadOption;
                if (keepSubscriberReferenceAlive || action.Target == null)
                {
                    _action = action;
                }
                else
                {
                    // A weak reference lets the subscriber be collected; its subscription then ends.
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                }
            }

            public ThreadOption ThreadOption { get; private set; }

            public Action<TPayload> GetAction()
            {
                if (_action != null)
                    return _action;
                object target = _target.Target;
                return target == null ? null : (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, _method);
            }
        }
    }
}
