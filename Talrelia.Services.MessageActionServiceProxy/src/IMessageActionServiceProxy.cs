using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Combines the message action subscription contract and ISubscriptionServiceProxy, with no
    /// members of its own.
    /// </summary>
    public interface IMessageActionServiceProxy : IMessageActionSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
