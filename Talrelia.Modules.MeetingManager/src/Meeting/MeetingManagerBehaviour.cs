/*
 * The behaviour settings a host program registers as IMeetingManagerBehaviourModifier before the
 * meeting manager module is initialised.
 */
using System;

namespace Talrelia.Modules.Meeting
{
    /// <summary>
    /// Holds settings fixed at construction plus two that can change later:
    /// IsStartupPromptModeCancellable and the silent-mode flag, whose changes are announced through
    /// IsSilentModeChanged.
    /// </summary>
    public class MeetingManagerBehaviour : IMeetingManagerBehaviourModifier
    {
        private bool _isSilentMode;

        public MeetingManagerBehaviour(MeetingManagerMode mode, MeetingManagerStartupModeEnum startupMode, MeetingManagerStartupPromptModeEnum startupPromptMode, SpinnerStyleEnum spinnerStyle, string menuRegion)
        {
            Mode = mode;
            StartupMode = startupMode;
            StartupPromptMode = startupPromptMode;
            SpinnerStyle = spinnerStyle;
            MenuRegion = menuRegion;
            // Not a constructor argument; it starts true and, having a public setter, may be
            // changed afterwards.
            IsStartupPromptModeCancellable = true;
        }

        public MeetingManagerMode Mode { get; private set; }
        public MeetingManagerStartupModeEnum StartupMode { get; private set; }
        public MeetingManagerStartupPromptModeEnum StartupPromptMode { get; private set; }
        public bool IsStartupPromptModeCancellable { get; set; }
        public SpinnerStyleEnum SpinnerStyle { get; private set; }
        public string MenuRegion { get; private set; }

        /// <summary>
        /// The empty delegate means raising the event needs no null check, even with no
        /// subscribers.
        /// </summary>
        public event EventHandler IsSilentModeChanged = delegate { };

        public bool IsSlientMode
        {
            get { return _isSilentMode; }
            set
            {
                // Only a real change raises the event, so setting true twice in a row raises it
                // once.
                if (_isSilentMode != value)
                {
                    _isSilentMode = value;
                    // Raised after the field is updated, so handlers that read IsSlientMode see
                    // the new value.
                    IsSilentModeChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
