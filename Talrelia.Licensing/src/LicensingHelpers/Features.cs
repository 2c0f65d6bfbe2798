namespace LicensingHelpers
{
    public static class Features
    {
        // Enumerates through all optional secure hub features (not all have required UIDs, e.g. Question/Display, text messaging)
        public enum HubFeatures
        {
            TextMessaging = 1,
            NumericVoting,
            MultiChoiceVoting,
            TextVoting,
            Microphones,
            BaseStation,
            Fundraiser
        }
    }
}
