/*
 * Defines the contract the ViewPoint side uses to control votes on a response service: open and
 * close poll rounds, prepare, open, stop or cancel votes for a question, and show scores. Results
 * and status come back through the events, which use delegate types declared on
 * LiveServiceDataAdapter.
 */
using System.Collections.Generic;
using Talrelia.ViewPoint.Data;
using APIInterfaces.Display;

namespace Talrelia.ViewPoint.DataServiceInterface
{
    public interface IServiceDataAdapter
    {
        //Current Responses
        List<Response> Responses{get;}
        //Current Known handsets
        uint NumKnownHandsets { get; set;}
        //Current known Access Points
        uint NumAccessPoints { get; set;}

        ServiceStatus.ServiceStatusEnum CurrentOverallServiceStatus { get; set; }

        /// <summary>
        /// Poll round calls frame one or more votes.
        /// </summary>
        void OpenPollRound();
        void ClosePollRound();

        //Preset a vote for later opening
        void PrepareVote(Question question);
        void RequestCancelVote(Question question);
        /// <summary>
        /// The authentication argument says which kind of identity voters may use for this vote.
        /// </summary>
        void RequestOpenVote(Question question, APIInterfaces.OptionalIdentityType authentication);
        void RequestStopVote(Question question);

        void DisplayScores(List<ScoreInformation> scores);
        void CloseModalDisplay();

        /// <summary>
        /// The cancelled, closed, opened and failed events report each stage of a vote;
        /// VoteResponseReceived reports incoming responses.
        /// </summary>
        event LiveServiceDataAdapter.VoteCancelledHandler VoteCancelled;
        event LiveServiceDataAdapter.VoteClosedHandler VoteClosed;
        event LiveServiceDataAdapter.VoteOpenedHandler VoteOpened;
        event LiveServiceDataAdapter.VoteFailedHandler VoteFailed;
        event LiveServiceDataAdapter.VoteResponseReceivedHandler VoteResponseReceived;
        event LiveServiceDataAdapter.ServiceStatusChangedHandler ServiceStatusChanged;
    }
}
