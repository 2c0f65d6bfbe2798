/*
 * A client-side proxy for a multiple-choice vote service, built on System.ServiceModel. Each
 * public operation forwards to the inherited Invoke, passing its own method name, read by
 * reflection at run time, and its arguments. Operations that return data ask Invoke for their
 * declared return type. Events from the service go to a callback object given at construction. A
 * second class is for callers that only send commands: it registers itself as that callback and
 * ignores every event.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;
using APIInterfaces;

namespace Talrelia.Services
{
    public class MultipleChoiceVoteActionServiceProxy : SubscriptionServiceProxyBase<IMultipleChoiceVoteActionSubscriptionService, IMultipleChoiceVoteActionServiceEvents>, IMultipleChoiceVoteActionServiceProxy
    {
        /// <summary>
        /// Does no setup of its own, so a connection still has to be set up by calling Initialize,
        /// as the send-only subclass does.
        /// </summary>
        public MultipleChoiceVoteActionServiceProxy()
        {
            
        }

        /// <summary>
        /// The callbackInstance receives the service's event notifications, and the endpoint
        /// configuration name selects the client endpoint settings.
        /// </summary>
        public MultipleChoiceVoteActionServiceProxy(IMultipleChoiceVoteActionServiceEvents callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName)
        {
            
        }
        
        /// <summary>
        /// The service path is appended to remoteAddress with no separator added. So an address
        /// given with a trailing slash ends up with two slashes before the service path.
        /// </summary>
        public MultipleChoiceVoteActionServiceProxy(IMultipleChoiceVoteActionServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress + "/MultipleChoiceVoteActionService")
        {
            
        }

        /// <summary>
        /// The remote operation is named by the string this method passes, so renaming any method
        /// in this class also changes the name that Invoke receives.
        /// </summary>
        public void Enable(bool isEnabled)
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, isEnabled);
        }

        public MultipleChoiceVoteActionServiceStatus GetServiceStatus()
        {
            // Invoke is given the declared return type as its type argument, so it returns a typed
            // status rather than an object.
            return Invoke<MultipleChoiceVoteActionServiceStatus>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public VoteAction GetCurrentMultipleChoiceVoteAction()
        {
            return Invoke<VoteAction>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public Question GetCurrentMultipleChoiceVoteQuestion()
        {
            return Invoke<Question>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public MultipleChoiceVoteQuestionStatusFlags GetCurrentMultipleChoiceVoteQuestionStatus()
        {
            return Invoke<MultipleChoiceVoteQuestionStatusFlags>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// The five arguments are forwarded in the order of this method's parameters, and the
        /// optional poll round id may be null.
        /// </summary>
        public void StartMultipleChoiceVote(string voteActionName, int questionId, int? _currentPollRoundId, OptionalIdentityType requiredIdentityOption, Dictionary<string, MultiChoiceDeviceOptionFlags> perDeviceOverrideFlags)
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, voteActionName, questionId, _currentPollRoundId, requiredIdentityOption, perDeviceOverrideFlags);
        }

        public void StartSimulatedMultipleChoiceVote(uint handle, uint respondTimeWait, uint respondTimeMax, int questionId)
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, respondTimeWait, respondTimeMax, questionId);
        }

        public void StopMultipleChoiceVote()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void CancelMultipleChoiceVote()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void UpdateMultipleChoiceVoteActionName(string actionName)
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name, actionName);
        }

        public int SubmitQuestion(Question question)
        {
            // Returns the int that Invoke yields for the submitted question.
            return Invoke<int>(System.Reflection.MethodInfo.GetCurrentMethod().Name, question);
        }

        public int SubmitPollRound(PollRound p)
        {
            return Invoke<int>(System.Reflection.MethodInfo.GetCurrentMethod().Name, p);
        }

        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return Invoke<ServiceInitialisationStatus>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public Version GetServiceVersion()
        {
            return Invoke<Version>(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void SubscribeToOtherServices()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void OpenService()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void UnsubscribeAll()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public void CloseService()
        {
            Invoke(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }

        public Question GetQuestion(int questionId)
        {
            return Invoke<Question>(System.Reflection.MethodInfo.GetCurrentMethod().Name, questionId);
        }

        public List<ChoiceSet> GetChoiceSetsForQuestion(int questionId)
        {
            return Invoke<List<ChoiceSet>>(System.Reflection.MethodInfo.GetCurrentMethod().Name, questionId);
        }

        /// <summary>
        /// Hides the inherited Subscribe with an overload that takes only this service's topic
        /// enum, then passes the topic and subscriber name to the base implementation.
        /// </summary>
        public void Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe(topic, subscriberName);
        }
    }

    /// <summary>
    /// Acts as its own callback: its constructor passes itself to Initialize through the
    /// parameterless base constructor. Because every handler below is empty, all notifications from
    /// the service are received and then discarded.
    /// </summary>
    public class MultipleChoiceVoteActionServiceSendOnlyProxy : MultipleChoiceVoteActionServiceProxy, IMultipleChoiceVoteActionServiceEvents
    {
        public MultipleChoiceVoteActionServiceSendOnlyProxy(string endpointConfigurationName)
        {
            Initialize(this, endpointConfigurationName);
        }

        /// <summary>
        /// Left empty on purpose, as are the other handlers, because this proxy only sends
        /// commands.
        /// </summary>
        public void ServiceStatusChanged(MultipleChoiceVoteActionServiceStatus status)
        {
        }

        public void MultipleChoiceVoteStarted(VoteAction action, Poll poll)
        {
        }

        public void MultipleChoiceVoteStopped(int actionId)
        {
        }

        public void MultipleChoiceVoteCancelled(int actionId)
        {
        }

        public void MultipleChoiceVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses)
        {
        }

        public void MultipleChoiceVoteActionNameUpdated(string voteActionName)
        {
        }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
        }

        public void MultipleChoiceVoteFailed(int actionId, MultipleChoiceVoteFailedReason reason)
        {
        }

        public void MultipleChoiceVoteQuestionSubmitted(Question question)
        {
        }

        public void MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags newStatus)
        {
        }
    }
}
