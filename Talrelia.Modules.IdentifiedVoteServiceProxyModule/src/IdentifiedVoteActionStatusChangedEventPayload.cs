/*
 * Payload that pairs a vote action with the status flags published alongside it.
 */
using Talrelia.Data;

namespace Talrelia.Modules
{
    public class IdentifiedVoteActionStatusChangedEventPayload
    {
        public VoteAction VoteAction { get; set; }
        public VoteActionStatusFlags VoteActionStatus { get; set; }
    }
}
