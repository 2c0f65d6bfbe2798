using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Joins the person registration subscription contract with ISubscriptionServiceProxy, adding
    /// nothing.
    /// </summary>
    public interface IPersonRegistrationServiceProxy : IPersonRegistrationSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
