using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Joins the workflow manager subscription contract with ISubscriptionServiceProxy, adding
    /// nothing.
    /// </summary>
    public interface IWorkflowManagerServiceProxy : IWorkflowManagerSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
