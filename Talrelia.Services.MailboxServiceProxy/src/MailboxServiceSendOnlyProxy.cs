/*
 * A mailbox proxy that only sends: it registers itself as the callback, and its event handlers do
 * nothing.
 */
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
	public class MailboxServiceSendOnlyProxy : MailboxServiceProxy, IMailboxServiceEvents
	{
		/// <summary>
		/// The base's parameterless constructor runs first, then Initialize supplies this instance
		/// as the callback.
		/// </summary>
		public MailboxServiceSendOnlyProxy(string endpointConfigurationName)
		{
			// can only send and want no events back
			Initialize(this, endpointConfigurationName);
		}

		public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
		{
		}

		public void MessageSentToEveryoneChanged(string message)
		{
		}
	}
}
