/*
 * Coordinates the wizard as a whole. It moves between pages by WizardState, shows and hides the
 * loading panel and message panel, and connects or disconnects the UIs and proxy modules for a
 * named server. It also exposes a command method for each meeting action. As an IMenuModel, it can
 * also drive a menu.
 */
using Talrelia.CALExtensions;
using Talrelia.Data;

namespace Talrelia.Modules
{
    public interface IMeetingManagerViewModel : IMenuModel
    {
        IMeetingManagerView View { get; }
        Database Database { get; }

        /// <summary>
        /// Called before the wizard is used, to set up its state.
        /// </summary>
        void Initialise();

        void MoveToNewPage(WizardState ws);

        /// <summary>
        /// subText defaults to an empty string, so callers may pass just the main text. The
        /// sub-message can be changed later with SetLoadingPanelSubMessage.
        /// </summary>
        void ShowLoadingPanel(string text, string subText = "");

        void HideLoadingPanel();

        void SetLoadingPanelSubMessage (string message);

        bool IsLocalMachine(string machineName);

        void HideWizard();

        void DisplayWizardFromStart(bool userRequest = false);

        /// <summary>
        /// The mode defaults to OK. The bool result gives the caller the outcome of the panel.
        /// </summary>
        bool ShowMessagePanel(string title, string message, MeetingMessageViewModel.MeetingMessageMode mode = MeetingMessageViewModel.MeetingMessageMode.OK);

        void DisconnectUIsAndProxyModules();

        /// <summary>
        /// Takes a server name, unlike DisconnectUIsAndProxyModules, which takes no arguments.
        /// </summary>
        void ConnectUIsAndProxyModules(string serverName);

        string GetServerDisplayName(string serverName);

        string GetDatabaseDisplayName();

        #region UI Command Methods

        void ExecuteCreateMeeting(object param);

        void ExecuteJoinMeeting(object param);

        void ExecuteOpenExistingMeeting(object param);
        
        void ExecuteDeleteMeeting(object param);
        
        void ExecuteBackupMeeting(object param);

        void ExecuteRestoreMeeting(object param);
        
        void ExecuteMirrorMeeting(object param);

        void ExecuteSummaryMeeting(object param);

        void ShowLDBMonitor(object param);

        #endregion
    }
}
