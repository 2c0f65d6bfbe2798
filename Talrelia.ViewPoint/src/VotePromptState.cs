/*
 * Holds one snapshot of vote progress and slide readiness. `VotePrompt.Update` takes it and turns
 * it into labels, colours, progress width and warning visibility.
 */
using Talrelia.ViewPoint.Data;

namespace Talrelia.ViewPoint
{
    public class VotePromptState
    {
        #region Public members
        public VoteState VoteState { get; set; }
        public uint NumKnownHandsets { get; set; }
        public uint NumRespondedHandsets { get; set; }
        /// <summary>
        /// Compared with `NumAPsNow`: when fewer access points exist than at the start of the vote,
        /// the bar is hidden and a warning appears.
        /// </summary>
        public uint NumAPsWhenVoteStarted { get; set; }
        public uint NumAPsNow { get; set; }
        public bool IsQuestionTypeSupported { get; set; }
        public bool IsSlideAlreadyPopulated { get; set; }
        public bool IsSimulated { get; set; }
        public Talrelia.ViewPoint.Utilities.ViewPointAddInConstants.SlideType SlideType { get; set; }
        public Question Question { get; set; }
        public string VoteFailingText { get; set; }
        #endregion
    }
}
