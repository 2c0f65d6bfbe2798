/*
 * Attendance service contracts: a request for a session's attendance, one-way smart card callbacks
 * over the IServiceStatusEvents ones, and a subscription contract joining them with a one-value
 * topic enum.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract]
    public interface IAttendanceService
    {
        [OperationContract]
        List<Attendance> GetAttendance(int sessionId);
    }

    [ServiceContract]
    public interface IAttendanceServiceEvents : IServiceStatusEvents
    {
        /// <summary>
        /// Each event carries a batch of smart card uids as a List&lt;uint&gt;, the type that
        /// OpenAttendance and CloseAttendance of IDatabaseAccessService take.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SmartcardIdentitiesInserted(List<uint> smartcardUids);

        [OperationContract(IsOneWay = true)]
        void SmartcardIdentitiesRemoved(List<uint> smartcardUids);
    }

    [ServiceContract(CallbackContract = typeof(IAttendanceServiceEvents))]
    public interface IAttendanceSubscriptionService : IAttendanceService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(AttendanceServiceSubscriptionTopics topic, string subscriberName);
    }

    public enum AttendanceServiceSubscriptionTopics
    {
        ServiceReset
    }
}
