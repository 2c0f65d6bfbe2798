/*
 * Shows a small WPF window over a PowerPoint slide show that reports the vote state, and turns the
 * presenter's keys and clicks into vote events. Static thread hooks on mouse and keyboard share
 * one set of window handles, `_pptWindows`, and one instance pointer. While one of those windows
 * is in the foreground, the hooks call that instance, which raises the public events and swallows
 * handled input. The instance is built first, `StartHooks` installs the hooks, and `Show` fills
 * the handle set before the window appears. After that, `Update` redraws from each new
 * `VotePromptState`, and `Closedown` empties the shared state so the hooks pass every message on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Interop;
using Talrelia.ViewPoint.Utilities;
using Talrelia.ViewPoint.Data;

namespace Talrelia.ViewPoint
{
    // This class is responsible for displaying the Vote Control GUI element and handling input to it
    // It also handles the mouse hook as part of this.
    public partial class VotePrompt : Window
    {
        #region Public delegates

        public delegate void Handler();

        #endregion

        #region Private Constants

        /// <summary>
        /// Fixed window size, in WPF device-independent units, used when the display type is
        /// VotesCountOnly.
        /// </summary>
        private const double VoteCountOnlyWidth = 30;
        private const double VoteCountOnlyHeight = 20;

        #endregion

        #region public events

        public event Handler ForwardPressed;
        public event Handler BackPressed;
        public event Handler EscapePressed;
        public event Handler DeletePressed;
        public event Handler HelpPressed;

        #endregion

        #region Private members

        /// <summary>
        /// In TrafficLight mode both sides come from the original height times this factor, so a
        /// window 120 high becomes a 30 by 30 square.
        /// </summary>
        private double TrafficLightFactor = 0.25;

        /// <summary>
        /// Progress fill used only in TrafficLight mode; the other modes use the colour the
        /// rectangle had after `InitializeComponent`.
        /// </summary>
        private Brush _trafficLightProgressColour = new SolidColorBrush(new Color() { B = 31, G = 193, R = 148, A = 255 });
        private Thickness _trafficLightBorderThickness = new Thickness(2);

        // Unique keyboard and mouse hook for this instance of the app...
        private static IntPtr _hwndThis = IntPtr.Zero;
        /// <summary>
        /// Handles are held statically because the static hook procedures read them; a newly
        /// constructed instance overwrites them.
        /// </summary>
        private static IntPtr _hwndPPTSlideShow = IntPtr.Zero;
        private static IntPtr _hwndPPTAppWindow = IntPtr.Zero;
        /// <summary>
        /// Handles whose foreground status makes the hooks intercept input. A null set makes both
        /// hooks pass every message on. `Show` creates it, `AddWindowsToList` and
        /// `OnSourceInitialized` add to it, and `Closedown` sets it back to null.
        /// </summary>
        private static HashSet<IntPtr> _pptWindows = null;

        /// <summary>
        /// Hook handle returned by `SetWindowsHookEx`; it is passed to `CallNextHookEx` and later
        /// to `UnhookWindowsHookEx`.
        /// </summary>
        private static int _nextMouseHook = 0;
        /// <summary>
        /// The delegate is kept in a static field so the garbage collector cannot collect it while
        /// native code still calls through it.
        /// </summary>
        private static NativeMethods.HookProc _mouseHookProcedure;

        private static int _nextKeyboardHook = 0;
        private static NativeMethods.HookProc _keyboardHookProcedure;

        /// <summary>
        /// The most recently constructed instance; both static hook procedures forward input to it.
        /// </summary>
        private static VotePrompt _thisVotePrompt = null;

        /// <summary>
        /// Latest snapshot; every label, colour and width calculation reads it, and `Update`
        /// replaces it whole.
        /// </summary>
        private VotePromptState _state;

        /// <summary>
        /// Read after `InitializeComponent`, so these hold the sizes set in the window markup;
        /// Normal mode restores them.
        /// </summary>
        private double _originalHeight;
        private double _originalWidth;
        private Brush _originalColour;

        #endregion

        #region Hook handlers

        /// <summary>
        /// Mouse hook callback. A negative code goes straight to the next hook, as the hook
        /// contract requires. While a tracked window is in the foreground, every mouse message is
        /// swallowed by returning 1, and only a left button press raises a forward step. On an
        /// exception it logs and returns 0 without calling the next hook.
        /// </summary>
        private static int MouseHookProcedure(int code, IntPtr param, IntPtr parameters)
        {
            try
            {
                if ((code >= 0) && (_pptWindows != null))
                {
                    IntPtr foregroundWindow = NativeMethods.GetForegroundWindow();
                    if (_pptWindows.Contains(foregroundWindow))
                    {
                        // For a `WH_MOUSE` hook, `param` carries the mouse message identifier.
                        if ((int)param == NativeMethods.WM_LBUTTONDOWN)
                        {
                            _thisVotePrompt.MouseLButtonDown();
                        }
                        // Swallow mouse message
                        return 1;
                    }
                }
                return NativeMethods.CallNextHookEx(_nextMouseHook, code, param, parameters);
            }
            catch (System.Exception e)
            {
                Tools.LogException(e, "VotePrompt.MouseHookProcedure");
                return 0;
            }
        }

        /// <summary>
        /// Keyboard hook callback: `param` is the virtual-key code and `parameters` holds the
        /// keystroke flags. A message is swallowed only when `KeyPressed` reports it handled; every
        /// other message reaches the next hook.
        /// </summary>
        private static int KeyboardHookProcedure(int code, IntPtr param, IntPtr parameters)
        {
            try
            {
                if ((code >= 0) && (_pptWindows != null))
                {
                    // Bit 31 stays clear on auto-repeat as well, so holding a key fires its event
                    // repeatedly.
                    if ((parameters.ToInt64() & 0x80000000) == 0) //key was not released
                    {
                        IntPtr foregroundWindow = NativeMethods.GetForegroundWindow();
                        if (_pptWindows.Contains(foregroundWindow))
                        {
                            bool handled = false;
                            // Only codes below 255 are converted to `Keys`; larger values are
                            // never handled and go on to the next hook.
                            if (param.ToInt32() < 255)
                            {
                                _thisVotePrompt.KeyPressed((System.Windows.Forms.Keys)param.ToInt32(), parameters, ref handled);
                            }

                            // Swallow key message if we handled it
                            if (handled)
                            {
                                return 1;
                            }
                            else
                            {
                                return NativeMethods.CallNextHookEx(_nextKeyboardHook, code, param, parameters);
                            }
                        }
                    }
                }
                return NativeMethods.CallNextHookEx(_nextKeyboardHook, code, param, parameters);
            }
            catch (System.Exception e)
            {
                Tools.LogException(e, "VotePrompt.KeyboardHookProcedure");
                return 0;
            }
        }

        #endregion

        #region public methods
        /// <summary>
        /// The two ints are window handles from PowerPoint. Storing them in static fields makes
        /// this instance the target of the hooks, replacing any earlier one.
        /// </summary>
        public VotePrompt(int slideShowWindowHWND, int powerPointFrameWindowHwnd)
        {
            _thisVotePrompt = this;

            _hwndPPTSlideShow = (IntPtr)slideShowWindowHWND;
            _hwndPPTAppWindow = (IntPtr)powerPointFrameWindowHwnd;

            if (_hwndPPTSlideShow == IntPtr.Zero)
            {
                // PowerPoint could not give us its window handle -- use a Windows hack to obey topmost windows..
                this.Topmost = true;
                this.Focus();
            }
            else
            {
                // We have a valid PowerPoint window handle.  Use that to manage z-order
                System.Windows.Interop.WindowInteropHelper h = new System.Windows.Interop.WindowInteropHelper(this);
                // An owned window always stays above its owner, so the prompt remains visible over
                // the slide show without being topmost.
                h.Owner = _hwndPPTSlideShow;
            }

            _state = new VotePromptState();
            _state.VoteState = VoteState.Inactive;

            // The original size and fill must be read after this call, because the named elements
            // and markup values exist only once it has run.
            InitializeComponent();

            _originalHeight = this.Height;
            _originalWidth = this.Width;

            _originalColour = rectangle.Fill;
        }

        /// <summary>
        /// Installs thread hooks on the calling thread (a zero module handle with the current
        /// thread id). The procedures act only once `Show` has created `_pptWindows`. Calling this
        /// twice overwrites the stored handles of the first pair.
        /// </summary>
        public static void StartHooks()
        {
            // these process ids work for PowerPoint 2003, 2007 and 2010

            _mouseHookProcedure = new NativeMethods.HookProc(VotePrompt.MouseHookProcedure);
            _nextMouseHook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_MOUSE,
                                                     _mouseHookProcedure,
                                                     IntPtr.Zero,
                                                     AppDomain.GetCurrentThreadId());

            _keyboardHookProcedure = new NativeMethods.HookProc(VotePrompt.KeyboardHookProcedure);
            _nextKeyboardHook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_KEYBOARD,
                                                    _keyboardHookProcedure,
                                                    IntPtr.Zero,
                                                    AppDomain.GetCurrentThreadId());
        }

        /// <summary>
        /// Removes both hooks using the handles saved by `StartHooks`; `Closedown` alone leaves
        /// them installed, only passing messages through.
        /// </summary>
        public static void StopHooks()
        {
            NativeMethods.UnhookWindowsHookEx(_nextMouseHook);
            NativeMethods.UnhookWindowsHookEx(_nextKeyboardHook);
        }

        /// <summary>
        /// Hides `Window.Show`. The order matters: it builds the handle set, then sizes and
        /// positions the window, and only then calls `base.Show`. During that call
        /// `OnSourceInitialized` adds the prompt's own handle to the set created here.
        /// </summary>
        public void Show()
        {
            _pptWindows = new HashSet<IntPtr>();
            _pptWindows.Add(_hwndPPTSlideShow); //Track this externally - calculator might show over this, and we don't want to steal slide shw keystrokes
            _pptWindows.Add(_hwndPPTAppWindow); //Not actually needed, the ppt app window is the parent of the slide show window

            // Adds every top-level window of these classes that exists at this moment; windows
            // created later are not tracked.
            AddWindowsToList("screenClass", "PP12FrameClass", "PPTFrameClass");

            VoteControlOptions opts = PreferenceOptions.Instance.VoteControlOpts;

            // The window is still shown even when the options say it is not visible, so its handle
            // joins the set and the hooks keep working.
            if (!opts.Visible)
            {
                // Become diminutive and non-visible...
                Height = 0.01;
                Width = 0.01;
            }
            else
            {
                switch (opts.DisplayType)
                {
                    case VoteControlOptions.ControllerDisplayType.Normal:
                        Height = _originalHeight;
                        Width = _originalWidth;
                        break;
                    case VoteControlOptions.ControllerDisplayType.TrafficLight:
                        Height = _originalHeight * this.TrafficLightFactor;
                        Width = _originalHeight * this.TrafficLightFactor;
                        break;
                    case VoteControlOptions.ControllerDisplayType.VotesCountOnly:
                        Height = VoteCountOnlyHeight;
                        Width = VoteCountOnlyWidth;
                        break;
                }
            }

            // Figure out where to position the vote prompt
            System.Windows.Forms.Screen s = null;
            if (opts.DeviceName != null)
            {
                // A saved device name that matches no connected screen yields null and falls back
                // to the slide show's monitor.
                s = System.Windows.Forms.Screen.AllScreens.Where(screen => screen.DeviceName == opts.DeviceName).FirstOrDefault();
            }

            if (s == null)
            {
                // We were configured to display on an unknown screen, or no screen was saved in the user's preferences
                // in which case we display on the same monitor on which the slide show is being displayed

                NativeMethods.RECT r = new NativeMethods.RECT();
                if (((_hwndPPTSlideShow != IntPtr.Zero) && NativeMethods.GetWindowRect(_hwndPPTSlideShow, ref r)))
                {
                    // The same value goes in as origin and edge. For example, a slide show from 0
                    // to 1080 with a prompt 40 high in a bottom position gives a top of 0 + (1080
                    // - 0 - 40) = 1040.
                    this.Top = GetRelativeTop(r.Top, r.Top, r.Bottom, this.Height, opts.Position);
                    this.Left = GetRelativeLeft(r.Left, r.Left, r.Right, this.Width, opts.Position);
                }
                else
                {
                    // Just position top-left of primary display...
                    this.Top = 0;
                    this.Left = 0;
                }
            }
            else
            {
                // Move the vote prompt to respect user's defined display and position preferences
                // Top left relative to top left of the windows desktop
                this.Top = GetRelativeTop(s.Bounds.Top, s.Bounds.Top, s.Bounds.Bottom, this.Height, opts.Position);
                // Screen bounds are in desktop coordinates, so a second monitor starting at x =
                // 1920 places a top-left prompt at Left 1920.
                this.Left = GetRelativeLeft(s.Bounds.Left, s.Bounds.Left, s.Bounds.Right, this.Width, opts.Position);
            }

            base.Show();
        }

        public void Update(VotePromptState state)
        {
            // Display options are read again on every call, so a changed preference takes effect
            // on the next update.
            _state = state;

            VoteControlOptions opts = PreferenceOptions.Instance.VoteControlOpts;

            grid.Background = new SolidColorBrush(GetBackgroundColour());
            rectangle.Fill = GetRectangleColour(opts);

            switch (opts.DisplayType)
            {
                case VoteControlOptions.ControllerDisplayType.Normal:
                    {
                        // The progress width depends on `grid.ActualWidth`, which stays zero until
                        // the window has been laid out.
                        rectangle.Width = GetRectangleWidth();
                        labelText.Text = GetStandardLabel();

                        this.warningIcon.Visibility = this.GetWarningIconVisibility();

                        break;
                    }
                case VoteControlOptions.ControllerDisplayType.TrafficLight:
                    {
                        rectangle.Width = GetRectangleWidth();

                        this.promptBorder.BorderThickness = _trafficLightBorderThickness;
                        // The label is blanked and the warning icon hidden, so TrafficLight mode
                        // shows colour and progress only.
                        this.labelText.Text = string.Empty;

                        this.warningIcon.Visibility = Visibility.Hidden;

                        break;
                    }
                case VoteControlOptions.ControllerDisplayType.VotesCountOnly:
                    {
                        rectangle.Width = GetRectangleWidth();

                        labelText.Text = GetVotesOnlyLabel();

                        this.warningIcon.Visibility = this.GetWarningIconVisibility();

                        break;
                    }
            }
        }

        /// <summary>
        /// Clearing the handle set makes both hooks pass every message on at once. The hooks
        /// themselves stay installed until `StopHooks` is called.
        /// </summary>
        public void Closedown()
        {
            // Ensure we no longer intercept mouse or keyboard events
            _pptWindows = null;
            _hwndPPTSlideShow = IntPtr.Zero;
            _hwndPPTAppWindow = IntPtr.Zero;
            _hwndThis = IntPtr.Zero;

            // Close down the window
            Close();

            // This log message is in fact useful - it allows us to see exactly when this control went away
            Talrelia.Diagnostics.Log.Info("Closed vote prompt");
        }
        #endregion

        #region Overrides

        /// <summary>
        /// The native handle first exists here, during `base.Show`, so the prompt's own window
        /// joins the set `Show` created just before. A failure is logged, and the base call still
        /// runs.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                // Get the HWND
                WindowInteropHelper h = new WindowInteropHelper(this);
                _hwndThis = h.Handle;
                _pptWindows.Add(_hwndThis);
            }
            catch (System.Exception ex)
            {
                Tools.LogException(ex, "VotePrompt.OnSourceInitialized");
            }

            base.OnSourceInitialized(e);
        }
        #endregion

        #region Visual updates
        /// <summary>
        /// Label for Normal mode. Waiting and Polling compute their text, the other states map to
        /// fixed resources, and Inactive or any unlisted state gives an empty label.
        /// </summary>
        private string GetStandardLabel()
        {
            switch (_state.VoteState)
            {
                case VoteState.Waiting:
                    return GetWaitingLabel();
                case VoteState.Opening:
                    return Talrelia.ViewPoint.Properties.Resources.Opening;
                case VoteState.Polling:
                    return GetVotesCountedString();
                case VoteState.Saving:
                    return Talrelia.ViewPoint.Properties.Resources.Saving;
                case VoteState.Cancelling:
                    return Talrelia.ViewPoint.Properties.Resources.Cancelling;
                case VoteState.Failing:
                    // When no failure text was supplied, whether null, empty or only whitespace,
                    // the NotLicensedTextController resource is shown.
                    if (string.IsNullOrWhiteSpace(_state.VoteFailingText))
                    {
                        return Talrelia.ViewPoint.Properties.Resources.NotLicensedTextController;
                    }
                    else
                    {
                        return _state.VoteFailingText;
                    }
                case VoteState.Invalid:
                    return Talrelia.ViewPoint.Properties.Resources.SlideReferencesAreMissing;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// In VotesCountOnly mode only Polling produces text, namely the bare number of responses;
        /// every other state leaves the label empty.
        /// </summary>
        private string GetVotesOnlyLabel()
        {
            switch (_state.VoteState)
            {
                case VoteState.Waiting:
                case VoteState.Opening:
                case VoteState.Saving:
                case VoteState.Cancelling:
                case VoteState.Failing:
                case VoteState.Invalid:
                    {
                        return string.Empty;
                    }
                case VoteState.Polling:
                    {
                        return GetVotesOnlyVotesCountedString();
                    }
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Red marks Failing, Invalid, and Polling with zero access points outside simulation. Blue
        /// covers Inactive, Opening, Saving and normal polling; Waiting depends on readiness, and
        /// anything else is gray.
        /// </summary>
        private System.Windows.Media.Color GetBackgroundColour()
        {
            switch (_state.VoteState)
            {
                case VoteState.Waiting:
                    return GetWaitingColour();
                case VoteState.Failing:
                case VoteState.Invalid:
                    return System.Windows.Media.Colors.Red;
                case VoteState.Inactive:
                case VoteState.Opening:
                case VoteState.Saving:
                    return System.Windows.Media.Colors.Blue;
                case VoteState.Polling:
                    // Go red if no APs...
                    if ((_state.NumAPsNow == 0) && (!_state.IsSimulated))
                    {
                        return System.Windows.Media.Colors.Red;
                    }
                    else
                    {
                        return System.Windows.Media.Colors.Blue;
                    }
                default:
                    return System.Windows.Media.Colors.Gray;
            }
        }

        /// <summary>
        /// Orange only when the question type is supported, the slide has no data yet, and at least
        /// one access point exists or the vote is simulated; every other case is red.
        /// </summary>
        private System.Windows.Media.Color GetWaitingColour()
        {
            // Determine colour to reflect status
            if (_state.IsQuestionTypeSupported && !_state.IsSlideAlreadyPopulated)
            {
                if (_state.NumAPsNow > 0 || _state.IsSimulated)
                {
                    return System.Windows.Media.Colors.Orange;
                }
            }

            // Other cases...
            return System.Windows.Media.Colors.Red;
        }

        /// <summary>
        /// Checks run in a fixed order: an unsupported type first, then existing data, then missing
        /// access points. This order lets a populated slide show DataPresent even with no access
        /// points.
        /// </summary>
        private string GetWaitingLabel()
        {
            if (_state.IsQuestionTypeSupported)
            {
                if (_state.IsSlideAlreadyPopulated)
                {
                    return Talrelia.ViewPoint.Properties.Resources.DataPresent;
                }
                else if (_state.NumAPsNow == 0 && !_state.IsSimulated)
                {
                    return Talrelia.ViewPoint.Properties.Resources.NoAccessPoints;
                }
                else
                {
                    // Only a fully ready slide reaches this switch; slide types other than the two
                    // named ones get the analysis label.
                    switch (_state.SlideType)
                    {
                        case ViewPointAddInConstants.SlideType.PollOrMultichoice:
                            {
                                return Talrelia.ViewPoint.Properties.Resources.Ready;
                            }
                        case ViewPointAddInConstants.SlideType.NumericEntry:
                            {
                                return Talrelia.ViewPoint.Properties.Resources.PressEnterToRevealScores;
                            }
                        default:
                            {
                                return Talrelia.ViewPoint.Properties.Resources.RevealAnalysisResults;
                            }
                    }
                }
            }
            else
            {
                return Talrelia.ViewPoint.Properties.Resources.SkipUnsupportedSlide;
            }
        }

        /// <summary>
        /// Bar width is the fraction of known handsets that responded times the grid width. For
        /// example, 15 of 60 handsets on a 200-wide grid gives 50. Any state other than Polling, or
        /// zero known handsets, gives 0.
        /// </summary>
        private double GetRectangleWidth()
        {
            double width = 0;
            if (_state.VoteState == VoteState.Polling)
            {
                // Having fewer access points now than when the vote began hides the bar; the same
                // comparison makes `GetWarningIconVisibility` show the icon.
                if (_state.NumAPsNow >= _state.NumAPsWhenVoteStarted)
                {
                    if (_state.NumKnownHandsets > 0)
                    {
                        // The uint count times the double width is computed in double, so the
                        // result is not truncated to a whole number.
                        width = _state.NumRespondedHandsets * grid.ActualWidth / _state.NumKnownHandsets;
                    }
                }
                else
                {
                    // Not enough APs for display, so don't draw any progress bar
                    width = 0;
                }
            }

            return width;
        }

        private Brush GetRectangleColour(VoteControlOptions opts)
        {
            // Display types not listed below keep the original fill.
            Brush colour = _originalColour;

            switch (opts.DisplayType)
            {
                case VoteControlOptions.ControllerDisplayType.Normal:
                    {
                        colour = _originalColour;
                        break;
                    }
                case VoteControlOptions.ControllerDisplayType.TrafficLight:
                    {
                        colour = _trafficLightProgressColour;
                        break;
                    }
                case VoteControlOptions.ControllerDisplayType.VotesCountOnly:
                    {
                        colour = _originalColour;
                        break;
                    }
            }

            return colour;
        }

        private string GetVotesCountedString()
        {
            if ((_state.NumAPsNow == 0) && (!_state.IsSimulated))
            {
                return Talrelia.ViewPoint.Properties.Resources.NoAccessPoints;
            }
            else
            {
                // The resource is formatted with the responded count and the known count, for
                // example 12 and 40, and the simulated variant is chosen when `IsSimulated` is
                // set.
                return string.Format(_state.IsSimulated ? Talrelia.ViewPoint.Properties.Resources.SimulatedVotesCounted : Talrelia.ViewPoint.Properties.Resources.VotesCounted,
                    _state.NumRespondedHandsets,
                    _state.NumKnownHandsets);
            }
        }

        private string GetVotesOnlyVotesCountedString()
        {
            if ((_state.NumAPsNow == 0) && (!_state.IsSimulated))
            {
                // With no access points outside simulation, VotesCountOnly shows nothing, where
                // Normal mode would show NoAccessPoints.
                return string.Empty;
            }
            else
            {
                return _state.NumRespondedHandsets.ToString();
            }
        }

        private Visibility GetWarningIconVisibility()
        {
            // Both counts are uint, so the icon appears only when access points have dropped below
            // the count recorded at the start of the vote.
            return _state.NumAPsNow < _state.NumAPsWhenVoteStarted ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Private methods

        // InstanceHandler method...
        private void MouseLButtonDown()
        {
            // Called by the mouse hook for each left button press on a tracked window.
            ForwardPressed();
        }

        private void KeyPressed(System.Windows.Forms.Keys k, IntPtr parameters, ref bool handled)
        {
            // Bit 29 of the keystroke flags is the context code, which is set while Alt is held,
            // so Alt combinations are never handled here and pass to PowerPoint.
            if ((parameters.ToInt32() & 0x20000000) == 0)
            {
                switch (k)
                {
                    // These keys do not set `handled`, so they go on to the next hook and
                    // PowerPoint.
                    case System.Windows.Forms.Keys.IMEConvert:
                    case System.Windows.Forms.Keys.IMENonconvert:
                    case System.Windows.Forms.Keys.IMEAccept:
                    case System.Windows.Forms.Keys.IMEModeChange:
                    case System.Windows.Forms.Keys.Home:
                    case System.Windows.Forms.Keys.End:
                        {
                            // Ignore these
                            break;
                        }

                    // Speaker-note control
                    case System.Windows.Forms.Keys.Down:
                    // `handled` is set only when a subscriber exists, so a key with no listener is
                    // not swallowed.
                    case System.Windows.Forms.Keys.Right:
                    case System.Windows.Forms.Keys.A:
                    case System.Windows.Forms.Keys.N:
                    case System.Windows.Forms.Keys.Space:
                    case System.Windows.Forms.Keys.Next:
                        {
                            if (ForwardPressed != null)
                            {
                                ForwardPressed();
                                handled = true;
                            }

                            break;
                        }

                    case System.Windows.Forms.Keys.Left:
                    case System.Windows.Forms.Keys.Up:
                    case System.Windows.Forms.Keys.P:
                    case System.Windows.Forms.Keys.Prior:
                        {
                            if (BackPressed != null)
                            {
                                BackPressed();
                                handled = true;
                            }
                            break;
                        }
                    case System.Windows.Forms.Keys.Escape:
                        {
                            // Cancel button execution
                            if (EscapePressed != null)
                            {
                                EscapePressed();
                                handled = true;
                            }
                            break;
                        }
                    // Enter raises the same event as the forward keys above.
                    case System.Windows.Forms.Keys.Return:
                        {
                            // Enter
                            if (ForwardPressed != null)
                            {
                                ForwardPressed();
                                handled = true;
                            }
                            break;
                        }
                    case System.Windows.Forms.Keys.Delete:
                    // Both Delete and Backspace raise `DeletePressed`.
                    case System.Windows.Forms.Keys.Back:
                        {
                            if (DeletePressed != null)
                            {
                                DeletePressed();
                                handled = true;
                            }
                            break;
                        }
                    case System.Windows.Forms.Keys.F1:
                        {
                            if (HelpPressed != null)
                            {
                                HelpPressed();
                                handled = true;
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// For each class name, `FindWindowEx` with a zero parent searches top-level windows,
        /// starting after the previous match. Feeding each result back in walks through every
        /// window of that class until it returns zero.
        /// </summary>
        private void AddWindowsToList(params string[] windowClasses)
        {
            foreach (string c in windowClasses)
            {
                IntPtr hwnd = IntPtr.Zero;
                do
                {
                    hwnd = NativeMethods.FindWindowEx(IntPtr.Zero, hwnd, c, null);

                    if (hwnd != IntPtr.Zero)
                    {
                        _pptWindows.Add(hwnd);
                    }
                }
                while (hwnd != IntPtr.Zero);
            }
        }

        /// <summary>
        /// Both callers pass the same value as origin and left edge, so the result is that edge
        /// plus an offset. For example, with left 1920, right 3840 and width 300, a center position
        /// gives 1920 + 810 = 2730 and a right position gives 3540. An unlisted position returns
        /// the origin.
        /// </summary>
        private double GetRelativeLeft(double sizingOrigin, double left, double right, double controlWidth, VoteControlOptions.ControllerPosition position)
        {
            double result = sizingOrigin;

            switch (position)
            {
                case VoteControlOptions.ControllerPosition.TopLeft:
                case VoteControlOptions.ControllerPosition.BottomLeft:
                    result = sizingOrigin;
                    break;
                case VoteControlOptions.ControllerPosition.TopCenter:
                case VoteControlOptions.ControllerPosition.BottomCenter:
                    result = sizingOrigin + ((right - left - controlWidth) * 0.5);
                    break;
                case VoteControlOptions.ControllerPosition.TopRight:
                case VoteControlOptions.ControllerPosition.BottomRight:
                    result = sizingOrigin + (right - left - controlWidth);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Top positions return the origin; bottom positions add the free space, for example 0 +
        /// (1080 - 0 - 40) = 1040. An unlisted position returns the origin.
        /// </summary>
        private double GetRelativeTop(double sizingOrigin, double top, double bottom, double controlHeight, VoteControlOptions.ControllerPosition position)
        {
            double result = sizingOrigin;

            switch (position)
            {
                case VoteControlOptions.ControllerPosition.TopLeft:
                case VoteControlOptions.ControllerPosition.TopCenter:
                case VoteControlOptions.ControllerPosition.TopRight:
                    result = sizingOrigin;
                    break;
                case VoteControlOptions.ControllerPosition.BottomLeft:
                case VoteControlOptions.ControllerPosition.BottomCenter:
                case VoteControlOptions.ControllerPosition.BottomRight:
                    result = sizingOrigin + (bottom - top - controlHeight);
                    break;
            }

            return result;
        }
        #endregion
    }
}
