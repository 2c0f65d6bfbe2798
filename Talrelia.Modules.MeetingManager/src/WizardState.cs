/*
 * Plain data holder for the meeting manager wizard: the page to show, plus the text, title, backup
 * file name and message mode that page needs, and whether the manager may close. It has no logic,
 * so unset properties keep their defaults of null strings, false, and the first value of each
 * enum.
 */
namespace Talrelia.Modules
{
    /// <summary>
    /// A class captured the "state" of the Meeting Manager wizard panel
    /// </summary>
    public class WizardState
    {
        /// <summary>
        /// An unset WizardPage is MeetingManager, the first value listed here.
        /// </summary>
        public enum WizardPageEnum { MeetingManager, Join, OpenExisting, Delete, ChangeHost, CreateNew, Restore, MessagePanel, Mirror, Summary }

        /// <summary>
        /// The page that should be displayed
        /// </summary>
        public WizardPageEnum WizardPage
        {
            get;
            set;
        }

        /// <summary>
        /// The text shown in the textbox (say in the backup page)
        /// </summary>
        public string TextBoxText
        {
            get;
            set;
        }

        /// <summary>
        /// A title used in the message view
        /// </summary>
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// The last filename used in Backup/Restore pages
        /// </summary>
        public string BackupFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Determines which options appear in the message view
        /// </summary>
        public MeetingMessageViewModel.MeetingMessageMode Mode
        {
            // Defaults to OK, the single-button form, when a state is built without setting it.
            get;
            set;
        }

        /// <summary>
        /// Determines if the meeting view manager can be closed.  Set to true when meeting connection
        /// is complete
        /// </summary>
        public bool MeetingManagementViewClosable
        {
            // Stays false until a caller sets it, so a fresh state never allows closing.
            get;
            set;
        }
   }
}
