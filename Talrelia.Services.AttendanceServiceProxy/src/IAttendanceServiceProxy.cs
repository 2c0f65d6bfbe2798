/*
 * Joins IAttendanceSubscriptionService and ISubscriptionServiceProxy into one type, adding no
 * members.
 */
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    public interface IAttendanceServiceProxy : IAttendanceSubscriptionService, ISubscriptionServiceProxy
    {
    }
}
