/*
 * Connects the application to the remote multiple-choice vote service over net.tcp and bridges it
 * to the event aggregator. Calls on the service interface are forwarded to a proxy, while
 * callbacks from the service are queued onto the dispatcher captured at construction and
 * republished there as composite events. The proxy is built and subscribed to its topics, or
 * replaced, each time an EndpointAddressChangedEvent is published, and an empty address leaves
 * none. The _proxy field is the state shared by every forwarding call, the rebuild path and
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using APIInterfaces;
using Talrelia.Data;
using Talrelia.Diagnostics;
using Talrelia.Modules;
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using System.Security.Permissions;
using System.ServiceModel;
using Microsoft.Practices.Composite.Regions;


namespace Talrelia.Modules
{
    /// <summary>
    /// ConcurrencyMode.Single has WCF deliver callbacks to this instance one at a time.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    public class MultipleChoiceVoteActionServiceProxyModule : 
        IMultipleChoiceVoteActionService, 
        IMultipleChoiceVoteActionServiceEvents,
        IServiceStatusEvents,
        IDisposable
    {
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Stays null until a non-empty endpoint address is published, and is set back to null by
        /// CloseProxy.
        /// </summary>
        private MultipleChoiceVoteActionServiceProxy _proxy = null;
        /// <summary>
        /// Dispatcher of the constructing thread; callbacks that arrive on WCF threads are
        /// marshalled onto it before publishing.
        /// </summary>
        private Dispatcher _dispatcher;
        
        public MultipleChoiceVoteActionServiceProxyModule(IEventAggregator eventAggregator)
        {
			// CurrentDispatcher belongs to the calling thread, so the module must be constructed
			// on the thread whose subscribers should receive the events.
			_dispatcher = Dispatcher.CurrentDispatcher;

            _eventAggregator = eventAggregator;
            
			// This subscription is the only place the proxy gets created, so no service call works
			// before the first address arrives.
			_eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
        }
        #region IMultipleChoiceVoteActionService
        /// <summary>
        /// Every member of this region forwards straight to the current _proxy and returns its
        /// result unchanged; each needs a proxy to exist, which is only the case after a non-empty
        /// endpoint address has been published.
        /// </summary>
        public void Enable(bool isEnabled)
        {
        	_proxy.Enable(isEnabled);
        }

		public MultipleChoiceVoteActionServiceStatus GetServiceStatus()
		{
			return _proxy.GetServiceStatus();
		}
		
        public VoteAction GetCurrentMultipleChoiceVoteAction()
        {
        	return _proxy.GetCurrentMultipleChoiceVoteAction();
        }
        
        public Question GetCurrentMultipleChoiceVoteQuestion()
        {
        	return _proxy.GetCurrentMultipleChoiceVoteQuestion();
        }
        
        public MultipleChoiceVoteQuestionStatusFlags GetCurrentMultipleChoiceVoteQuestionStatus()
        {
            return _proxy.GetCurrentMultipleChoiceVoteQuestionStatus();
        }
        
        public void StartMultipleChoiceVote(string voteActionName, int questionId, int? _currentPollRoundId, OptionalIdentityType requiredIdentityOption, Dictionary<string, MultiChoiceDeviceOptionFlags> deviceSpecificOverrides)
        {
            _proxy.StartMultipleChoiceVote(voteActionName, questionId, _currentPollRoundId, requiredIdentityOption, deviceSpecificOverrides);
        }

        public void StartSimulatedMultipleChoiceVote(uint handle, uint respondTimeWait, uint respondTimeMax, int questionId)
        {
            _proxy.StartSimulatedMultipleChoiceVote(handle, respondTimeWait, respondTimeMax, questionId);
        }

        public void StopMultipleChoiceVote()
        {
        	_proxy.StopMultipleChoiceVote();
        }
        
        public void CancelMultipleChoiceVote()
        {
        	_proxy.CancelMultipleChoiceVote();
        }
        
        public void UpdateMultipleChoiceVoteActionName(string actionName)
        {
            _proxy.UpdateMultipleChoiceVoteActionName(actionName);
        }
        
        public int SubmitQuestion(Question question)
        {
            return _proxy.SubmitQuestion(question);
        }

        public int SubmitPollRound(PollRound p)
        {
            return _proxy.SubmitPollRound(p);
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

        public Question GetQuestion(int questionId)
        {
            return _proxy.GetQuestion(questionId);
        }

        public List<ChoiceSet> GetChoiceSetsForQuestion(int questionId)
        {
            return _proxy.GetChoiceSetsForQuestion(questionId);
        }
        #endregion

        #region IMultipleChoiceVoteActionServiceEvents

        /// <summary>
        /// Both arguments are ignored; any initialisation change publishes ServicesOpenedEvent with
        /// a null payload.
        /// </summary>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            // BeginInvoke only queues the publish, so the callback returns without waiting for
            // subscribers to run.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<ServicesOpenedEvent>().Publish(null)));
        }

        /// <summary>
        /// The status value is captured by the lambda and published later on the dispatcher thread.
        /// </summary>
        public void ServiceStatusChanged(MultipleChoiceVoteActionServiceStatus status)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<MultipleChoiceVoteActionServiceEnabledChangedEvent>().Publish(status)));
        }

        public void MultipleChoiceVoteActionNameUpdated(string voteActionName)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<MultipleChoiceVoteActionNameUpdatedEvent>().Publish(voteActionName)));
        }
        

        /// <summary>
        /// Only the action is published; poll is not passed on.
        /// </summary>
        public void MultipleChoiceVoteStarted(VoteAction action, Poll poll)
        {
            // Start and End are logged on the callback thread and IN and OUT inside the queued
            // delegate, so the log order shows when the publish actually ran.
            Log.Verbose("Dispatcher Start MultipleChoiceVoteActionServiceProxyModule.MultipleChoiceVoteStarted");
			_dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
				Log.Verbose("Dispatcher IN MultipleChoiceVoteActionServiceProxyModule.MultipleChoiceVoteStarted");
				
				_eventAggregator.GetEvent<MultipleChoiceVoteStartedEvent>().Publish(action);
				
				Log.Verbose("Dispatcher OUT MultipleChoiceVoteActionServiceProxyModule.MultipleChoiceVoteStarted");
			}));
            Log.Verbose("Dispatcher End MultipleChoiceVoteActionServiceProxyModule.MultipleChoiceVoteStarted");
        }

        public void MultipleChoiceVoteStopped(int actionId)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<MultipleChoiceVoteStoppedEvent>().Publish(actionId)));
        }

        public void MultipleChoiceVoteCancelled(int actionId)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<MultipleChoiceVoteCancelledEvent>().Publish(actionId)));
        }

        /// <summary>
        /// The payload is built inside the queued delegate, on the dispatcher thread.
        /// </summary>
        public void MultipleChoiceVoteFailed(int actionId, MultipleChoiceVoteFailedReason reason)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<MultipleChoiceVoteFailedEvent>().Publish(new MultipleChoiceVoteFailedEventPayload {ActionId = actionId, Reason = reason })));
        }

        /// <summary>
        /// The response list is placed in the payload as is, so subscribers receive the same list
        /// instance the callback got.
        /// </summary>
        public void MultipleChoiceVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<MultipleChoiceVoteResponseReceivedEvent>().Publish(new MultipleChoiceVoteResponseReceivedPayload { ActionID = actionId, Responses = voteResponses })));
        }

        public void MultipleChoiceVoteQuestionSubmitted(Question question)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<MultipleChoiceVoteQuestionSubmittedEvent>().Publish(question)));
        }

        /// <summary>
        /// Uses the same Start, IN, OUT and End logging as MultipleChoiceVoteStarted to trace the
        /// queued publish.
        /// </summary>
        public void MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags newStatus)
        {
        	Log.Verbose("Dispatcher Start MultipleChoiceVoteActionServiceProxyModule.MultipleChoiceVoteQuestionStatusChanged");
			_dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>{
				Log.Verbose("Dispatcher IN MultipleChoiceVoteActionServiceProxyModule.MultipleChoiceVoteQuestionStatusChanged");
				
				_eventAggregator.GetEvent<MultipleChoiceVoteQuestionStatusChangedEvent>().Publish(newStatus);
				
				Log.Verbose("Dispatcher OUT MultipleChoiceVoteActionServiceProxyModule.MultipleChoiceVoteQuestionStatusChanged");
			}));
            Log.Verbose("Dispatcher End MultipleChoiceVoteActionServiceProxyModule.MultipleChoiceVoteQuestionStatusChanged");
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Does nothing when no endpoint was ever set; topics are dropped before the channel is
        /// closed.
        /// </summary>
        public void Dispose()
        {
			if (_proxy != null)
			{
				_proxy.UnsubscribeFromAllTopics();
				_proxy.Close();
			}
        }
        #endregion
		/// <summary>
		/// Passes this instance as the callback target, so service notifications come back into the
		/// event methods above.
		/// </summary>
		private void CreateProxy(string endpointAddress)
		{
            Log.Info("MultipleChoiceVoteActionServiceProxyModule - CreateProxy " + endpointAddress);
			_proxy = new MultipleChoiceVoteActionServiceProxy(this, "MultipleChoiceVoteActionServiceClient", endpointAddress);
            // Subscribes to eight topics, each with the class name from GetType().Name as the
            // subscriber name.
            _proxy.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStarted, GetType().Name);
            _proxy.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStopped, GetType().Name);
            _proxy.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.ServiceInitialisationStatus, GetType().Name);
            _proxy.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.ServiceStatus, GetType().Name);
            _proxy.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteQuestionStatusUpdated, GetType().Name);
            _proxy.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteCancelled, GetType().Name);
            _proxy.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteFailed, GetType().Name);
			_proxy.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteResponsesReceived, GetType().Name);
            Log.Info("MultipleChoiceVoteActionServiceProxyModule - CreateProxy finished");
		}

		/// <summary>
		/// Clearing the field makes a second call do nothing and keeps later calls from reusing the
		/// disposed proxy.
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
			if (!string.IsNullOrEmpty(newAddress))
			{
				CreateProxy("net.tcp://" + newAddress);
			}
		}
    }
}
