namespace Talrelia.ViewPoint.Data
{
    // The user's ViewPoint preferences; the add-in keeps them in its user settings (ApplicationCurrentSettings)
    public class PreferenceOptions
    {
        public static PreferenceOptions Instance { get; set; } = new PreferenceOptions();

        public int NumberSimulatedHandsets { get; set; } = 10;
        public bool AllowChoiceTextOnConnectors { get; set; } = true;
        public bool AllowQuestionTextOnConnectors { get; set; } = true;
        public bool RequireSmartcardForVoting { get; set; }
        // off when the presenter ticks "do not show again" in the Presenter View warning
        public bool WarnAgainstPresenterView { get; set; } = true;
        public VoteControlOptions VoteControlOpts { get; set; } = new VoteControlOptions();
    }
}
