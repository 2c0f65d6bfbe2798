using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Merges the multiple choice vote action subscription contract with ISubscriptionServiceProxy,
    /// adding nothing.
    /// </summary>
    public interface IMultipleChoiceVoteActionServiceProxy : IMultipleChoiceVoteActionSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
