namespace Talrelia.ViewPoint.Utilities
{
    public static class ViewPointAddInConstants
    {
        // The kinds of ViewPoint slide: a polled slide opens a vote, the others show results
        public enum SlideType { PollOrMultichoice, NumericEntry }
    }
}
