/*
 * Client-side base that holds one proxy per hub endpoint and is the ISubscriptionEvent owner of
 * all of them. ConnectToEndpoints creates proxies through the factory type over net.tcp bindings.
 * Each proxy hands its events to OnEvent, which queues them on an EventDispatcher whose
 * SubscribedEvent and FaultedEvent handlers subclasses override. Connecting, closing and OnEvent
 * share the dictionary's lock, and Dispose closes every proxy before stopping the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SubscriptionServices
{
    /// <summary>
    /// Its three overloads mirror the three public constructors of SubscriptionServiceProxyBase.
    /// ConnectToEndpoints uses only the Binding overload.
    /// </summary>
    public interface ISubscriptionServiceProxyFactory<TProxy>
    {
        TProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails);

        TProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails);

        TProxy CreateInstance(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails);
    }

    /// <summary>
    /// Keeps one proxy per hub endpoint (keyed by the hub's EndpointUID) and receives all their events.
    /// </summary>
    public abstract class SubscriptionServiceProxyAggregatorBase<TProxy, TFactory> : ISubscriptionEvent, IDisposable
        where TProxy : class, IDisposable
        where TFactory : ISubscriptionServiceProxyFactory<TProxy>, new()
    {
        /// <summary>
        /// Keyed by EndpointUID. Every access in this class locks the dictionary.
        /// </summary>
        protected Dictionary<string, TProxy> _proxies = new Dictionary<string, TProxy>();
        protected EventDispatcher _eventDispatcher;
        private readonly TFactory _factory;

        protected SubscriptionServiceProxyAggregatorBase() : this(new TFactory())
        {
        }

        protected SubscriptionServiceProxyAggregatorBase(TFactory factory)
        {
            _factory = factory;
            // The dispatcher's thread starts here, and both handlers are registered before any
            // proxy exists to deliver events.
            _eventDispatcher = new EventDispatcher(this);
            _eventDispatcher.RegisterHandlerForType(typeof(SubscribedEvent), HandleSubscribedEvent);
            _eventDispatcher.RegisterHandlerForType(typeof(FaultedEvent), HandleFaultedEvent);
        }

        /// <summary>
        /// Creates a proxy to serviceRelativeAddress at each endpoint (net.tcp, no security).
        /// </summary>
        protected void ConnectToEndpoints(string subscriberName, IEnumerable<SubscriptionEndpoint> endpoints, string serviceRelativeAddress, List<string> eventTypeNames, bool retryIfInitialSubscribeFails)
        {
            lock (_proxies)
            {
                foreach (SubscriptionEndpoint endpoint in endpoints)
                {
                    // An endpoint whose UID already has a proxy is skipped. A repeated call with
                    // an overlapping list therefore only adds new hubs, and a known UID with a
                    // changed address keeps its old proxy.
                    if (_proxies.ContainsKey(endpoint.EndpointUID))
                        continue;

                    Binding binding = new NetTcpBinding(SecurityMode.None);
                    // The endpoint address and the relative address are joined as plain strings
                    // with nothing between them, so one of them must supply the separating slash.
                    EndpointAddress address = new EndpointAddress(new Uri(endpoint.Address + serviceRelativeAddress), EndpointIdentity.CreateSpnIdentity(string.Empty));
                    // The new proxy starts subscribing at once on a timer thread. Any event it
                    // raises waits for this lock, so OnEvent runs only after the Add.
                    _proxies.Add(endpoint.EndpointUID, _factory.CreateInstance(endpoint.EndpointUID, subscriberName, this, eventTypeNames, binding, address, retryIfInitialSubscribeFails));
                }
            }
        }

        protected void CloseProxies()
        {
            List<TProxy> proxies;
            lock (_proxies)
            {
                // Copies and clears under the lock, then disposes outside it, so the aborting of
                // channels does not run while holding the lock that OnEvent needs.
                proxies = new List<TProxy>(_proxies.Values);
                _proxies.Clear();
            }
            foreach (TProxy proxy in proxies)
                proxy.Dispose();
        }

        /// <summary>
        /// Runs on the dispatcher thread. The event's EndpointUID tells which hub it came from.
        /// </summary>
        protected virtual void HandleSubscribedEvent(EventBase theEvent)
        {
        }

        protected virtual void HandleFaultedEvent(EventBase theEvent)
        {
        }

        public void OnEvent(EventBase payload)
        {
            // taking the lock puts the event behind the proxy's entry in _proxies
            lock (_proxies)
            {
                _eventDispatcher.DispatchEvent(payload);
            }
        }

        public virtual void Dispose()
        {
            // Proxies are closed first so no new events arrive. Events already queued are still
            // handled by the dispatcher thread after its Dispose.
            CloseProxies();
            _eventDispatcher.Dispose();
        }
    }
}
