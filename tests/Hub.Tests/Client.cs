/*
 * Client<TService> is a duplex WCF subscriber used by the hub tests. It opens an unsecured net.tcp
 * channel, subscribes to the given event types by full name, and keeps the state returned by
 * Subscribe in Current. Events pushed later arrive through OnEvent on WCF threads and are stored
 * under a lock. WaitFor blocks on the same monitor until a condition on those events holds.
 * Loopback finds free local ports for hub and satellite addresses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using SubscriptionServices;

namespace Hub.Tests
{
    /// <summary>A subscriber of one hub service: keeps the events pushed to it.</summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Client<TService> : ISubscriptionEvent, IDisposable where TService : class, ISubscriptionService
    {
        /// <summary>
        /// Guarded by its own monitor. OnEvent pulses it so that a waiting WaitFor rechecks its
        /// condition.
        /// </summary>
        private readonly List<EventBase> _events = new List<EventBase>();
        private readonly DuplexChannelFactory<TService> _factory;
        public readonly TService Service;
        public readonly List<EventBase> Current;

        public Client(string address, params Type[] eventTypes)
        {
            _factory = new DuplexChannelFactory<TService>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
            Service = _factory.CreateChannel();
            // With no event types, an empty list is sent, as the licence-install test does.
            Current = Service.Subscribe(eventTypes.Select(t => t.FullName).ToList(), "Hub.Tests");
        }

        public void OnEvent(EventBase payload)
        {
            lock (_events)
            {
                _events.Add(payload);
                Monitor.PulseAll(_events);
            }
        }

        /// <summary>Waits until the pushed events of type T satisfy the condition.</summary>
        public List<T> WaitFor<T>(Func<List<T>, bool> done)
        {
            // The condition is rechecked at least every 200 ms, because Monitor.Wait also returns
            // on its timeout. The loop gives up after 10 seconds.
            var deadline = DateTime.Now.AddSeconds(10);
            lock (_events)
            {
                while (!done(_events.OfType<T>().ToList()))
                {
                    if (DateTime.Now > deadline) throw new TimeoutException(typeof(T).Name);
                    Monitor.Wait(_events, 200);
                }
                return _events.OfType<T>().ToList();
            }
        }

        public void Dispose()
        {
            _factory.Abort();
        }
    }

    static class Loopback
    {
        public static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped so that the
            // caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string FreeAddress()
        {
            // Every hub service endpoint is this base address followed by the service name.
            return "net.tcp://127.0.0.1:" + FreePort() + "/TalreliaHub/";
        }
    }
}
