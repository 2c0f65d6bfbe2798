/*
 * Holds the state of the message panel: its visibility, title, text, button mode and the user's
 * answer.
 */
namespace Talrelia.Modules
{
    public interface IMeetingMessageViewModel
    {
        IMeetingMessageView View { get; }

        bool IsShowingMessage { get; set; }

        string MessageText { get; set; }

        string Title { get; set; }

        MeetingMessageViewModel.MeetingMessageMode Mode { get; set; }

        /// <summary>
        /// Holds the user's answer once the panel has been dismissed.
        /// </summary>
        bool Response { get; set; }
    }
}
