/*
 * Gives the send-only proxy empty bodies for the event callbacks, so any such call returns at once
 * with no effect.
 */
using System.Collections.Generic;
using Talrelia.Data;

namespace Talrelia.Services
{
    public partial class IdentifiedVoteServiceSendOnlyProxy
    {
        // can only send and want no events back
        public void IdentifiedVoteServiceReset()
        {
        }

        /// <summary>
        /// Empty body: the action and status are ignored.
        /// </summary>
        public void VoteActionStatusChanged(VoteAction voteAction, VoteActionStatusFlags voteActionStatus)
        {
        }

        public void IdentifiedVotesUpdated(List<IdentifiedVote> identifiedVotes)
        {
        }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
        }
    }
}
