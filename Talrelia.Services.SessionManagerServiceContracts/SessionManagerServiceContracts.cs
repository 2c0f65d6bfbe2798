/*
 * Declares the WCF session manager contracts: operations to list, create, start, update and delete
 * sessions and to read the current session, agenda and person vote responses, plus one-way events
 * for session start, stop, reset, update and delete. The subscription contract joins the
 * operations with ISubscriptionService and IServiceStatus, names ISessionManagerServiceEvents as
 * its callback contract, and takes a topic and subscriber name in the one-way Subscribe.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract]
    public interface ISessionManagerService
    {
        /// <summary>
        /// With includeDeleted false the caller asks for the list without deleted sessions.
        /// </summary>
        [OperationContract]
        List<Session> GetSessions(bool includeDeleted);

        [OperationContract]
        Session GetCurrentSession();

        [OperationContract]
        Agenda GetCurrentAgenda();

        [OperationContract]
        void NewSession(string sessionName);

        /// <summary>
        /// Sessions are started by int id, while NewSession takes only a name.
        /// </summary>
        [OperationContract]
        void StartSession(int sessionId);

        [OperationContract]
        void UpdateSessions(List<Session> sessions);

        [OperationContract]
        void DeleteSessions(List<int> sessionIds);

        /// <summary>
        /// Takes the subscriber's name, as DatabaseClosingActionsComplete does in the database
        /// manager contract.
        /// </summary>
        [OperationContract]
        void SessionManagerServiceResetActionsComplete(string subscriberName);

        [OperationContract]
        List<VoteResponse> GetPersonVoteResponses();
    }

    [ServiceContract]
    public interface ISessionManagerServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void SessionStarted(Session session);

        [OperationContract(IsOneWay = true)]
        void SessionStopped();

        /// <summary>
        /// Sends the full session list with the current session, unlike SessionsUpdated, which
        /// carries only the changed sessions.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SessionManagerServiceReset(List<Session> sessions, Session currentSession);

        [OperationContract(IsOneWay = true)]
        void SessionsUpdated(List<Session> sessions);

        [OperationContract(IsOneWay = true)]
        void SessionsDeleted(List<int> sessionIds);
    }

    [ServiceContract(CallbackContract = typeof(ISessionManagerServiceEvents))]
    public interface ISessionManagerSubscriptionService : ISessionManagerService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(SessionManagerServiceSubscriptionTopics topic, string subscriberName);
    }

    /// <summary>
    /// Topic names do not all match event names: ServiceInstanceReset and NewServiceSubscribed have
    /// no event of that name in ISessionManagerServiceEvents.
    /// </summary>
    public enum SessionManagerServiceSubscriptionTopics
    {
        SessionStarted,
        SessionStopped,
        ServiceInstanceReset,
        SessionsUpdated,
        SessionsDeleted,
        NewServiceSubscribed
    }
}
