/*
 * Client for one hub's duplex subscription service, driven by a single one-shot Timer that each
 * tick re-arms. While there is no channel, a tick builds a channel factory, opens a channel and
 * calls Subscribe. Once subscribed, ticks call KeepAlive instead. A failing KeepAlive, a channel
 * fault, or a communication error in Invoke leads to HandleLost, which clears the channel, sends
 * one FaultedEvent and schedules a resubscribe. _lock guards the channel, the flags and the timer,
 * and Abort sets _disposed so any later tick, reschedule or late connect stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using Talrelia.Diagnostics;

namespace SubscriptionServices
{
    /// <summary>
    /// A duplex client of one hub subscription service. It subscribes in the background, hands the current state
    /// events and then a SubscribedEvent to its owner, forwards pushed events, sends KeepAlive, and on a lost
    /// connection hands a FaultedEvent to its owner and subscribes again.
    /// </summary>
    public abstract class SubscriptionServiceProxyBase<TService> : IDisposable where TService : class, ISubscriptionService
    {
        /// <summary>
        /// Both intervals are 10 s. RetryIntervalMs is the wait before a new subscribe attempt, and
        /// KeepAliveIntervalMs is both the ping period and the longest a ping may take.
        /// </summary>
        private const int RetryIntervalMs = 10000;
        private const int KeepAliveIntervalMs = 10000;

        /// <summary>
        /// Multiple concurrency with no synchronization context lets pushed events arrive on
        /// several I/O threads at once. Each one is passed straight to the owner, so the owner must
        /// accept concurrent OnEvent calls.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private class CallbackReceiver : ISubscriptionEvent
        {
            public ISubscriptionEvent Owner;

            public void OnEvent(EventBase payload)
            {
                Owner.OnEvent(payload);
            }
        }

        private readonly string _hubId;
        private readonly string _subscriberName;
        private readonly ISubscriptionEvent _callbackObject;
        private readonly List<string> _eventTypeNames;
        /// <summary>
        /// Takes the callback InstanceContext and builds a fresh factory for each connect attempt.
        /// The three public constructors differ only in this function.
        /// </summary>
        private readonly Func<InstanceContext, DuplexChannelFactory<TService>> _createFactory;
        private readonly InstanceContext _callbackContext;
        private readonly bool _retryIfInitialSubscribeFails;
        private readonly object _lock = new object();
        private readonly Timer _timer;
        private TService _channel;
        private bool _everSubscribed;
        private bool _disposed;

        protected SubscriptionServiceProxyBase(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
            : this(hubId, subscriberName, callbackObject, eventTypeNames, retryIfInitialSubscribeFails,
                   c => new DuplexChannelFactory<TService>(c, endpointConfigurationName))
        {
        }

        protected SubscriptionServiceProxyBase(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
            : this(hubId, subscriberName, callbackObject, eventTypeNames, retryIfInitialSubscribeFails,
                   c => new DuplexChannelFactory<TService>(c, endpointConfigurationName, new EndpointAddress(remoteAddress)))
        {
        }

        protected SubscriptionServiceProxyBase(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
            : this(hubId, subscriberName, callbackObject, eventTypeNames, retryIfInitialSubscribeFails,
                   c => new DuplexChannelFactory<TService>(c, binding, remoteAddress))
        {
        }

        private SubscriptionServiceProxyBase(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, bool retryIfInitialSubscribeFails, Func<InstanceContext, DuplexChannelFactory<TService>> createFactory)
        {
            _hubId = hubId;
            _subscriberName = subscriberName;
            _callbackObject = callbackObject;
            // The list is copied, so the caller's later changes do not alter what each resubscribe
            // asks for.
            _eventTypeNames = new List<string>(eventTypeNames);
            _retryIfInitialSubscribeFails = retryIfInitialSubscribeFails;
            _createFactory = createFactory;
            // One InstanceContext is reused by every factory, so every channel this proxy opens
            // delivers into the same receiver.
            _callbackContext = new InstanceContext(new CallbackReceiver { Owner = callbackObject });
            _timer = new Timer(OnTimer);
            // A due time of 0 and an infinite period make the first subscribe attempt start at
            // once on a thread-pool thread. Each later tick is armed only through Schedule.
            _timer.Change(0, Timeout.Infinite);
        }

        public bool Subscribed { get; private set; }

        /// <summary>
        /// The operation is found by name and argument count over TService and all the interfaces
        /// it extends, and the first match wins. Example: Invoke("CloseModalMultiChoiceVote",
        /// handle) looks for a one-parameter method of that name.
        /// </summary>
        protected T Invoke<T>(string methodName, params object[] parameters)
        {
            // _channel is read once, so the call uses the same channel that was checked even if
            // HandleLost clears the field meanwhile. A call made before any successful subscribe
            // throws.
            TService channel = _channel;
            if (channel == null)
                throw new CommunicationObjectFaultedException("Not subscribed to " + _hubId);

            MethodInfo method = new[] { typeof(TService) }.Concat(typeof(TService).GetInterfaces())
                .SelectMany(i => i.GetMethods())
                .First(m => m.Name == methodName && m.GetParameters().Length == parameters.Length);
            try
            {
                return (T)method.Invoke(channel, parameters);
            }
            catch (TargetInvocationException ex)
            {
                // Only communication and timeout failures mark the channel lost, and other service
                // exceptions leave it in place. Callers get the inner exception, not
                // TargetInvocationException.
                if (ex.InnerException is CommunicationException || ex.InnerException is TimeoutException)
                    HandleLost(channel);
                throw ex.InnerException;
            }
        }

        protected void Invoke(string methodName, params object[] parameters)
        {
            // A void operation returns null, and casting null to object always succeeds.
            Invoke<object>(methodName, parameters);
        }

        /// <summary>
        /// Sets _disposed under the lock before aborting, so a tick, Connect or HandleLost running
        /// on another thread sees it and stops. The owner gets no FaultedEvent from this path.
        /// </summary>
        public void Abort()
        {
            TService channel;
            lock (_lock)
            {
                _disposed = true;
                // A tick already running can still finish, but its Schedule will not re-arm the
                // timer.
                _timer.Dispose();
                channel = _channel;
                _channel = null;
                Subscribed = false;
            }

            if (channel != null)
                ((ICommunicationObject)channel).Abort();
        }

        /// <remarks>Aborts: a graceful Close of a duplex channel waits out its timeout under Mono.</remarks>
        public virtual void Dispose()
        {
            Abort();
        }

        private void OnTimer(object state)
        {
            TService channel;
            lock (_lock)
            {
                if (_disposed)
                    return;
                channel = _channel;
            }

            if (channel != null)
            {
                try
                {
                    // bounded: under Mono a call to a hub that went away can hang until the send timeout
                    if (!Task.Factory.StartNew(channel.KeepAlive).Wait(KeepAliveIntervalMs))
                        throw new TimeoutException();
                }
                catch (Exception)
                {
                    // A KeepAlive that throws or outlasts KeepAliveIntervalMs counts as a lost
                    // connection. HandleLost schedules the retry itself, which is why this returns
                    // without reaching Schedule.
                    HandleLost(channel);
                    return;
                }
            }
            else if (!Connect())
            {
                // With no successful subscribe yet and retry off, one FaultedEvent is sent and the
                // timer is never re-armed, so the proxy stays idle until disposed. After a first
                // success, failed reconnects send nothing and retry every RetryIntervalMs.
                if (!_everSubscribed && !_retryIfInitialSubscribeFails)
                {
                    Notify(new FaultedEvent(_hubId));
                    return;
                }
            }
            // Example: after a successful Connect, Subscribed is true, so the next tick is a
            // KeepAlive 10 s later. After a failed attempt with retry on, the next tick is another
            // subscribe 10 s later.
            Schedule(Subscribed ? KeepAliveIntervalMs : RetryIntervalMs);
        }

        private bool Connect()
        {
            // a new factory each time: under Mono aborting a channel disposes its factory
            TService channel = null;
            try
            {
                channel = _createFactory(_callbackContext).CreateChannel();
                ((ICommunicationObject)channel).Open();
                // Subscribe returns the current-state events for the requested types, and the
                // owner is given them below.
                List<EventBase> current = channel.Subscribe(_eventTypeNames, _subscriberName);

                lock (_lock)
                {
                    // If Dispose ran while the channel was opening, the new channel is aborted.
                    // OnTimer then either reaches a Schedule that does nothing or, before a first
                    // subscribe with retry off, sends a FaultedEvent.
                    if (_disposed)
                    {
                        ((ICommunicationObject)channel).Abort();
                        return false;
                    }
                    _channel = channel;
                    Subscribed = true;
                    _everSubscribed = true;
                }
                ((ICommunicationObject)channel).Faulted += (s, e) => HandleLost(channel);

                // State events reach the owner before SubscribedEvent, so the owner has the
                // current state by the time it is told the subscription is in place.
                foreach (EventBase theEvent in current)
                    Notify(theEvent);
                Notify(new SubscribedEvent(_hubId));
                return true;
            }
            catch (Exception ex)
            {
                // Any failure of the factory, Open or Subscribe aborts the half-built channel and
                // returns false. Nothing is sent to the owner from here.
                Log.Warning("Subscribing to {0} failed: {1}", _hubId, ex.Message);
                if (channel != null)
                    ((ICommunicationObject)channel).Abort();
                return false;
            }
        }

        private void HandleLost(TService channel)
        {
            lock (_lock)
            {
                // Acts only on the current channel. A second report of the same loss, such as
                // Faulted plus a failing call, finds _channel already cleared or replaced and
                // returns, so the owner gets one FaultedEvent per lost channel.
                if (_disposed || !ReferenceEquals(channel, _channel))
                    return;
                _channel = null;
                Subscribed = false;
            }
            ((ICommunicationObject)channel).Abort();
            Notify(new FaultedEvent(_hubId));
            Schedule(RetryIntervalMs);
        }

        private void Notify(EventBase theEvent)
        {
            try
            {
                // Owner exceptions are logged and swallowed so they cannot break the subscribe,
                // keep-alive or retry path.
                _callbackObject.OnEvent(theEvent);
            }
            catch (Exception ex)
            {
                Log.Error("Handing {0} to the subscriber failed: {1}", theEvent.GetType().Name, ex);
            }
        }

        private void Schedule(int dueMs)
        {
            lock (_lock)
            {
                // Once disposed, the timer is left alone, since Change on a disposed Timer throws
                // ObjectDisposedException.
                if (!_disposed)
                    _timer.Change(dueMs, Timeout.Infinite);
            }
        }
    }
}
