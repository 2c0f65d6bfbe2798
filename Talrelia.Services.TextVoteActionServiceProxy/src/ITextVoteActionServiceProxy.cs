using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Combines the text vote action subscription contract with ISubscriptionServiceProxy, adding
    /// nothing.
    /// </summary>
    public interface ITextVoteActionServiceProxy : ITextVoteActionSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
