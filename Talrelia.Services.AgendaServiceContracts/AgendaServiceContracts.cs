/*
 * Agenda service contracts: request operations, one-way event callbacks that also carry the
 * IServiceStatusEvents ones, and a subscription contract joining them with its own topic enum.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Talrelia.Services
{
    [ServiceContract]
    public interface IAgendaService
    {
        [OperationContract]
        void StartPollRound();

        [OperationContract]
        void StopPollRound(int pollRoundId);
    }

    [ServiceContract]
    public interface IAgendaServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void PollRoundStarted(int pollRoundId);

        [OperationContract(IsOneWay = true)]
        void PollRoundStopped(int pollRoundId);
    }

    [ServiceContract(CallbackContract = typeof(IAgendaServiceEvents))]
    public interface IAgendaSubscriptionService : IAgendaService, ISubscriptionService, IServiceStatus
    {
        /// <summary>
        /// One-way, so the client gets no reply and no service fault from it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Subscribe(AgendaServiceSubscriptionTopics topic, string subscriberName);
    }

    public enum AgendaServiceSubscriptionTopics
    {
        AgendaDeleted,
        ActiveAgendaUpdated,
        PollRoundChanges,
        Agenda
    }
}
