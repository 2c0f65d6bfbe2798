/*
 * Callback contract the service invokes on connected clients to report vote lifecycle events,
 * status changes and submitted questions. Every operation is one-way, so the service does not wait
 * for a client to handle an event. It also inherits the status events of IServiceStatusEvents.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract(Namespace = "http://www.contracts.example/2010/07")]
    public interface ITextVoteActionServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void ServiceStatusChanged(TextVoteActionServiceStatus status);

        /// <summary>
        /// Only this event carries the full VoteAction and Poll. The later events identify the vote
        /// by its int action id alone.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TextVoteStarted(VoteAction action, Poll poll);

        [OperationContract(IsOneWay = true)]
        void TextVoteStopped(int actionId);

        [OperationContract(IsOneWay = true)]
        void TextVoteCancelled(int actionId);

        /// <summary>
        /// Responses arrive as a list, so one call can deliver several of them.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TextVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses);

        [OperationContract(IsOneWay = true)]
        void TextVoteActionNameUpdated(string voteActionName);

        [OperationContract(IsOneWay = true)]
        void TextVoteFailed(int actionId);

        [OperationContract(IsOneWay = true)]
        void TextVoteQuestionSubmitted(Question question);
    }
}
