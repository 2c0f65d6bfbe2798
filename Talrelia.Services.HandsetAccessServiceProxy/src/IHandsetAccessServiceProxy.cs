using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Joins the handset access subscription contract and ISubscriptionServiceProxy, adding
    /// nothing.
    /// </summary>
    public interface IHandsetAccessServiceProxy : IHandsetAccessSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
