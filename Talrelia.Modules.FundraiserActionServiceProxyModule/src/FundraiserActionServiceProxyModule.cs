/*
 * Forwards client calls to a remote fundraiser action service through a WCF proxy, and republishes
 * the service's callback notifications as event-aggregator events. No proxy exists until an
 * EndpointAddressChangedEvent delivers a non-empty address. Each such event disposes the old
 * proxy, then builds a new one and subscribes it to every notification topic. Each
 * IFundraiserActionService member hands its call straight to the current proxy, so an address must
 * be published before any of them is used. Each callback queues its publish on the dispatcher of
 * the constructing thread, so subscribers run there and not on the WCF callback thread.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Threading;

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;

using Talrelia.Diagnostics;
using Talrelia.Data;
using Talrelia.Services;

namespace Talrelia.Modules
{
    /// <summary>
    /// Payload for CurrentFundraiserActionUpdatedEvent, filled in by CurrentFundraiserActionUpdated
    /// from the two values the service sends with that callback.
    /// </summary>
    public class CurrentFundraiserActionUpdatedEventPayload
    {
        public FundraiserAction Action { get; set; }
        /// <summary>
        /// Carries the same flag the service reports with the update, so subscribers need not call
        /// IsAccumulatePledgesSupported again.
        /// </summary>
        public bool IsAccumulatePledgesSupported { get; set; }
    }

    public class CurrentFundraiserActionUpdatedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<CurrentFundraiserActionUpdatedEventPayload>
    {
    }

    /// <summary>
    /// Payload for FundraiserActionServiceResetEvent, holding the action and payment list that the
    /// reset callback received.
    /// </summary>
    public class FundraiserActionServiceResetEventPayload
    {
        public FundraiserAction Action { get; set; }
        public List<Payment> Payments { get; set; }
    }

    public class FundraiserActionServiceResetEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<FundraiserActionServiceResetEventPayload>
    {
    }

    public class HighestBiddersChangedEventPayload
    {
        /// <summary>
        /// The action id that arrived with the HighestBiddersChanged callback.
        /// </summary>
        public int ActionId { get; set; }
        public List<FundraiserItem> Items { get; set; }
    }

    public class HighestBiddersChangedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<HighestBiddersChangedEventPayload>
    {
    }

    /// <summary>
    /// The payload is the status value itself, with no wrapper class.
    /// </summary>
    public class FundraiserActionStatusChangedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<FundraiserActionStatus>
    {
    }

    /// <summary>
    /// Bundles the session, payments and items from one FundraiserSessionStarted callback into a
    /// single message.
    /// </summary>
    public class FundraiserSessionStartedEventPayload
    {
        public Session Session { get; set; }
        public List<Payment> Payments { get; set; }
        public List<FundraiserItem> Items { get; set; }
    }

    public class FundraiserSessionStartedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<FundraiserSessionStartedEventPayload>
    {
    }

    public class QuantitySoldChangedEventPayload
    {
        public int ActionId { get; set; }
        public List<FundraiserItem> Items { get; set; }
    }

    public class QuantitySoldChangedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<QuantitySoldChangedEventPayload>
    {
    }

    public class PledgeTotalChangedEventPayload
    {
        public int ActionId { get; set; }
        public List<FundraiserItem> Items { get; set; }
    }

    public class PledgeTotalChangedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<PledgeTotalChangedEventPayload>
    {
    }

    /// <summary>
    /// With Single concurrency, WCF hands callbacks to this instance one at a time. Each callback
    /// here only queues a dispatcher work item, so it returns quickly.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    public class FundraiserActionServiceProxyModule : IFundraiserActionService, IFundraiserActionServiceEvents, IServiceStatusEvents, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Null until the first non-empty endpoint address arrives. It is replaced on every address
        /// change and cleared by CloseProxy.
        /// </summary>
        private FundraiserActionServiceProxy _proxy;
        /// <summary>
        /// Captured once at construction so that callbacks arriving on WCF threads can marshal
        /// their publishes back to that thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        public FundraiserActionServiceProxyModule(IEventAggregator eventAggregator)
        {
            // CurrentDispatcher belongs to the calling thread, so the module must be built on the
            // UI thread for UI subscribers to be called there.
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _eventAggregator = eventAggregator;
            // This subscription is the only path that creates a proxy. Without an address event,
            // every service member below has no proxy to use.
            _eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
        }

        public void Dispose()
        {
            // Does nothing when no address has created a proxy yet.
            if (_proxy != null)
                _proxy.Close();
        }

        #region IFundraiserActionService Members
        /// <summary>
        /// Each member in this region hands its call straight to the current proxy and returns the
        /// proxy's result unchanged. None of them checks for a missing proxy.
        /// </summary>
        public FundraiserActionServiceStatus GetServiceStatus()
        {
            return _proxy.GetServiceStatus();
        }

        public FundraiserActionStatus GetFundraiserActionStatus()
        {
            return _proxy.GetFundraiserActionStatus();
        }

        public void StartSimulateBids()
        {
            _proxy.StartSimulateBids();
        }

        public void StopSimulateBids()
        {
            _proxy.StopSimulateBids();
        }

        public void StartFundraiserAction()
        {
            _proxy.StartFundraiserAction();
        }

        public void StopFundraiserAction()
        {
            _proxy.StopFundraiserAction();
        }

        public FundraiserAction GetCurrentFundraiserAction()
        {
            return _proxy.GetCurrentFundraiserAction();
        }

        public void UpdateCurrentFundraiserAction(FundraiserAction action)
        {
            _proxy.UpdateCurrentFundraiserAction(action);
        }

        public void StartFundraiserCatalog()
        {
            _proxy.StartFundraiserCatalog();
        }

        public void StopFundraiserCatalog()
        {
            _proxy.StopFundraiserCatalog();
        }

        public FundraiserSessionSummary GetSessionSummary()
        {
            return _proxy.GetSessionSummary();
        }

        public List<FundraiserItem> GetItems()
        {
            return _proxy.GetItems();
        }

        public List<Payment> GetPayments()
        {
            return _proxy.GetPayments();
        }

        public void UpdatePayments(List<Payment> payments)
        {
            _proxy.UpdatePayments(payments);
        }

        /// <summary>
        /// The service also pushes this flag with each CurrentFundraiserActionUpdated callback.
        /// </summary>
        public bool IsAccumulatePledgesSupported()
        {
            return _proxy.IsAccumulatePledgesSupported();
        }

        public void CreatePersonRegistrationActions()
        {
            _proxy.CreatePersonRegistrationActions();
        }
        #endregion

        #region IFundraiserActionServiceEvents Members
        /// <summary>
        /// Callbacks in this region run on a WCF thread. BeginInvoke queues the publish and returns
        /// at once, so the service is not held up by subscribers. Queued items of equal priority
        /// run in arrival order, so subscribers see notifications in the order the service sent
        /// them.
        /// </summary>
        public void ServiceStatusChanged(FundraiserActionServiceStatus status)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<FundraiserActionServiceStatusEvent>().Publish(status);
            }));
        }

        public void FundraiserActionStatusChanged(FundraiserActionStatus status)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<FundraiserActionStatusChangedEvent>().Publish(status);
            }));
        }

        /// <summary>
        /// The arguments are captured by the closure and published once the dispatcher runs the
        /// work item.
        /// </summary>
        public void FundraiserActionServiceReset(FundraiserAction fundraiserAction, List<Payment> payments)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<FundraiserActionServiceResetEvent>().Publish(
                    new FundraiserActionServiceResetEventPayload()
                    {
                        Action = fundraiserAction,
                        Payments = payments
                    }
                    );
            }));
        }

        public void CurrentFundraiserActionUpdated(FundraiserAction fundraiserAction, bool isAccumulatePledgesSupported)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<CurrentFundraiserActionUpdatedEvent>().Publish(
                    new CurrentFundraiserActionUpdatedEventPayload
                    {
                        Action = fundraiserAction,
                        IsAccumulatePledgesSupported = isAccumulatePledgesSupported
                    }
                    );
            }));
        }

        public void FundraiserSessionStarted(Session session, List<Payment> payments, List<FundraiserItem> items)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<FundraiserSessionStartedEvent>().Publish(
                    new FundraiserSessionStartedEventPayload()
                    {
                        Session = session,
                        Payments = payments,
                        Items = items
                    }
                    );
            }));
        }

        /// <summary>
        /// This notification carries no data, so the event is published with a null payload that
        /// subscribers must not dereference.
        /// </summary>
        public void FundraiserSessionStopped()
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<FundraiserSessionStoppedEvent>().Publish(null);
            }));
        }

        public void PaymentsUpdated(int actionId, List<Payment> payments)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<PaymentsUpdatedEvent>().Publish(
                    new PaymentsUpdatedEventPayload()
                    {
                        ActionId = actionId,
                        Payments = payments
                    }
                    );
            }));
        }

        public void PaymentsReceived(int actionId, List<Payment> payments)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<PaymentsReceivedEvent>().Publish(
                    new PaymentsReceivedEventPayload()
                    {
                        ActionId = actionId,
                        Payments = payments
                    }
                    );
            }));
        }

        public void HighestBiddersChanged(int actionId, List<FundraiserItem> highestBidderNotifications)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<HighestBiddersChangedEvent>().Publish(
                    new HighestBiddersChangedEventPayload()
                    {
                        ActionId = actionId,
                        Items = highestBidderNotifications
                    }
                    );
            }));
        }

        public void PledgeTotalChanged(int actionId, List<FundraiserItem> pledgeTotalChangedNotifications)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<PledgeTotalChangedEvent>().Publish(
                    new PledgeTotalChangedEventPayload()
                    {
                        ActionId = actionId,
                        Items = pledgeTotalChangedNotifications
                    }
                    );
            }));
        }

        public void QuantitySoldChanged(int actionId, List<FundraiserItem> itemQuantitySoldChangedNotifications)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<QuantitySoldChangedEvent>().Publish(
                    new QuantitySoldChangedEventPayload()
                    {
                        ActionId = actionId,
                        Items = itemQuantitySoldChangedNotifications
                    }
                    );
            }));
        }

        public void SessionSummaryChanged(int actionId, FundraiserSessionSummary sessionSummaryChangedNotifications)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _eventAggregator.GetEvent<SessionSummaryChangedEvent>().Publish(
                    new SessionSummaryChangedEventPayload()
                    {
                        ActionId = actionId,
                        SessionSummary = sessionSummaryChangedNotifications
                    }
                    );
            }));
        }

        /// <summary>
        /// Both arguments are ignored. Any initialisation status change, for any service name,
        /// publishes ServicesOpenedEvent with a null payload.
        /// </summary>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            _dispatcher.BeginInvoke(new Action(() =>
                {
                    _eventAggregator.GetEvent<ServicesOpenedEvent>().Publish(null);
                }));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds a proxy for the given full address and passes this instance, whose callback
        /// methods receive the notifications. It then subscribes the proxy to each topic, passing
        /// this class's type name with every subscription. Only topics subscribed here produce
        /// callbacks.
        /// </summary>
        private void CreateProxy(string endpointAddress)
        {
            Log.Info("FundraiserCatalogManagerServiceProxyModule - CreateProxy " + endpointAddress);
            // Assigned before the subscriptions so that a later CloseProxy can find and dispose a
            // proxy even if one of the Subscribe calls below throws.
            _proxy = new FundraiserActionServiceProxy(this, "FundraiserActionServiceClient", endpointAddress);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.ServiceStatusChanged, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.SummaryChanged, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.HighestBiddersChanged, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.PledgeTotalChanged, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.QuantitySoldChanged, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.FundraiserSessionStarted, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.FundraiserSessionStopped, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.PaymentsUpdated, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.PaymentsReceived, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.FundraiserActionStatusChanged, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.FundraiserActionUpdated, GetType().Name);
            _proxy.Subscribe(FundraiserActionServiceSubscriptionTopics.FundraiserActionServiceReset, GetType().Name);
            Log.Info("FundraiserCatalogManagerServiceProxyModule - CreateProxy finished");
        }

        /// <summary>
        /// Unsubscribes from all topics and disposes the proxy, then clears the field. A second
        /// call, or a later Dispose, then finds nothing to close.
        /// </summary>
        private void CloseProxy()
        {
            if (_proxy != null)
            {
                _proxy.UnsubscribeFromAllTopicsAndDispose();
                _proxy = null;
            }
        }

        private void EndpointAddressChanged(string newAddress)
        {
            CloseProxy();
            if (!String.IsNullOrEmpty(newAddress))
                CreateProxy("net.tcp://" + newAddress);
        }
        #endregion
    }

    /// <summary>
    /// Payload for SessionSummaryChangedEvent, pairing the action id with the summary the service
    /// sent.
    /// </summary>
    public class SessionSummaryChangedEventPayload
    {
        public int ActionId { get; set; }
        public FundraiserSessionSummary SessionSummary { get; set; }
    }

    public class SessionSummaryChangedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<SessionSummaryChangedEventPayload>
    {
    }

    /// <summary>
    /// Payload for PaymentsUpdatedEvent, pairing the action id with the payment list from the
    /// PaymentsUpdated callback.
    /// </summary>
    public class PaymentsUpdatedEventPayload
    {
        public int ActionId { get; set; }
        public List<Payment> Payments { get; set; }
    }

    public class PaymentsUpdatedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<PaymentsUpdatedEventPayload>
    {
    }

    /// <summary>
    /// Payload for PaymentsReceivedEvent, built the same way as the payload above but from the
    /// PaymentsReceived callback.
    /// </summary>
    public class PaymentsReceivedEventPayload
    {
        public int ActionId { get; set; }
        public List<Payment> Payments { get; set; }
    }

    public class PaymentsReceivedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<PaymentsReceivedEventPayload>
    {
    }

    /// <summary>
    /// Typed on object only because the event carries no data. It is always published with null.
    /// </summary>
    public class FundraiserSessionStoppedEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<object>
    {
    }

    /// <summary>
    /// Republishes the service status passed to ServiceStatusChanged, with no wrapper.
    /// </summary>
    public class FundraiserActionServiceStatusEvent : Microsoft.Practices.Composite.Presentation.Events.CompositePresentationEvent<FundraiserActionServiceStatus>
    {
    }
}
