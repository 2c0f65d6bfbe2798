using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Joins the mailbox subscription contract with ISubscriptionServiceProxy, adding nothing.
    /// </summary>
    public interface IMailboxServiceProxy : IMailboxSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
