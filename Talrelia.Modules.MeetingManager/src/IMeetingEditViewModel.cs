/*
 * Describes the state of an editing page that serves several wizard steps, selected by
 * MeetingEditMode.
 */
namespace Talrelia.Modules
{
    public interface IMeetingEditViewModel
    {
        IMeetingEditView View { get; }

        MeetingEditMode Mode { get; set; }

        string TextBoxText { get; set; }

        bool CanGoBack { get; set; }

        /// <summary>
        /// ServerName and NextButtonText are write-only, so callers push values in but cannot read
        /// them back through this interface.
        /// </summary>
        string ServerName { set; }

        string NextButtonText { set; }
    }
    
    public enum MeetingEditMode { None, CreateMeeting, MeetingHost, RestoreMeeting, Mirroring, Hidden = None };
}
