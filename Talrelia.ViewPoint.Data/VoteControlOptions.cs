namespace Talrelia.ViewPoint.Data
{
    // How and where the vote control bar is shown during a slide show
    public class VoteControlOptions
    {
        public enum ControllerDisplayType { Normal, TrafficLight, VotesCountOnly }

        public enum ControllerPosition { TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }

        public bool Visible { get; set; } = true;
        public ControllerDisplayType DisplayType { get; set; }
        public ControllerPosition Position { get; set; }

        // The screen to show the bar on; null for the slide show's screen
        public string DeviceName { get; set; }
    }
}
