/*
 * Connects a remote numeric vote result calculation service to the application's event aggregator.
 * The constructor subscribes to endpoint address changes. Each change disposes the current proxy
 * and, for a non-empty address, builds a new one subscribed to the interim and final result
 * topics. Service callbacks are queued onto the dispatcher captured at construction and
 * republished as aggregator events. Query and lifecycle calls go to whichever proxy is current, so
 * an endpoint address must have arrived first.
 */
using System;
using System.Collections.Generic;
using Talrelia.Data;
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using System.Windows.Threading;
using Talrelia.Diagnostics;

namespace Talrelia.Modules
{
	public class NumericVoteResultCalculationServiceProxyModule : INumericVoteResultCalculationService, INumericVoteResultCalculationServiceEvents, IServiceStatusEvents, IDisposable
	{
		#region fields

		private readonly IEventAggregator _eventAggregator;
		private NumericVoteResultCalculationServiceProxy _proxy;
		/// <summary>
		/// This is the dispatcher of the thread that constructed the instance, and callbacks use it
		/// so subscribers get events on that thread.
		/// </summary>
		private readonly Dispatcher _dispatcher;
		#endregion

		#region constructor

		public NumericVoteResultCalculationServiceProxyModule(IEventAggregator eventAggregator)
		{
			_dispatcher = Dispatcher.CurrentDispatcher;

			_eventAggregator = eventAggregator;

			_eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
		}

		#endregion

		#region internal methods

		private void CreateProxy(string endpointAddress)
		{
			Log.Info("NumericResultCalculationServiceProxyModule - CreateProxy " + endpointAddress);
			_proxy = new NumericVoteResultCalculationServiceProxy(this, "NumericVoteResultCalculationServiceClient", endpointAddress);
			// This instance is the callback target, and both topics are subscribed under this
			// class's name.
			_proxy.Subscribe(NumericVoteResultCalculationServiceSubscriptionTopics.InterimNumericVoteResultCalculated, GetType().Name);
			_proxy.Subscribe(NumericVoteResultCalculationServiceSubscriptionTopics.FinalNumericVoteResultCalculated, GetType().Name);
			Log.Info("NumericResultCalculationServiceProxyModule - CreateProxy finished");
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
			// The old proxy is closed first, so a null or empty address leaves no proxy at all.
			CloseProxy();
			if (!string.IsNullOrEmpty(newAddress))
			{
				CreateProxy("net.tcp://" + newAddress);
			}
		}
		#endregion

		#region methods of INumericVoteResultCalculationServiceEvents

		public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
		{
			// Status and service name are ignored, and any status change publishes
			// ServicesOpenedEvent with a null payload.
			_dispatcher.BeginInvoke(new Action(() =>
			{
				_eventAggregator.GetEvent<ServicesOpenedEvent>().Publish(null);
			}));
		}

		public void InterimNumericVoteResultCalculated(int actionId, List<ResponseSummary> responseSummaries)
		{
			_dispatcher.BeginInvoke(new Action(() => _eventAggregator.GetEvent<InterimNumericVoteResultCalculatedEvent>().Publish(responseSummaries)));
		}

		public void FinalNumericVoteResultCalculated(int actionId, List<ResponseSummary> responseSummaries)
		{
			_dispatcher.BeginInvoke(new Action(() => _eventAggregator.GetEvent<FinalNumericVoteResultCalculatedEvent>().Publish(responseSummaries)));
		}

		#endregion

		#region methods of INumericVoteResultCalculationService

		public List<ResponseSummary> GetNumericVoteResult(int actionId)
		{
			// While _proxy is null, this method and the other forwarding methods throw
			// NullReferenceException.
			return _proxy.GetNumericVoteResult(actionId);
		}

		public ServiceInitialisationStatus GetServiceInitialisationStatus()
		{
			return _proxy.GetServiceInitialisationStatus();
		}

		public Version GetServiceVersion()
		{
			return _proxy.GetServiceVersion();
		}

		public void SubscribeToOtherServices()
		{
			_proxy.SubscribeToOtherServices();
		}

		public void OpenService()
		{
			_proxy.OpenService();
		}

		public List<ResponseSummary> GetResponseSummariesForQuestion(int questionId, int? actionId)
		{
			return _proxy.GetResponseSummariesForQuestion(questionId, actionId);
		}

		#endregion

		#region methods of IDisposable

		public void Dispose()
		{
			if (_proxy != null)
			{
				// It unsubscribes from the service topics before closing the connection, and does
				// nothing when there is no proxy.
				_proxy.UnsubscribeFromAllTopics();
				_proxy.Close();
			}
		}

		#endregion
	}
}
