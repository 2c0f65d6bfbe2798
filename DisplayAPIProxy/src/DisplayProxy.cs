/*
 * Acts as the client-side proxy for one display hub. Each operation packs its arguments, in
 * parameter order, into an object array and passes them to the base class's Invoke along with the
 * name of the calling method, read at run time through MethodBase.GetCurrentMethod. The result
 * type is the generic argument given to Invoke. All operations are virtual, so DisplayStateProxy
 * can wrap them with handle tracking.
 */
using System.Collections.Generic;
using System.Reflection;
using APIInterfaces;
using APIInterfaces.Display;
using SubscriptionServices;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace DisplayAPIProxy
{
	/// <summary>
	/// Proxy to a Display hub
	/// </summary>
    public class DisplayProxy : SubscriptionServiceProxyBase<IDisplaySubscriptionService>, IDisplayProxy, IDisplay
	{
		#region Constructors
        /// <summary>
        /// The three constructors match the base class's ways of reaching the hub: a named endpoint
        /// configuration, that configuration plus an explicit remote address, or a Binding with an
        /// EndpointAddress. All of them pass the arguments through unchanged.
        /// </summary>
        public DisplayProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails)
		{
		}

        public DisplayProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails)
		{
		}

        public DisplayProxy(string hubId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails)
		{
		}
		#endregion

		#region Properties
	
		#endregion

		#region Fields
		
		#endregion

		#region Methods
        // Interface Methods
		public virtual APIMethodInvocationResult DisplayMessages(List<MessageInformation> messages)
        {
            // The operation name comes from the running method, so renaming a method or reordering
            // its parameters changes what is sent.
            return Invoke<APIMethodInvocationResult>(MethodBase.GetCurrentMethod().Name, new object[] { messages });
        }

        public virtual APIMethodInvocationResult DisplayIdentity(FixedIdentityType identityTypeToDisplay, bool alert)
        {
            // Both DisplayIdentity overloads send the same name, so only the argument array tells
            // them apart: two items here and four in the routed overload.
            return Invoke<APIMethodInvocationResult>(MethodBase.GetCurrentMethod().Name, new object[] { identityTypeToDisplay, alert });
        }

        public virtual APIMethodInvocationResult DisplayScores(List<ScoreInformation> scores)
        {
            return Invoke<APIMethodInvocationResult>(MethodBase.GetCurrentMethod().Name, new object[] { scores });
        }

        public virtual bool CloseModalDisplay(uint handle)
        {
            // Returns a plain bool; DisplayStateProxy calls it with the handle that a successful
            // display call returned.
            return Invoke<bool>(MethodBase.GetCurrentMethod().Name, new object[] { handle });
        }

        public virtual APIMethodInvocationResult PopupMessages(List<MessageInformation> messages, bool userClosable, byte timeout)
        {
            // timeout is a byte, so it ranges from 0 to 255; it is passed on as given.
            return Invoke<APIMethodInvocationResult>(MethodBase.GetCurrentMethod().Name, new object[] { messages, userClosable, timeout });
        }

        public virtual APIMethodInvocationResult PopupIdentity(IIdentity identityToRouteTo, FixedIdentityType identityTypeToDisplay, bool userClosable, byte timeout, bool alert)
        {
            return Invoke<APIMethodInvocationResult>(MethodBase.GetCurrentMethod().Name, new object[] { identityToRouteTo, identityTypeToDisplay, userClosable, timeout, alert });
        }

        // IDisplay: the hub's own operations
        public virtual APIMethodInvocationResult DisplayMessage(IIdentity identityToRouteTo, string message, bool userCloseable, byte timeout)
        {
            return Invoke<APIMethodInvocationResult>(MethodBase.GetCurrentMethod().Name, new object[] { identityToRouteTo, message, userCloseable, timeout });
        }

        public virtual APIMethodInvocationResult DisplayIdentity(IIdentity identityToRouteTo, FixedIdentityType identityToDisplay, bool userCloseable, byte timeout)
        {
            return Invoke<APIMethodInvocationResult>(MethodBase.GetCurrentMethod().Name, new object[] { identityToRouteTo, identityToDisplay, userCloseable, timeout });
        }
		#endregion

		#region Utilities
		#endregion
	}
}
