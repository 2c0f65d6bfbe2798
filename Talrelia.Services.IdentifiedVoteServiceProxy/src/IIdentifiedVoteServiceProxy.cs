using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Combines the identified vote subscription contract with ISubscriptionServiceProxy, adding no
    /// members.
    /// </summary>
    public interface IIdentifiedVoteServiceProxy : IIdentifiedVoteSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
