/*
 * Joins IAgendaSubscriptionService and ISubscriptionServiceProxy into one type, adding no members.
 */
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    public interface IAgendaServiceProxy : IAgendaSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
