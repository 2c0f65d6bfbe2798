/*
 * Bridges a duplex identified-vote service connection to the application's event aggregator. The
 * module is built with the aggregator and subscribes to endpoint address changes. Each change
 * closes any existing proxy and, for a non-empty address, opens a new one that subscribes to four
 * topics. Service callbacks arrive on the methods below, are queued onto the dispatcher captured
 * at construction and are republished as aggregator events. GetAllCurrentIdentifiedVotes forwards
 * to whichever proxy is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using System.Windows.Threading;
using System.Windows;
using System.ServiceModel;

namespace Talrelia.Modules
{
    /// <summary>
    /// With Single concurrency, WCF delivers the callbacks to this instance one at a time.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    public class IdentifiedVoteServiceProxyModule : IIdentifiedVoteService, IIdentifiedVoteServiceEvents, IServiceStatusEvents, IDisposable
    {
        private IEventAggregator _eventAggregator;
        private IdentifiedVoteServiceProxy _proxy;
        private Dispatcher _dispatcher;

        public IdentifiedVoteServiceProxyModule(IEventAggregator eventAggregator)
        {
            // Takes the constructing thread's dispatcher, so every republished event later runs on
            // that thread.
            this._dispatcher = Dispatcher.CurrentDispatcher;

            this._eventAggregator = eventAggregator;
            this._eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(this.EndpointAddressChanged);
        }

        private void CreateProxy(string endpointAddress)
        {
            Talrelia.Diagnostics.Log.Info("IdentifiedVoteServiceProxyModule - CreateProxy " + endpointAddress);
            // Passing this makes the callback methods below the receivers of service
            // notifications.
            this._proxy = new IdentifiedVoteServiceProxy(this, "IdentifiedVoteServiceClient", endpointAddress);
            // Each of the four topics matches one callback method below, and the class name
            // identifies the subscriber.
            this._proxy.Subscribe(IdentifiedVoteServiceSubscriptionTopics.ServiceInitialisationStatusChanged, this.GetType().Name);
            this._proxy.Subscribe(IdentifiedVoteServiceSubscriptionTopics.IdentifiedVoteServiceReset, this.GetType().Name);
            this._proxy.Subscribe(IdentifiedVoteServiceSubscriptionTopics.IdentifiedVotesUpdated, this.GetType().Name);
            this._proxy.Subscribe(IdentifiedVoteServiceSubscriptionTopics.VoteActionStatusChanged, this.GetType().Name);
            Talrelia.Diagnostics.Log.Info("IdentifiedVoteServiceProxyModule - CreateProxy finished");
        }

        private void CloseProxy()
        {
            // Does nothing when no proxy exists, for example on the first address change or after
            // an empty address.
            if (this._proxy != null)
            {
                this._proxy.UnsubscribeFromAllTopicsAndDispose();
                this._proxy = null;
            }
        }

        /// <summary>
        /// Unsubscribes and closes the current proxy, if any, but leaves the field set.
        /// </summary>
        public void Dispose()
        {
            if (this._proxy != null)
            {
                this._proxy.UnsubscribeFromAllTopics();
                this._proxy.Close();
            }

        }

        private void EndpointAddressChanged(string newAddress)
        {
            this.CloseProxy();
            if (!System.String.IsNullOrEmpty(newAddress))
            {
                this.CreateProxy("net.tcp://" + newAddress);
            }
        }

        #region IIdentifiedVoteService Members

        /// <summary>
        /// Requires a proxy created from an earlier non-empty endpoint address; the call goes
        /// straight to it.
        /// </summary>
        public IdentifiedVotesOfQuestion GetAllCurrentIdentifiedVotes()
        {
            return this._proxy.GetAllCurrentIdentifiedVotes();
        }
        
        #endregion

        #region IIdentifiedVoteServiceEvents Members

        public void IdentifiedVoteServiceReset()
        {
            // BeginInvoke queues the publish and returns at once, so the service callback never
            // waits on subscribers. The new object is only a placeholder payload.
            this._dispatcher.BeginInvoke(new Action(delegate()
            {
                this._eventAggregator.GetEvent<IdentifiedVoteServiceResetEvent>().Publish(new object());
            }));
        }

        public void VoteActionStatusChanged(Data.VoteAction voteAction, Data.VoteActionStatusFlags voteActionStatus)
        {
            // The payload is built before queuing and captured by the delegate.
            var payload = new IdentifiedVoteActionStatusChangedEventPayload() { VoteAction = voteAction, VoteActionStatus = voteActionStatus };
            this._dispatcher.BeginInvoke(new Action(delegate()
            {
                this._eventAggregator.GetEvent<IdentifiedVoteActionStatusChangedEvent>().Publish(payload);
            }));
        }

        public void IdentifiedVotesUpdated(List<IdentifiedVote> identifiedVotes)
        {
            // The received list instance is published as it is.
            this._dispatcher.BeginInvoke(new Action(delegate()
            {
                this._eventAggregator.GetEvent<IdentifiedVotesUpdatedEvent>().Publish(identifiedVotes);
            }));
        }

        #endregion

        #region IServiceStatusEvents Members

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            // Both status and serviceName are ignored, so every status change publishes
            // ServicesOpenedEvent with a null payload.
            this._dispatcher.BeginInvoke(new Action(delegate()
            {
                this._eventAggregator.GetEvent<ServicesOpenedEvent>().Publish(null);
            }));
        }

        #endregion
    }

    /// <summary>
    /// Registers the proxy module as the application's IIdentifiedVoteService.
    /// </summary>
    public class Module : IModule
    {
        private readonly IUnityContainer container;

        public Module(IUnityContainer container)
        {
            this.container = container;
        }

        public void Initialize()
        {
            // The container keeps one instance, created on first resolve, so every consumer shares
            // the instance that tracks endpoint changes. The resolving thread supplies its
            // dispatcher.
            this.container.RegisterType<IIdentifiedVoteService, IdentifiedVoteServiceProxyModule>(new ContainerControlledLifetimeManager());
        }
    }
}
