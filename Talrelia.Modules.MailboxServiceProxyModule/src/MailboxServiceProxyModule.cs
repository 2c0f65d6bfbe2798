/*
 * Exposes the mailbox service to the rest of the application by forwarding calls to a mailbox
 * proxy, and turns the proxy's callbacks into event-aggregator events. An endpoint-address event
 * tears down any current proxy and, for a non-empty address, builds and subscribes a new one.
 * Callbacks are queued onto the dispatcher captured at construction before publishing. The module
 * registers this class as one shared instance per container.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Talrelia.Diagnostics;

namespace Talrelia.Modules
{
    /// <summary>
    /// Carries the new text of the message sent to everyone, published after the dispatcher hop.
    /// </summary>
    public class MessageSentToEveryoneChangedEvent : CompositePresentationEvent<string>
    {
    }

    public class MailboxServiceProxyModule : IMailboxService, IMailboxServiceEvents, IServiceStatusEvents, IDisposable
    {
        IEventAggregator _eventAggregator;
        /// <summary>
        /// Null until a non-empty endpoint address arrives, and after CloseProxy; the forwarding
        /// methods below dereference it without a check, so they need a live proxy.
        /// </summary>
        MailboxServiceProxy _proxy;
        Dispatcher _dispatcher;

        public MailboxServiceProxyModule(IEventAggregator eventAggregator) 
        {
            // Captures the constructing thread's dispatcher so later callbacks publish on that
            // thread rather than on the thread that raised them.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
        }

        public void ClearMessageSentToEveryone()
        {
            _proxy.ClearMessageSentToEveryone();
        }

        public void SendMessageToEveryone(string message, bool alert)
        {
            _proxy.SendMessageToEveryone(message, alert);
        }

        public string GetMessageSentToEveryone()
        {
            return _proxy.GetMessageSentToEveryone();
        }

        public void ReplyToMessages(List<int> messageIds, string message, bool alert)
        {
            _proxy.ReplyToMessages(messageIds, message, alert);
        }

        public void MessageSentToEveryoneChanged(string message)
        {
            // BeginInvoke queues the publish and returns at once.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(() =>
                    {
                        _eventAggregator.GetEvent<MessageSentToEveryoneChangedEvent>().Publish(message);
                    }));
        }

        /// <summary>
        /// Unlike CloseProxy, this closes the proxy but keeps the field set.
        /// </summary>
        public void Dispose()
        {
            if (_proxy != null)
            {
                _proxy.UnsubscribeFromAllTopics();
                _proxy.Close();                
            }

        }
        /// <summary>
        /// Both arguments are ignored; every status change publishes ServicesOpenedEvent with a
        /// null payload.
        /// </summary>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action(() =>
                    {
                        _eventAggregator.GetEvent<ServicesOpenedEvent>().Publish(null);
                    }));
        }
        

        #region Proxy

        void CreateProxy(string endpointAddress)
        {
            Log.Info("MailboxServiceProxyModule - CreateProxy " + endpointAddress);
            // Passes this instance to the proxy as the target for its callbacks.
            _proxy = new MailboxServiceProxy(this, "MailboxServiceClient", endpointAddress);
            _proxy.Subscribe(MailBoxServiceSubscriptionTopics.ServiceAvailabilityAndConfiguration, GetType().Name);
            Log.Info("MailboxServiceProxyModule - CreateProxy finished");
        }

        void CloseProxy()
        {
            if (_proxy != null)
            {
                _proxy.UnsubscribeFromAllTopicsAndDispose();
                _proxy = null;
            }
        }

        void EndpointAddressChanged(string newAddress)
        {
            // Closes first so the old proxy's subscriptions are released before any replacement is
            // created.
            CloseProxy();
            if (!string.IsNullOrEmpty(newAddress))
            {
                CreateProxy("net.tcp://" + newAddress);
            }
        }

        #endregion

    }

    public class Module : IModule
    {
        readonly IUnityContainer container;

        public Module(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            // Container-controlled lifetime means every resolve of IMailboxService shares one
            // instance, and therefore one proxy.
            container.RegisterType<IMailboxService, MailboxServiceProxyModule>(new ContainerControlledLifetimeManager());
        }
    }
}
