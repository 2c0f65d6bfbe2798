using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Merges the catalog subscription contract with ISubscriptionServiceProxy; no members of its
    /// own.
    /// </summary>
    public interface IFundraiserCatalogManagerServiceProxy : IFundraiserCatalogManagerSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
