using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Merges the session manager subscription contract with ISubscriptionServiceProxy, adding no
    /// members.
    /// </summary>
    public interface ISessionManagerServiceProxy : ISessionManagerSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
