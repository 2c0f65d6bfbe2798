/*
 * Connects a WCF agenda service to the Prism event aggregator. Each EndpointAddressChangedEvent
 * rebuilds the service proxy, which subscribes to the poll-round and agenda topics with this
 * object as the callback. Outgoing calls are forwarded to that proxy. Incoming callbacks are
 * re-published as aggregator events on the dispatcher thread that built the module.
 */
using System;
using System.ServiceModel;
using System.Windows.Threading;
using Talrelia.Diagnostics;
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
  /// <summary>
  /// Single concurrency makes WCF deliver callbacks to this instance one at a time.
  /// </summary>
  [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
  public class AgendaServiceProxyModule : IAgendaService, IAgendaServiceEvents, IServiceStatusEvents, IDisposable
  {
    private IEventAggregator _eventAggregator;
    private AgendaServiceProxy _proxy;
    /// <summary>
    /// Dispatcher of the constructing thread; callbacks arrive on WCF threads and are queued here
    /// before publishing.
    /// </summary>
    private Dispatcher _dispatcher;

    public AgendaServiceProxyModule(IEventAggregator eventAggregator)
    {
      _dispatcher = Dispatcher.CurrentDispatcher;
      _eventAggregator = eventAggregator;
      _eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
    }

    private void CreateProxy(string endpointAddress)
    {
      Log.Info("AgendaServiceProxyModule - CreateProxy " + endpointAddress);
      // Passing this as the callback target routes the service's notifications to the
      // IAgendaServiceEvents methods below.
      _proxy = new AgendaServiceProxy(this, "AgendaServiceClient", endpointAddress);
      _proxy.Subscribe(AgendaServiceSubscriptionTopics.PollRoundChanges, GetType().Name);
      _proxy.Subscribe(AgendaServiceSubscriptionTopics.Agenda, GetType().Name);
      Log.Info("AgendaServiceProxyModule - CreateProxy finished");
    }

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
      // The old proxy is unsubscribed and dropped first, so at most one subscription is live; a
      // null or empty address leaves no proxy.
      CloseProxy();
      
      if (!String.IsNullOrEmpty(newAddress))
      {
        CreateProxy("net.tcp://" + newAddress);
      }
    }

    #region IAgendaService Members

    public void StartPollRound()
    {
      // Needs a non-empty endpoint address to have arrived first, since _proxy is only set then.
      _proxy.StartPollRound();
    }

    #endregion

    #region IAgendaService Members

    public void StopPollRound(int PollRoundId)
    {
      _proxy.StopPollRound(PollRoundId);
    }

    #endregion

    #region IAgendaServiceEvents Members

    public void PollRoundStarted(int pollRoundId)
    {
      _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
        _eventAggregator.GetEvent<PollRoundStartedEvent>().Publish(pollRoundId)
      ));
    }

    #endregion

    #region IAgendaServiceEvents Members

    public void PollRoundStopped(int pollRoundId)
    {
      _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
       _eventAggregator.GetEvent<PollRoundStoppedEvent>().Publish(pollRoundId)
     ));
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      if (_proxy != null)
      {
        _proxy.UnsubscribeFromAllTopics();
        _proxy.Close();
      }
    }

    #endregion

    #region IServiceStatusEvents Members

    public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
    {
      // Status and service name are not passed on; subscribers receive null.
      _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
        _eventAggregator.GetEvent<ServicesOpenedEvent>().Publish(null))
      );
    }

    #endregion
  }
}
