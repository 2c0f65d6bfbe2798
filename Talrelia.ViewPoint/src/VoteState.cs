/*
 * Vote phases that `VotePrompt` maps to labels, colours and progress display.
 */
namespace Talrelia.ViewPoint
{
    public enum VoteState { Inactive, Waiting, Opening, Polling, Saving, Cancelling, Failing, Invalid };
}
