/*
 * Supplies read-only settings that tune how the meeting manager behaves. They cover which features
 * are available, whether startup attempts a connection and prompts when it fails, and how the busy
 * spinner is shown. The silent flag is the only writable member, and its changes are announced
 * through an event. MenuRegion names the region used for the manager's menu.
 */
using System;
using System.ComponentModel;

namespace Talrelia.Modules
{
    public interface IMeetingManagerBehaviourModifier
    {
        MeetingManagerMode Mode { get; }
        MeetingManagerStartupModeEnum StartupMode { get; }
        MeetingManagerStartupPromptModeEnum StartupPromptMode { get; }

        /// <summary>
        /// Startup prompt can be cancellable in order to prevent targetting of an automatically discovered server.
        /// Default is true as global usage of this class defaults to a not-targetting mode.
        /// </summary>
        [DefaultValue(true)]
        bool IsStartupPromptModeCancellable { get; }

        SpinnerStyleEnum SpinnerStyle { get; }

        /// <summary>
        /// Listeners subscribe to IsSilentModeChanged to follow changes to IsSlientMode.
        /// </summary>
        bool IsSlientMode { get; set; }
        event EventHandler IsSilentModeChanged;

        string MenuRegion { get; }
    }

    #region MeetingManagerMode

    /// <summary>
    /// JoinOnly limits the manager to joining, while the other two values keep all features.
    /// </summary>
    public enum MeetingManagerMode { FullyFunctional, FullyFunctionalButOnlyOnDemand, JoinOnly };

    #endregion

    #region MeetingManagerStartupModeEnum

    /// <summary>
    /// AttemptConnectionIfLocal restricts the startup connection attempt to a local server.
    /// </summary>
    public enum MeetingManagerStartupModeEnum { AttemptConnection, AttemptConnectionIfLocal, Always = AttemptConnection };

    #endregion

    #region MeetingManagerStartupPromptModeEnum

    /// <summary>
    /// PromptIfNotConnected shows the connection prompt only when startup leaves no connection.
    /// </summary>
    public enum MeetingManagerStartupPromptModeEnum { DontPrompt, PromptIfNotConnected };

    #endregion

    #region SpinnerStyleEnum

    /// <summary>
    /// Chooses between a full-screen spinner and a popup spinner.
    /// </summary>
    public enum SpinnerStyleEnum { FullScreen, Popup };

    #endregion
}
