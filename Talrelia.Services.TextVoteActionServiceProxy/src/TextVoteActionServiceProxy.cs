/*
 * Client-side proxy for a text vote service. Each public method forwards to the inherited Invoke,
 * passing the name of the calling method plus its arguments. The name is read at run time with
 * MethodBase.GetCurrentMethod, and the generic overloads hand back Invoke's result typed as the
 * method's return type. The remote-address constructors append "/TextVoteActionService" to the
 * given base address before passing it up. The send-only subclass registers itself as the callback
 * object, and since every event method it implements has an empty body, events delivered to it do
 * nothing.
 */
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using APIInterfaces;
using Talrelia.Data;

namespace Talrelia.Services
{
    //===================================================================
    //  *** MAIN PROXY CLASS ***
    //===================================================================
    public class TextVoteActionServiceProxy : SubscriptionServiceProxyBase<ITextVoteActionSubscriptionService, ITextVoteActionServiceEvents>,
                                          ITextVoteActionServiceProxy
    {
        //===================================================================
        public TextVoteActionServiceProxy()
        {
        }

        //===================================================================
        public TextVoteActionServiceProxy(ITextVoteActionServiceEvents callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
        }

        //===================================================================
        public TextVoteActionServiceProxy(ITextVoteActionServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress + "/TextVoteActionService")
        {
        }

        //===================================================================
        public void Enable(bool isEnabled)
        {
            // The string passed is this method's own name, "Enable", so renaming the method
            // changes what Invoke is asked to call; the same holds for every forwarding method in
            // this class.
            Invoke(MethodBase.GetCurrentMethod().Name, isEnabled);
        }

        //===================================================================
        public TextVoteActionServiceStatus GetServiceStatus()
        {
            // The type argument to Invoke<T> sets the result type, so the value comes back as
            // TextVoteActionServiceStatus with no cast here.
            return Invoke<TextVoteActionServiceStatus>(MethodBase.GetCurrentMethod().Name);
        }

        //===================================================================
        public VoteAction GetCurrentTextVoteAction()
        {
            return Invoke<VoteAction>(MethodBase.GetCurrentMethod().Name);
        }

        //===================================================================
        public void StartTextVote(string voteActionName, string captionText, OptionalIdentityType identityType, Dictionary<string, TextVoteDeviceOptionFlags> perDeviceOverrideFlags)
        {
            // All four arguments reach Invoke in the same order as this method's parameters; keep
            // that order in step if the signature changes.
            Invoke(MethodBase.GetCurrentMethod().Name, voteActionName, captionText, identityType, perDeviceOverrideFlags);
        }

        //===================================================================
        public void StopTextVote()
        {
            // With no arguments, only the name "StopTextVote" is passed.
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        //===================================================================
        public void CancelTextVote()
        {
            // Same shape as StopTextVote; the two calls differ only in the name string that
            // GetCurrentMethod yields.
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        //===================================================================
        public void UpdateTextVoteActionName(string actionName)
        {
            Invoke(MethodBase.GetCurrentMethod().Name, actionName);
        }

        //===================================================================
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return Invoke<ServiceInitialisationStatus>(MethodBase.GetCurrentMethod().Name);
        }

        //===================================================================
        public System.Version GetServiceVersion()
        {
            // System.Version is written in full because the file imports
            // System.Collections.Generic, System.Reflection and System.ServiceModel but not System
            // itself.
            return Invoke<System.Version>(MethodBase.GetCurrentMethod().Name);
        }

        //===================================================================
        public void SubscribeToOtherServices()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        //===================================================================
        public void OpenService()
        {
            // Forwarded like the others; nothing in this proxy enforces an order between
            // OpenService, SubscribeToOtherServices, UnsubscribeAll and CloseService.
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        //===================================================================
        public void UnsubscribeAll()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        //===================================================================
        public void CloseService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }
        
        //===================================================================
        public int SubmitQuestion(Question question)
        {
            // The int is returned exactly as Invoke<int> supplies it; this proxy does not inspect
            // it.
            return Invoke<int>(MethodBase.GetCurrentMethod().Name, question);
        }

        #region ISubscriptionServiceProxy Members

        //===================================================================
        public void Subscribe(TextVoteActionServiceSubscriptionTopics topic, string subscriberName)
        {
            // The base. prefix matters here. A plain Subscribe(topic, subscriberName) would bind
            // to this same method, which matches the argument types exactly, and would recurse
            // without end.
            base.Subscribe(topic, subscriberName);
        }

        #endregion

    }

    //===================================================================
    //  *** OVERRIDE CLASS THAT CAN BE USED IF YOU ONLY WANT TO SEND DATA ***
    //===================================================================
    public class TextVoteActionServiceSendOnlyProxy : TextVoteActionServiceProxy, ITextVoteActionServiceEvents
    {
        //===================================================================
        public TextVoteActionServiceSendOnlyProxy(string endpointConfigurationName)
        {
            // The inherited parameterless constructor runs first and sets nothing up, so
            // Initialize supplies the callback and endpoint here. Passing this makes the empty
            // handlers below the receivers of service events.
            Initialize(this, endpointConfigurationName);
        }

        /// <summary>
        /// Mirrors the parent's remote-address constructor but goes through Initialize instead of a
        /// base(...) call, because the callback argument is this, and C# does not allow this in a
        /// constructor initializer.
        /// </summary>
        public TextVoteActionServiceSendOnlyProxy(string endpointConfigurationName, string remoteAddress)
        {
            // For a remoteAddress of "X" the endpoint becomes "X/TextVoteActionService". An
            // address already ending in "/" gains a second slash, and a null address yields just
            // "/TextVoteActionService".
            Initialize(this, endpointConfigurationName, remoteAddress + "/TextVoteActionService");
        }

        #region ITextVoteActionsServiceEvents Members

        //===================================================================
        public void ServiceStatusChanged(TextVoteActionServiceStatus status)
        {
        }

        //===================================================================
        public void TextVoteStarted(VoteAction action, Poll poll)
        {
        }

        //===================================================================
        public void TextVoteStopped(int actionId)
        {
        }

        //===================================================================
        public void TextVoteCancelled(int actionId)
        {
        }

        //===================================================================
        public void TextVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses)
        {
        }

        //===================================================================
        public void TextVoteActionNameUpdated(string voteActionName)
        {
        }

        #endregion

        #region IServiceStatusEvents Members

        //===================================================================
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
        }

        //===================================================================
        public void TextVoteFailed(int actionId)
        {
        }
        
        //===================================================================
        public void TextVoteQuestionSubmitted(Question question)
        {
        }
        
        #endregion
    }
}
