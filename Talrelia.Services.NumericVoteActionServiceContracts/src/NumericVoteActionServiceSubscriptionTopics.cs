/*
 * Topics passed to Subscribe; they are implicitly numbered from ServiceStatusChanged as 0 to
 * NumericVoteQuestionStatusChanged as 7.
 */
namespace Talrelia.Services
{
    public enum NumericVoteActionServiceSubscriptionTopics
    {
        ServiceStatusChanged,
        NumericVoteActionUpdated,
        NumericVoteStarted,
        NumericVoteStopped,
        NumericVoteResponsesReceived,
        NumericVoteFailed,
        NumericVoteQuestionSubmitted,
        NumericVoteQuestionStatusChanged
    }
}
