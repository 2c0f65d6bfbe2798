/*
 * Callback contract through which the service pushes notifications to subscribers: status changes,
 * a vote's start with its action and poll, stop, cancellation, failure with a
 * NumericVoteFailedReason, received responses, action renames, submitted questions and question
 * status changes. Every operation is one-way, so the service does not wait for subscribers to
 * handle them. Stop, cancel, failure and response notifications carry the actionId of the vote
 * they concern.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract(Namespace = "http://www.vendor.example/2010/07")]
    public interface INumericVoteActionServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void ServiceStatusChanged(NumericVoteActionServiceStatus status);

        [OperationContract(IsOneWay = true)]
        void NumericVoteStarted(VoteAction action, Poll poll);

        [OperationContract(IsOneWay = true)]
        void NumericVoteStopped(int actionId);

        [OperationContract(IsOneWay = true)]
        void NumericVoteCancelled(int actionId);

        [OperationContract(IsOneWay = true)]
        void NumericVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses);

        [OperationContract(IsOneWay = true)]
        void NumericVoteActionNameUpdated(string voteActionName);

        [OperationContract(IsOneWay = true)]
        void NumericVoteFailed(int actionId, NumericVoteFailedReason result);

        [OperationContract(IsOneWay = true)]
        void NumericVoteQuestionSubmitted(Question question);

        [OperationContract(IsOneWay = true)]
        void NumericVoteQuestionStatusChanged(VoteActionStatusFlags newStatus);
    }
}
