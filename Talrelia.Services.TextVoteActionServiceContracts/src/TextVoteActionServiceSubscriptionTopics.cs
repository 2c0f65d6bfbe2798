/*
 * Topics a subscriber can choose. The values count up from 0 in declaration order, so reordering
 * them changes the numbers sent.
 */
namespace Talrelia.Services
{
    public enum TextVoteActionServiceSubscriptionTopics : int
    {
        ServiceStatusChanged,
        TextVoteActionUpdated,
        TextVoteStarted,
        TextVoteStopped,
        TextVoteFailed,
        TextVoteResponsesReceived,
        TextVoteQuestionSubmitted
    }
}
