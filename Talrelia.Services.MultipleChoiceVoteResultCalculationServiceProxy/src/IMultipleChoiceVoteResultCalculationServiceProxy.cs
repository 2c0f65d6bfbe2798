using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Joins the multiple choice result subscription contract with ISubscriptionServiceProxy,
    /// adding no members.
    /// </summary>
    public interface IMultipleChoiceVoteResultCalculationServiceProxy : IMultipleChoiceVoteResultCalculationSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
