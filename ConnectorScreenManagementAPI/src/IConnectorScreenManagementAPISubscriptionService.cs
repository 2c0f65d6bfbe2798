/*
 * Joins the screen management operations and the subscription operations into a single WCF
 * contract, whose callbacks go through ISubscriptionEvent.
 */
using System.ServiceModel;
using SubscriptionServices;

namespace ConnectorScreenManagementAPI
{
	[ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
	public interface IConnectorScreenManagementAPISubscriptionService : IConnectorScreenManagementAPI, ISubscriptionService
	{
	}
}
