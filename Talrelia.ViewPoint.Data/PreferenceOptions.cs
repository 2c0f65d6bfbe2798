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
        public VoteControlOptions VoteControlOpts { get; set; } = new VoteControlOptions();
    }
}
