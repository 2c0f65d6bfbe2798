/*
 * Acts as the client's text vote service. Calls go to a WCF proxy, and service callbacks are
 * republished as event aggregator events on the dispatcher of the constructing thread. The proxy
 * is created on each non-empty address from EndpointAddressChangedEvent, after the previous one is
 * disposed, and is subscribed to four topics. Status, name, question and initialisation callbacks
 * do nothing. Dispose unsubscribes and closes the current proxy.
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
    /// The client's ITextVoteActionService, as the multiple-choice module (Talrelia.Modules.MultipleChoiceVoteActionServiceProxyModule) is for its service: forwards calls to the
    /// TextVoteActionService at the address of EndpointAddressChangedEvent and publishes its callbacks as the Text… events.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    public class TextVoteActionServiceProxyModule : ITextVoteActionService, ITextVoteActionServiceEvents, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Null until a non-empty address arrives. Every forwarding method dereferences it, so an
        /// address must be published first.
        /// </summary>
        private TextVoteActionServiceProxy _proxy;

        public TextVoteActionServiceProxyModule(IEventAggregator eventAggregator)
        {
            // Captured here so every published event is raised on this thread, not on the thread
            // that runs the callback.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
        }

        #region ITextVoteActionService
        /// <summary>
        /// This region's members forward to the proxy unchanged, letting channel exceptions reach
        /// the caller.
        /// </summary>
        public TextVoteActionServiceStatus GetServiceStatus() { return _proxy.GetServiceStatus(); }

        public VoteAction GetCurrentTextVoteAction() { return _proxy.GetCurrentTextVoteAction(); }

        public void StartTextVote(string voteActionName, string captionText, OptionalIdentityType identityType, Dictionary<string, TextVoteDeviceOptionFlags> perDeviceOverrideFlags)
        {
            _proxy.StartTextVote(voteActionName, captionText, identityType, perDeviceOverrideFlags);
        }

        public void StopTextVote() { _proxy.StopTextVote(); }

        public void CancelTextVote() { _proxy.CancelTextVote(); }

        public void UpdateTextVoteActionName(string actionName) { _proxy.UpdateTextVoteActionName(actionName); }

        public int SubmitQuestion(Question q) { return _proxy.SubmitQuestion(q); }
        #endregion

        #region ITextVoteActionServiceEvents
        public void TextVoteStarted(VoteAction action, Poll poll)
        {
            Publish<TextVoteStartedEvent, VoteAction>(action);
        }

        public void TextVoteStopped(int actionId)
        {
            Publish<TextVoteStoppedEvent, int>(actionId);
        }

        public void TextVoteCancelled(int actionId)
        {
            Publish<TextVoteCancelledEvent, int>(actionId);
        }

        /// <summary>
        /// Unlike the numeric failure, no reason arrives, so only the action id is published.
        /// </summary>
        public void TextVoteFailed(int actionId)
        {
            Publish<TextVoteFailedEvent, int>(actionId);
        }

        public void TextVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses)
        {
            Publish<TextVoteResponseReceivedEvent, TextVoteResponseReceivedPayload>(new TextVoteResponseReceivedPayload { ActionID = actionId, Responses = voteResponses });
        }

        // not subscribed: no event of the module's callers tells of these
        public void ServiceStatusChanged(TextVoteActionServiceStatus status) { }

        public void TextVoteActionNameUpdated(string voteActionName) { }

        public void TextVoteQuestionSubmitted(Question question) { }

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

        private void Publish<TEvent, TPayload>(TPayload payload) where TEvent : CompositePresentationEvent<TPayload>, new()
        {
            // BeginInvoke queues the publish and returns at once, so a callback never waits for
            // subscribers, and queued publishes run in the order they were queued.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _eventAggregator.GetEvent<TEvent>().Publish(payload)));
        }

        private void EndpointAddressChanged(string newAddress)
        {
            // Disposing the old proxy first leaves at most one connection calling back into this
            // object.
            if (_proxy != null)
            {
                _proxy.UnsubscribeFromAllTopicsAndDispose();
                _proxy = null;
            }
            // A null or empty address leaves the module without a proxy until the next address
            // arrives.
            if (!string.IsNullOrEmpty(newAddress))
            {
                _proxy = new TextVoteActionServiceProxy(this, "TextVoteActionServiceClient", "net.tcp://" + newAddress);
                // a cancelled vote is told to the subscribers of stopped votes: the topics name no cancel
                foreach (TextVoteActionServiceSubscriptionTopics topic in new[] { TextVoteActionServiceSubscriptionTopics.TextVoteStarted,
                    TextVoteActionServiceSubscriptionTopics.TextVoteStopped, TextVoteActionServiceSubscriptionTopics.TextVoteFailed,
                    TextVoteActionServiceSubscriptionTopics.TextVoteResponsesReceived })
                {
                    // Each topic is subscribed under the class name
                    // TextVoteActionServiceProxyModule.
                    _proxy.Subscribe(topic, GetType().Name);
                }
            }
        }
    }
}
