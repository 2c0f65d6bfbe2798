/*
 * Joins the database manager subscription contract with ISubscriptionServiceProxy, adding nothing.
 */
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    public interface IDatabaseManagerServiceProxy : IDatabaseManagerSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
