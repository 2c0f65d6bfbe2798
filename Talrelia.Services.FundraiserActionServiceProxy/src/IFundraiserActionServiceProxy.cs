/*
 * Combines the fundraiser action subscription contract with ISubscriptionServiceProxy, adding no
 * members.
 */
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    public interface IFundraiserActionServiceProxy : IFundraiserActionSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
