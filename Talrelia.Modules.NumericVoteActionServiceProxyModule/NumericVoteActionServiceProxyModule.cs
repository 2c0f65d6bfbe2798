/*
 * Acts as the client's numeric vote service. Each INumericVoteActionService call is forwarded to a
 * WCF proxy. Service callbacks are republished as event aggregator events on the dispatcher of the
 * thread that built this object. The proxy exists only after EndpointAddressChangedEvent brings a
 * non-empty address. Each new address closes the old proxy, builds a new one that is given this
 * object, and subscribes it to five topics. Callbacks with no matching event do nothing, and
 * Dispose unsubscribes and closes the current proxy.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Threading;
using APIInterfaces;
using Talrelia.Data;
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    /// <summary>
    /// The client's INumericVoteActionService, as the multiple-choice module (Talrelia.Modules.MultipleChoiceVoteActionServiceProxyModule) is for its service: forwards calls to the
    /// NumericVoteActionService at the address of EndpointAddressChangedEvent and publishes its callbacks as the Numeric… events.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    public class NumericVoteActionServiceProxyModule : INumericVoteActionService, INumericVoteActionServiceEvents, IDisposable
    {
        /// <summary>
        /// Used both to receive address changes and to publish the events built from service
        /// callbacks.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Captured in the constructor, so Publish raises every event on the thread that created
        /// this singleton rather than on the thread that runs the callback.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Null until the first non-empty address arrives, and null again after an empty one. Every
        /// forwarding method below dereferences it, so callers need an address to have been
        /// published first.
        /// </summary>
        private NumericVoteActionServiceProxy _proxy;

        /// <summary>
        /// The subscription uses Prism's default options, so EndpointAddressChanged runs on the
        /// thread that publishes the address.
        /// </summary>
        public NumericVoteActionServiceProxyModule(IEventAggregator eventAggregator)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
        }

        #region INumericVoteActionService
        /// <summary>
        /// Each member of this region passes its arguments straight to the proxy and returns its
        /// result unchanged, so exceptions from the channel reach the caller.
        /// </summary>
        public NumericVoteActionServiceStatus GetServiceStatus() { return _proxy.GetServiceStatus(); }

        public VoteAction GetCurrentNumericVoteAction() { return _proxy.GetCurrentNumericVoteAction(); }

        public Question GetCurrentNumericVoteQuestion() { return _proxy.GetCurrentNumericVoteQuestion(); }

        public VoteActionStatusFlags GetCurrentNumericVoteQuestionStatus() { return _proxy.GetCurrentNumericVoteQuestionStatus(); }

        public void StartNumericVote(string voteActionName, int questionId, int? currentPollRoundId, OptionalIdentityType authType, Dictionary<string, NumericVoteDeviceOptionFlags> perDeviceOverrideFlags)
        {
            _proxy.StartNumericVote(voteActionName, questionId, currentPollRoundId, authType, perDeviceOverrideFlags);
        }

        public void StartSimulatedNumericVote(uint handle, uint respondTimeWait, uint respondTimeMax, int questionId)
        {
            _proxy.StartSimulatedNumericVote(handle, respondTimeWait, respondTimeMax, questionId);
        }

        public void StopNumericVote() { _proxy.StopNumericVote(); }

        public void CancelNumericVote() { _proxy.CancelNumericVote(); }

        public void UpdateNumericVoteActionName(string actionName) { _proxy.UpdateNumericVoteActionName(actionName); }

        public int SubmitQuestion(Question question) { return _proxy.SubmitQuestion(question); }

        public Question GetQuestion(int questionId) { return _proxy.GetQuestion(questionId); }

        public List<ValueBand> GetValueBandsForQuestion(int questionId) { return _proxy.GetValueBandsForQuestion(questionId); }
        #endregion

        #region INumericVoteActionServiceEvents
        public void ServiceStatusChanged(NumericVoteActionServiceStatus status)
        {
            // Service status is a topic here, though the text module leaves it unsubscribed.
            Publish<NumericVoteActionServiceEnabledChangedEvent, NumericVoteActionServiceStatus>(status);
        }

        public void NumericVoteStarted(VoteAction action, Poll poll)
        {
            // Only the action is published, and the poll argument is dropped.
            Publish<NumericVoteStartedEvent, VoteAction>(action);
        }

        public void NumericVoteStopped(int actionId)
        {
            Publish<NumericVoteStoppedEvent, int>(actionId);
        }

        public void NumericVoteCancelled(int actionId)
        {
            Publish<NumericVoteCancelledEvent, int>(actionId);
        }

        public void NumericVoteFailed(int actionId, NumericVoteFailedReason result)
        {
            // The id and reason are packed into one payload because a Prism event carries a single
            // value.
            Publish<NumericVoteFailedEvent, NumericVoteFailedEventPayload>(new NumericVoteFailedEventPayload { ActionId = actionId, Reason = result });
        }

        public void NumericVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses)
        {
            Publish<NumericVoteResponseReceivedEvent, NumericVoteResponseReceivedPayload>(new NumericVoteResponseReceivedPayload { ActionID = actionId, Responses = voteResponses });
        }

        // not subscribed: no event of the module's callers tells of these
        public void NumericVoteActionNameUpdated(string voteActionName) { }

        public void NumericVoteQuestionSubmitted(Question question) { }

        public void NumericVoteQuestionStatusChanged(VoteActionStatusFlags newStatus) { }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName) { }
        #endregion

        public void Dispose()
        {
            if (_proxy != null)
            {
                _proxy.UnsubscribeFromAllTopics();
                _proxy.Close();
            }
        }

        /// <summary>
        /// BeginInvoke queues the publish and returns at once, so the service callback never waits
        /// for subscribers. Queued publishes of equal priority run in the order they were queued.
        /// </summary>
        private void Publish<TEvent, TPayload>(TPayload payload) where TEvent : CompositePresentationEvent<TPayload>, new()
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<TEvent>().Publish(payload)));
        }

        private void EndpointAddressChanged(string newAddress)
        {
            // The old proxy is unsubscribed and disposed before a new one is made, so at most one
            // connection delivers callbacks to this object.
            if (_proxy != null)
            {
                _proxy.UnsubscribeFromAllTopicsAndDispose();
                _proxy = null;
            }
            if (!string.IsNullOrEmpty(newAddress))
            {
                _proxy = new NumericVoteActionServiceProxy(this, "NumericVoteActionServiceClient", "net.tcp://" + newAddress);
                // a cancelled vote is told to the subscribers of stopped votes: the topics name no cancel
                foreach (NumericVoteActionServiceSubscriptionTopics topic in new[] { NumericVoteActionServiceSubscriptionTopics.ServiceStatusChanged,
                    NumericVoteActionServiceSubscriptionTopics.NumericVoteStarted, NumericVoteActionServiceSubscriptionTopics.NumericVoteStopped,
                    NumericVoteActionServiceSubscriptionTopics.NumericVoteFailed, NumericVoteActionServiceSubscriptionTopics.NumericVoteResponsesReceived })
                {
                    // Each topic is subscribed under the class name
                    // NumericVoteActionServiceProxyModule.
                    _proxy.Subscribe(topic, GetType().Name);
                }
            }
        }
    }
}
