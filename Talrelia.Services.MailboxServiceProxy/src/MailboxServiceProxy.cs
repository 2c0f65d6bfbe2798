/*
 * Client-side proxy for the mailbox subscription service, with callbacks delivered to an events
 * object. Each public method forwards to the base class's Invoke, passing its own name (found at
 * run time by reflection) as the operation name, followed by its arguments in declared order.
 */
using System;
using System.Collections.Generic;
using Talrelia.ServiceModel;
using System.ServiceModel;
using System.Reflection;

namespace Talrelia.Services
{
	public class MailboxServiceProxy : SubscriptionServiceProxyBase<IMailboxSubscriptionService, IMailboxServiceEvents>, IMailboxServiceProxy
	{
		/// <summary>
		/// Leaves the base unconfigured, so a derived class must call Initialize before the proxy
		/// is used.
		/// </summary>
		public MailboxServiceProxy()
		{
		}

		public MailboxServiceProxy(IMailboxServiceEvents callbackInstance, string endpointConfigurationName)
			: base(callbackInstance, endpointConfigurationName)
		{
		}

		/// <summary>
		/// The service path is appended here, so callers pass only the base address. A value that
		/// already ends in that path would end up with it twice.
		/// </summary>
		public MailboxServiceProxy(IMailboxServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
			: base(callbackInstance, endpointConfigurationName, remoteAddress + "/MailboxService")
		{
		}

		public void Subscribe(MailBoxServiceSubscriptionTopics topic, string subscriberName)
		{
			base.Subscribe(topic, subscriberName);
		}

		public void ClearMessageSentToEveryone()
		{
			// The name sent is this method's own, so renaming any wrapper changes which remote
			// operation it invokes.
			base.Invoke(MethodBase.GetCurrentMethod().Name);
		}

		public void SendMessageToEveryone(string message, bool alert)
		{
			// Arguments are passed positionally, so their order must match the remote operation's
			// parameters.
			base.Invoke(MethodBase.GetCurrentMethod().Name, message, alert);
		}

		public string GetMessageSentToEveryone()
		{
			// The generic Invoke is used so the reply comes back typed as a string.
			return base.Invoke<string>(MethodBase.GetCurrentMethod().Name);
		}

		public void ReplyToMessages(List<int> messageIds, string message, bool alert)
		{
			base.Invoke(MethodBase.GetCurrentMethod().Name, messageIds, message, alert);
		}
		
		public ServiceInitialisationStatus GetServiceInitialisationStatus()
		{
			return base.Invoke<ServiceInitialisationStatus>(MethodBase.GetCurrentMethod().Name);
		}

		public Version GetServiceVersion()
		{
			return base.Invoke<Version>(MethodBase.GetCurrentMethod().Name);
		}
        
		public void SubscribeToOtherServices()
		{
			base.Invoke(MethodBase.GetCurrentMethod().Name);
		}

		public void UnsubscribeAll()
		{
			base.Invoke(MethodBase.GetCurrentMethod().Name);
		}

		public void OpenService()
		{
			base.Invoke(MethodBase.GetCurrentMethod().Name);
		}

		public void CloseService()
		{
			base.Invoke(MethodBase.GetCurrentMethod().Name);
		}
	}
}
