using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Combines the numeric vote action subscription contract with ISubscriptionServiceProxy,
    /// adding nothing.
    /// </summary>
    public interface INumericVoteActionServiceProxy : INumericVoteActionSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
