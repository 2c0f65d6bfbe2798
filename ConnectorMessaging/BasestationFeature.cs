namespace ConnectorMessaging
{
    public enum BasestationFeature : byte
    {
        Display = 1,
        ScreenLinkManagement = 2
    }

    public enum BasestationSubFeature : byte
    {
        // Display commands to handsets
        DisplayIdentity = 1,
        DisplayMessageString = 2,
        DisplayMessageStringMultiPart = 3,
        ClearDisplay = 4,

        // Screen link reports from basestations
        ActiveCustomScreensNameReport = 16,
        ActiveCustomScreensLink = 17,
        ActiveLinkMenuDescription = 18,
        ActiveCustomScreensComplete = 19,

        // Screen link commands to basestations
        StandbyScreenLink = 32,
        StandbyScreenMenuInfo = 33
    }
}
