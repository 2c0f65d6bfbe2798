/*
 * A client for a remote numeric-vote service. Every operation passes its own method name and
 * arguments to the inherited Invoke, which is generic where a typed result comes back.
 * Constructors supply an events callback object, an endpoint configuration name and, optionally, a
 * remote address with the service path appended. The send-only subclass implements the events
 * interface itself and passes itself to Initialize as that callback. Subscriptions are forwarded
 * to the base class by topic and subscriber name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;

using APIInterfaces;
using Talrelia.Data;

namespace Talrelia.Services
{
    /// <summary>
    /// Acts as its own event sink, so it can be built from just an endpoint name, without a
    /// separate callback object.
    /// </summary>
    public class NumericVoteActionServiceSendOnlyProxy : NumericVoteActionServiceProxy, INumericVoteActionServiceEvents
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NumericVoteActionServiceSendOnlyProxy"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
        public NumericVoteActionServiceSendOnlyProxy(string endpointConfigurationName)
        {
            // Passes this instance first, the position where the base-class constructors take the
            // events callback, so the proxy is set up with itself as the handler.
            Initialize(this, endpointConfigurationName);
        }

        public NumericVoteActionServiceSendOnlyProxy(string endpointConfigurationName, string remoteAddress)
        {
            // The service path is appended exactly as the other proxy constructor does it. "X"
            // becomes "X/NumericVoteActionService", and a null remoteAddress gives just
            // "/NumericVoteActionService", because C# concatenation treats null as empty.
            Initialize(this, endpointConfigurationName, remoteAddress + "/NumericVoteActionService");
        }

        #region Implementation of IServiceStatusEvents

        public void ServiceStatusChanged(NumericVoteActionServiceStatus status)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Implementation of INumericVoteActionServiceEvents

        public void NumericVoteStarted(VoteAction action, Poll poll)
        {
            throw new NotImplementedException();
        }

        public void NumericVoteStopped(int actionId)
        {
            throw new NotImplementedException();
        }

        public void NumericVoteCancelled(int actionId)
        {
            throw new NotImplementedException();
        }

        public void NumericVoteFailed(int actionId, NumericVoteFailedReason reason)
        {
            throw new NotImplementedException();
        }

        public void NumericVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses)
        {
            throw new NotImplementedException();
        }

        public void NumericVoteActionNameUpdated(string voteActionName)
        {
            throw new NotImplementedException();
        }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            throw new NotImplementedException();
        }

        public void NumericVoteQuestionSubmitted(Question question)
        {
            throw new NotImplementedException();
        }

        public void NumericVoteQuestionStatusChanged(VoteActionStatusFlags newStatus)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Binds the subscription base to the service contract and the events contract, so callers get
    /// typed operations instead of raw Invoke calls.
    /// </summary>
    public class NumericVoteActionServiceProxy : SubscriptionServiceProxyBase<INumericVoteActionSubscriptionService, INumericVoteActionServiceEvents>, INumericVoteActionServiceProxy
        
    {
        #region Public Methods

        #region Constructors

        public NumericVoteActionServiceProxy() : base() // call the parameterless base constructor
        {
        }

        /// <summary>
        /// The callback instance receives the service's events. The endpoint name selects the
        /// binding and address configuration.
        /// </summary>
        public NumericVoteActionServiceProxy(INumericVoteActionServiceEvents callbackInstance, string endpointConfigurationName) :
            base(callbackInstance, endpointConfigurationName)
        {
        }

        /// <summary>
        /// The same path suffix is added here as in the send-only proxy, so both reach the same
        /// service path under a given remote address.
        /// </summary>
        public NumericVoteActionServiceProxy(INumericVoteActionServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress + "/NumericVoteActionService")
        {
        }

        #endregion

        #region IServiceStatus

        /// <summary>
        /// Enable or disable the service
        /// </summary>
        /// <param name="isEnabled">if set to <c>true</c> the service is enabled, otherwise the service is disabled.
        /// </param>
        public void Enable(bool isEnabled)
        {
            // The remote operation is chosen by the name of the running method, here "Enable".
            // Renaming this method, or reordering its parameters, changes which operation is
            // called or how its arguments line up.
            Invoke(MethodInfo.GetCurrentMethod().Name, isEnabled);
        }

        /// <summary>
        /// Gets the status of the service
        /// </summary>
        /// <returns>
        /// The current status of the service
        /// </returns>
        public NumericVoteActionServiceStatus GetServiceStatus()
        {
            // The generic Invoke returns the service's reply typed as
            // NumericVoteActionServiceStatus, so the caller does no casting.
            return Invoke<NumericVoteActionServiceStatus>(MethodInfo.GetCurrentMethod().Name);
        }

        public VoteAction GetCurrentNumericVoteAction()
        {
            return Invoke<VoteAction>(MethodInfo.GetCurrentMethod().Name);
        }

        public Question GetCurrentNumericVoteQuestion()
        {
            return Invoke<Question>(MethodInfo.GetCurrentMethod().Name);
        }

        public VoteActionStatusFlags GetCurrentNumericVoteQuestionStatus()
        {
            return Invoke<VoteActionStatusFlags>(MethodInfo.GetCurrentMethod().Name);
        }

        #endregion

        #region Implementation of INumericVoteActionService

        public void StartNumericVote(string voteActionName, int questionId, int? currentPollRoundId, OptionalIdentityType requiredIdentityOption, Dictionary<string, NumericVoteDeviceOptionFlags> perDeviceOverrideFlags)
        {
            // All five arguments go through in declaration order. A null currentPollRoundId is
            // passed on as null, and the dictionary is handed over as given.
            Invoke(MethodInfo.GetCurrentMethod().Name, voteActionName, questionId, currentPollRoundId, requiredIdentityOption, perDeviceOverrideFlags);
        }

        public void StartSimulatedNumericVote(uint handle, uint respondTimeWait, uint respondTimeMax, int questionId)
        {
            // The three uint values and the question id are forwarded unchanged and in this order.
            // Their meaning is decided by the service.
            Invoke(MethodInfo.GetCurrentMethod().Name, handle, respondTimeWait, respondTimeMax, questionId);
        }

        public void StopNumericVote()
        {
            // Takes no arguments, so only the method name identifies the remote operation.
            // CancelNumericVote below differs from it only by that name.
            Invoke(MethodInfo.GetCurrentMethod().Name);
        }

        public void CancelNumericVote()
        {
            Invoke(MethodInfo.GetCurrentMethod().Name);
        }

        public void UpdateNumericVoteActionName(string actionName)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, actionName);
        }

        public int SubmitQuestion(Question question)
        {
            // The int comes straight from the remote reply, with no checking or mapping here.
            return Invoke<int>(MethodInfo.GetCurrentMethod().Name, question);
        }
        
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return Invoke<ServiceInitialisationStatus>(MethodInfo.GetCurrentMethod().Name);
        }
        
        public Version GetServiceVersion()
        {
            // Version is System.Version, returned as the service sends it.
            return Invoke<Version>(MethodInfo.GetCurrentMethod().Name);
        }

        public void SubscribeToOtherServices()
        {
            Invoke(MethodInfo.GetCurrentMethod().Name);
        }

        public void OpenService()
        {
            Invoke(MethodInfo.GetCurrentMethod().Name);
        }
        
        public void UnsubscribeAll()
        {
            Invoke(MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Closes the service.
        /// </summary>
        public void CloseService()
        {
            // Like the other lifecycle calls above, it only forwards the name. Any required order
            // between OpenService, SubscribeToOtherServices and CloseService is left to the
            // service.
            Invoke(MethodInfo.GetCurrentMethod().Name);
        }
        
        public Question GetQuestion(int questionId)
        {
            return Invoke<Question>(MethodInfo.GetCurrentMethod().Name, questionId);
        }


        public List<ValueBand> GetValueBandsForQuestion(int questionId)
        {
            // Returns the list exactly as the service replies, typed through the generic Invoke.
            return Invoke<List<ValueBand>>(MethodInfo.GetCurrentMethod().Name, questionId);
        }

        #endregion

        #region Subscription

        public void Subscribe(NumericVoteActionServiceSubscriptionTopics topic, string subscriberName)
        {
            // The base qualifier matters: without it, overload resolution would prefer this method
            // and the call would recurse into itself.
            base.Subscribe(topic, subscriberName);
        }

        #endregion Subscription
        #endregion Public Methods
    }
}
