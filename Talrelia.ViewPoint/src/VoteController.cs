/*
 * Runs one voting round per slide. Activate shows a VotePrompt and submits the slide's question to
 * the active service adapter on a background task. From there a VotePromptState moves through
 * Waiting, Opening, Polling, Saving, Cancelling, Failing, Invalid and Inactive as the prompt's
 * keys are pressed and the adapter raises events. Key handlers call OpenVote, CloseVote or
 * CancelVote, which send a request and return the next state; the adapter later confirms through
 * VoteOpened, VoteClosed, VoteCancelled, VoteFailed and VoteResponseReceived, whose handlers
 * mostly queue their prompt changes onto the WPF dispatcher. Responses sit in a dictionary guarded
 * by _lockObject, and UpdateVotePrompt is the one place that pushes state to the window and tears
 * the window down once the state is Inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using APIInterfaces;
using Talrelia.Diagnostics;
using Talrelia.ViewPoint.Data;
using Talrelia.ViewPoint.DataServiceInterface;
using Talrelia.ViewPoint.Utilities;
using Microsoft.Practices.Unity;
using CountdownOptions = Talrelia.ViewPoint.Data.CountdownOptions;

namespace Talrelia.ViewPoint
{
    public class VoteController : IDisposable
    {
        //=======================================================================================
        #region Attributes

        private VotePrompt _votePrompt;
        /// <summary>
        /// Current prompt state, or null while no prompt is open; UpdateVotePrompt nulls it on
        /// Inactive, and the service callbacks and the countdown tick check for null before using
        /// it.
        /// </summary>
        private VotePromptState _votePromptState;
        /// <summary>
        /// Set by Activate; when non-null, serviceInterface_VoteOpened starts a countdown of Length
        /// seconds, and UpdateVotePrompt passes these options to the automator.
        /// </summary>
        private CountdownOptions _countdownOptions;
        /// <summary>
        /// Created anew for each opened vote and nulled by Reset, so the "is DispatcherTimer" tests
        /// elsewhere also serve as null checks.
        /// </summary>
        private DispatcherTimer _countdownTimer;
        /// <summary>
        /// Seconds left in the countdown, decremented once per tick.
        /// </summary>
        private int _countdownTime;

        /// <summary>
        /// Keyed by the smartcard UID as a string when it is non-zero, otherwise by the handset
        /// UID, so a later response under the same key replaces the earlier one rather than adding
        /// a count.
        /// </summary>
        private readonly Dictionary<string, Response> _responses = new Dictionary<string, Response>();
        /// <summary>
        /// Re-entrancy guard for the key handlers: a key press that arrives while another handler
        /// is still running returns without changing state.
        /// </summary>
        private bool _busy;

        /// <summary>
        /// Both adapters stay subscribed for the controller's lifetime; only one of them is the
        /// active adapter at a time.
        /// </summary>
        private readonly LiveServiceDataAdapter _realServiceInterface;
        private readonly SimulatedServiceDataAdapter _simulatedServiceInterface;
        /// <summary>
        /// Backing field for ServiceInterfaceMode; changing it does not by itself change
        /// _activeServiceInterface.
        /// </summary>
        private ServiceMode _serviceInterfaceMode;
        /// <summary>
        /// Dispatcher of the thread that builds the controller, used by the two status handlers;
        /// the vote callbacks use Application.Current.Dispatcher instead.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Adapter the current round talks to. It is fixed when InitialisePoll runs, so reads of
        /// ServiceInterface in between do not switch rounds in flight.
        /// </summary>
        private IServiceDataAdapter _activeServiceInterface;
        private ServiceStatusMonitor _serviceStatusMonitor;

        /// <summary>
        /// Signalled once the background PrepareVote call has finished or thrown; OpenVote waits on
        /// it so a vote is never requested before the question has been handed over.
        /// </summary>
        private readonly ManualResetEvent _awaitingQuestion = new ManualResetEvent(false);


        /// <summary>
        /// Decided once in the constructor; when true, every UpdateVotePrompt also forwards the
        /// state to VoteControllerAutomator.SendKeys.
        /// </summary>
        private readonly bool _isVoteControllerAutomated;

        #endregion

        //=======================================================================================
        #region Callbacks

        // Callbacks provided by the App
        public delegate void VoteOpeningHandler();
        /// <summary>
        /// Raised directly on the thread that delivered the adapter's VoteOpened, not through the
        /// dispatcher, and only while a prompt is open.
        /// </summary>
        public event VoteOpeningHandler VoteOpeningCallback;

        public delegate void VoteCancelledHandler();
        /// <summary>
        /// Raised directly by serviceInterface_VoteCancelled, before the queued clearing of
        /// responses and the return to Waiting have run.
        /// </summary>
        public event VoteCancelledHandler VoteCancelledCallback;

        public delegate void VoteClosedHandler();
        /// <summary>
        /// Raised by serviceInterface_VoteClosed before any check of the prompt state, so it fires
        /// even when the close is logged as unexpected.
        /// </summary>
        public event VoteClosedHandler VoteClosedCallback;

        public delegate void VoteResponsesReadyHandler(List<Response> resp);
        /// <summary>
        /// Receives a fresh copy of the stored responses on the dispatcher, and only when the
        /// prompt was open and not Inactive at the moment the close arrived.
        /// </summary>
        public event VoteResponsesReadyHandler VoteResponsesReadyCallback;

        public delegate void CountdownTickHandler(int remainingTime);
        /// <summary>
        /// Gets the remaining seconds after each decrement; with a positive Length the last value
        /// passed is 0, on the tick that closes the vote.
        /// </summary>
        public event CountdownTickHandler CountdownTickCallback;

        public delegate void DeleteDataHandler();
        /// <summary>
        /// Invoked by Back or Escape in Waiting when the slide had no prior data, and by Delete in
        /// Waiting when it had.
        /// </summary>
        public event DeleteDataHandler DeleteDataCallback;

        public delegate void UpdateNonPolledSlideHandler();
        /// <summary>
        /// Invoked on the dispatcher when Forward is pressed in Waiting on a slide type other than
        /// PollOrMultichoice.
        /// </summary>
        public event UpdateNonPolledSlideHandler UpdateNonPolledSlideCallback;

        #endregion

        //=======================================================================================
        #region Constructors

        public VoteController(IUnityContainer container)
        {
            // The live and simulated adapters are wired to the same handlers, so the controller
            // reacts the same way to either; only the live one also reports ServiceStatusChanged.
            _realServiceInterface = container.Resolve<LiveServiceDataAdapter>();
            _realServiceInterface.VoteCancelled += serviceInterface_VoteCancelled;
            _realServiceInterface.VoteClosed += serviceInterface_VoteClosed;
            _realServiceInterface.VoteOpened += serviceInterface_VoteOpened;
            _realServiceInterface.VoteFailed += serviceInterface_VoteFailed;
            _realServiceInterface.VoteResponseReceived += serviceInterface_VoteResponseReceived;
            _realServiceInterface.ServiceStatusChanged += serviceInterface_ServiceStatusChanged;

            _simulatedServiceInterface = new SimulatedServiceDataAdapter();
            _simulatedServiceInterface.VoteCancelled += serviceInterface_VoteCancelled;
            _simulatedServiceInterface.VoteClosed += serviceInterface_VoteClosed;
            _simulatedServiceInterface.VoteOpened += serviceInterface_VoteOpened;
            _simulatedServiceInterface.VoteFailed += serviceInterface_VoteFailed;
            _simulatedServiceInterface.VoteResponseReceived += serviceInterface_VoteResponseReceived;

            // Starts on the simulated adapter; the mode flips to Live only when the live adapter
            // reports a status change, and the active adapter follows at the next InitialisePoll.
            _activeServiceInterface = _simulatedServiceInterface;
            ServiceInterfaceMode = ServiceMode.Simulated;

            // The monitor's only effect here is to move a Failing prompt back to Waiting when the
            // overall status returns to OK.
            _serviceStatusMonitor = container.Resolve<ServiceStatusMonitor>();
            _serviceStatusMonitor.ServiceStatusChangedEvent += _serviceStatusMonitor_ServiceStatusChanged;

            // Paired with StopHooks in Dispose; the controller must be disposed to undo it.
            VotePrompt.StartHooks();

            _isVoteControllerAutomated = VoteControllerAutomator.Activate();
        }

        #endregion

        //=======================================================================================
        #region Interface

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Switches between live and simulated handsets
        /// </summary>
        public enum ServiceMode { Live, Simulated };
        /// <summary>
        /// Setting this only affects which adapter the next InitialisePoll captures; a round
        /// already running keeps its adapter.
        /// </summary>
        public ServiceMode ServiceInterfaceMode
        {
            get { return _serviceInterfaceMode; }
            set
            {
                _serviceInterfaceMode = value;
            }
        }
               
        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Returns the currently active service mode
        /// </summary>
        public IServiceDataAdapter ServiceInterface
        {
            get
            {
                // Each read in simulated mode copies the preferred number of simulated handsets
                // into the adapter first, so a preference change takes effect on the next read.
                switch (ServiceInterfaceMode)
                {
                    case ServiceMode.Live:
                        return _realServiceInterface;
                    case ServiceMode.Simulated:
                        _simulatedServiceInterface.NumKnownHandsets = (uint)PreferenceOptions.Instance.NumberSimulatedHandsets;
                        return _simulatedServiceInterface;
                    default:
                        return null;
                }
            }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Thread safe list of ALL responses received for a poll - both VALID and INVALID.  
        /// </summary>
        public List<Response> Responses
        {
            // The copy is taken under the lock, so callers can enumerate it while dispatcher
            // callbacks keep adding responses.
            get 
            { 
                lock(_lockObject)
                    return _responses.Values.ToList(); 
            }
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Used to perform thread locking 
        /// </summary>
        private object _lockObject = new object(); 

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Tells the vote controller that a new poll round is required (from GlobalState)
        /// </summary>
        public void InitialisePoll()
        {
            // Captures the adapter for the whole round; FinalisePoll and every vote request until
            // the next InitialisePoll go to this same instance.
            _activeServiceInterface = ServiceInterface;
            _activeServiceInterface.OpenPollRound();
        }

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Terminates the current poll round (from GlobalState)
        /// </summary>
        public void FinalisePoll()
        {
            // Closes on the adapter InitialisePoll captured, or on the simulated adapter set in
            // the constructor if no round was ever initialised.
            _activeServiceInterface.ClosePollRound();
        }

        //---------------------------------------------------------------------------------------
        public void Reset()
        {
            // Stops and drops any countdown and clears stored responses; the prompt window and its
            // state are left as they are.
            if (_countdownTimer != null)
                _countdownTimer.Stop();
            _countdownTimer = null;
            _countdownTime = 0;

            lock (_lockObject)
            {
                _responses.Clear();
            }
        }

        #endregion

        //=======================================================================================
        #region UI Code

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Show prompts to confirm stopping a vote. 
        /// </summary>
        public void Activate(
            ViewPointAddInConstants.SlideType slideType, 
            bool slideHasData, 
            bool slideValid,
            Question q, 
            CountdownOptions countdownOptions,
            int slideShowWindowHWND,
            int pptFrameWindowHwnd)
        {
            // Kept for the round so the countdown started later by serviceInterface_VoteOpened,
            // and the automator, use these options.
            _countdownOptions = countdownOptions;
            ShowVotePrompt(slideType, slideHasData, slideValid, q, slideShowWindowHWND, pptFrameWindowHwnd);
        }
        
        //---------------------------------------------------------------------------------------
        private void ShowVotePrompt(
            ViewPointAddInConstants.SlideType slideType, bool slideHasData, bool slideValid, 
            Question q, 
            int slideShowWindowHWND,
            int pptFrameWindowHwnd)
        {
            Log.Info("Showing vote prompt for slide type " + slideType + "slide valid " + slideValid + " Question: " + (q== null ?"" : q.Text));

            // Must run before the new state is built, because it reads and closes the previous
            // prompt; a vote still Opening or Polling is first cancelled on the adapter.
            EnsurePreviousVoteIsClosed();

            // Open the prompt and await commands
            _awaitingQuestion.Reset();
            
            // The question is submitted off the UI thread while the prompt appears. The event is
            // set on success and on exception alike, and also when q is null, so OpenVote's wait
            // ends once the task has run.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Log.Verbose("Submitting question...");
                    if (q != null)
                        _activeServiceInterface.PrepareVote(q);
                    Log.Verbose("submitted.");
                    _awaitingQuestion.Set();
                }
                catch (Exception e)
                {
                    Log.Error("ERROR: FAILED TO SUBMIT QUESTION : " + e);
                    _awaitingQuestion.Set();
                }
            });

            // An invalid slide starts in Invalid, where Forward, Back and Escape only close the
            // prompt. NumAPsNow is read now because OpenVote refuses a live vote when it is zero.
            _votePromptState = new VotePromptState
            {
                VoteState = slideValid ? VoteState.Waiting : VoteState.Invalid,             // <- Current state
                SlideType = slideType,                          // <- Type of slide (Text Mc, Graph Mc, etc)
                NumKnownHandsets = _activeServiceInterface.NumKnownHandsets,                // <- current known number of handsets
                NumRespondedHandsets = 0,                       // <- number of handsets that have responded to the question
                IsSlideAlreadyPopulated = slideHasData,         // <- flag to tell whether we need to communicate whether it's already populated
                IsSimulated = _activeServiceInterface is SimulatedServiceDataAdapter, // <- flag to show if simulation mode is currently enabled
                Question = q,
                IsQuestionTypeSupported = Tools.IsSlideTypeSupported(slideType, q),
                NumAPsNow = _activeServiceInterface.NumAccessPoints
            };

            // A new window is made for every slide, and its key events drive the handlers below.
            // The first state is always Waiting or Invalid, so the UpdateVotePrompt call before
            // Show never closes it.
            _votePrompt = new VotePrompt(slideShowWindowHWND, pptFrameWindowHwnd);
            _votePrompt.ForwardPressed += ForwardPressed;
            _votePrompt.BackPressed += BackPressed;
            _votePrompt.EscapePressed += EscapePressed;
            _votePrompt.DeletePressed += DeletePressed;
            _votePrompt.HelpPressed += HelpPressed;
            UpdateVotePrompt();
            _votePrompt.Show();
        }
        
        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Ensures that the previous vote and its prompt are closed
        /// </summary>
        private void EnsurePreviousVoteIsClosed()
        {
            // Null means no prompt is open, so there is nothing to clean up.
            if (_votePromptState == null)
                return;

            Log.Info("!! Skipped forward to next slide while vote prompt open: Cleaning up. VoteState is " + _votePromptState.VoteState);

            // Waiting, Saving, Cancelling, Invalid and Failing just close the old window. Opening
            // and Polling also send a cancel to the adapter; its later VoteCancelled confirmation
            // then acts on whatever prompt state exists by then.
            switch (_votePromptState.VoteState)
            {
                case VoteState.Inactive: break;
                case VoteState.Waiting:
                case VoteState.Saving:
                case VoteState.Cancelling:
                case VoteState.Invalid:
                    Log.Info("-- Closing prompt");
                    _votePromptState.VoteState = VoteState.Inactive;
                    UpdateVotePrompt();
                    break; // Moving on - just close the dialog
                case VoteState.Opening:
                case VoteState.Polling:

                    Log.Info("-- Cancelling vote then closing prompt");
                    // In the middle of a vote: cancel this vote, then open a new prompt
                    CancelVote();
                    // CancelVote's Cancelling result is discarded on purpose: forcing Inactive
                    // makes UpdateVotePrompt close the old window and null the state before the
                    // new prompt is built.
                    _votePromptState.VoteState = VoteState.Inactive;        // Ensure this last voting window is closed up
                    UpdateVotePrompt();
                    break;
                case VoteState.Failing:
                    Log.Info("-- Closing prompt");
                    _votePromptState.VoteState = VoteState.Inactive;
                    UpdateVotePrompt();
                    break;
            }
        }
        
        #endregion

        //=======================================================================================
        #region Event Handlers

        //---------------------------------------------------------------------------------------
        private void ForwardPressed()
        {
            Log.Info("Forward button pressed");

            // Guards against a second Forward while one is being handled, for example while
            // OpenVote waits on _awaitingQuestion.
            if (_busy)
            {
                Log.Info("Vote controller busy - not moving forward");
                return;
            }

            _busy = true;

            try
            {
                // Waiting becomes whatever OpenVote returns (Opening, Saving or Inactive), Polling
                // becomes Saving via CloseVote, and Failing and Invalid close the prompt. Opening
                // waits for the adapter's VoteOpened, and Saving and Cancelling are left
                // unchanged.
                switch (_votePromptState.VoteState)
                {
                    case VoteState.Waiting:
                        _votePromptState.VoteState = OpenVote();
                        break;
                    case VoteState.Opening:

                        Log.Info("VoteController.ForwardPressed VoteState = Opening");
                        break;
                    case VoteState.Polling:
                        _votePromptState.VoteState = CloseVote();
                        break;
                    case VoteState.Failing:
                        _votePromptState.VoteState = VoteState.Inactive;
                        break;
                    case VoteState.Invalid:
                        _votePromptState.VoteState = VoteState.Inactive;
                        break;
                    case VoteState.Inactive:
                        break;
                }
                UpdateVotePrompt();
            }
            finally
            {
                // Runs even if OpenVote or UpdateVotePrompt throws, so the guard is not left set.
                _busy = false;
            }
        }

        //---------------------------------------------------------------------------------------
        private void BackPressed()
        {
            Log.Info("Back button pressed");

            // Back acts in every state except Polling, so an open poll can be cancelled only by
            // Escape and ended only by Forward or the countdown.
            if (_votePromptState.VoteState != VoteState.Polling)
            {
                Log.Info("Poll open - not going back");
                GoBackThroughStates();
            }
        }

        //---------------------------------------------------------------------------------------
        private void EscapePressed()
        {
            Log.Info("ESCAPE pressed");
            // Unlike Back, Escape also cancels a vote that is Polling.
            GoBackThroughStates();
        }

        //---------------------------------------------------------------------------------------
        private void GoBackThroughStates()
        {
            // Same re-entrancy guard as ForwardPressed.
            if (_busy)
            {
                Log.Info("Vote controller busy - not going back");
                return;
            }

            _busy = true;
            // Opening or Polling send a cancel and show Cancelling until the adapter's
            // VoteCancelled sets Waiting. Waiting on a slide with no prior data deletes the data
            // via the callback before closing. Saving, Cancelling, Failing and Invalid all end in
            // Inactive, which closes the prompt.
            switch (_votePromptState.VoteState)
            {
                case VoteState.Opening:
                case VoteState.Polling:
                    _votePromptState.VoteState = CancelVote();
                    break;
                case VoteState.Waiting:
                    if (!_votePromptState.IsSlideAlreadyPopulated)
                        DeleteDataCallback.Invoke();
                    _votePromptState.VoteState = TidyUp();
                    break;
                case VoteState.Saving:
                case VoteState.Cancelling:
                case VoteState.Failing:
                    _votePromptState.VoteState = TidyUp();
                    break;
                case VoteState.Invalid:
                    _votePromptState.VoteState = VoteState.Inactive;
                    break;
                case VoteState.Inactive:
                    break;
            }

            // When the new state is Inactive, this call closes the window and nulls the prompt
            // state.
            UpdateVotePrompt();
            _busy = false;
        }

        //---------------------------------------------------------------------------------------
        private void DeletePressed()
        {
            // Same re-entrancy guard as the other key handlers.
            if (_busy)
            {
                Log.Info("Vote controller busy - not deleting");
                return;
            }

            _busy = true;

            Log.Info("DELETE pressed");

            // Delete acts only in Waiting on a slide that already holds data. It deletes the data,
            // clears the populated flag and zeroes the responded count, so a following Forward is
            // no longer refused by OpenVote.
            switch (_votePromptState.VoteState)
            {
                case VoteState.Waiting:
                    if (_votePromptState.IsSlideAlreadyPopulated)
                    {
                        DeleteDataCallback();                     
                        _votePromptState.IsSlideAlreadyPopulated = false;
                        _votePromptState.NumRespondedHandsets = 0;
                    }
                    break;
                case VoteState.Inactive:
                    break;
                case VoteState.Opening:
                    break;
                case VoteState.Polling:
                    break;
                case VoteState.Saving:
                    break;
                case VoteState.Cancelling:
                    break;
                case VoteState.Failing:
                    break;
                case VoteState.Invalid:
                    break;
            }
            UpdateVotePrompt();
            _busy = false;
        }

        //---------------------------------------------------------------------------------------
        private void HelpPressed()
        {

        }

        #endregion

        //=======================================================================================
        #region Callback Handling

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// Sends the open vote message and returns the new vote state (open or closed)
        /// </summary>
        private VoteState OpenVote()
        {
            Log.Info("Open Vote");
            // Blocks the calling thread until the background submission in ShowVotePrompt has
            // signalled.
            _awaitingQuestion.WaitOne();
            Log.Info("Question ready");

            // A refusal returns Inactive, which closes the prompt. For example, live mode with
            // NumAPsNow of 0 is refused, while simulated mode ignores the access point count.
            if (_votePromptState.IsSlideAlreadyPopulated || _votePromptState.IsQuestionTypeSupported == false || // don't allow a vote to be started!
                (_votePromptState.NumAPsNow == 0 && !_votePromptState.IsSimulated)) // no access points, so don't allow a vote to be started
                return VoteState.Inactive;
            
            // Only poll or multichoice slides open a vote on the adapter; other supported slide
            // types are filled in through UpdateNonPolledSlideCallback and show Saving until that
            // finishes.
            if (_votePromptState.SlideType == ViewPointAddInConstants.SlideType.PollOrMultichoice)
                return RequestOpenVote();
            else
                return UpdateNonPolledSlide();
        }

        //---------------------------------------------------------------------------------------
        private VoteState CancelVote()
        {
            Log.Info("Cancel Vote");
            // "is" is false for null, so this stops the countdown only if one was ever created.
            if(_countdownTimer is DispatcherTimer)
                _countdownTimer.Stop();


            // Cancelling lasts until the adapter raises VoteCancelled, which returns the prompt to
            // Waiting, or VoteFailed, which moves it to Failing.
            _activeServiceInterface.RequestCancelVote(_votePromptState.Question);

            return VoteState.Cancelling;
        }
        
        //---------------------------------------------------------------------------------------
        public void VoteCancelled()
        {
            // Does nothing without an open prompt; otherwise it zeroes the responded count and
            // recomputes known handsets from a locked copy, leaving VoteState unchanged.
            if (_votePromptState != null)
            {
                _votePromptState.NumRespondedHandsets = 0;
                _votePromptState.NumKnownHandsets = GetNumberKnownHandsets(Responses); // safe to read
                UpdateVotePrompt();
            }
        }

        //---------------------------------------------------------------------------------------
        private VoteState RequestOpenVote()
        {
            try
            {
                // Voters must identify by smartcard when the preference requires it, otherwise
                // they vote anonymously. Opening lasts until the adapter's VoteOpened moves it to
                // Polling.
                _activeServiceInterface.RequestOpenVote(_votePromptState.Question,
                    PreferenceOptions.Instance.RequireSmartcardForVoting ? OptionalIdentityType.Smartcard : OptionalIdentityType.Anonymous);
                return VoteState.Opening;
            }
            catch(Exception e)
            {
                // Any exception from the request is logged and turned into Inactive, which closes
                // the prompt instead of leaving it in Opening.
                Tools.LogException(e, "VoteController.RequestOpenVote");
                return VoteState.Inactive;
            }
        }

        //---------------------------------------------------------------------------------------
        private VoteState UpdateNonPolledSlide()
        {
            // The callback runs later on the dispatcher, after the caller has stored Saving and
            // updated the prompt. It then closes the prompt, unless the prompt was already closed
            // in the meantime.
            Application.Current.Dispatcher.BeginInvoke(new Action(()=>
            {
                UpdateNonPolledSlideCallback.Invoke();
                if (_votePromptState == null)
                    return;
                _votePromptState.VoteState = VoteState.Inactive;
                UpdateVotePrompt();
            }));
            return VoteState.Saving;
        }

        //---------------------------------------------------------------------------------------
        private VoteState CloseVote()
        {
            Log.Info("Close Vote");
            // Stopping the timer keeps a later tick from reaching zero and calling CloseVote a
            // second time.
            if (_countdownTimer is DispatcherTimer)
                _countdownTimer.Stop();

            // Saving lasts until the adapter's VoteClosed sets Inactive.
            _activeServiceInterface.RequestStopVote(_votePromptState.Question);
            return VoteState.Saving;
        }

        //---------------------------------------------------------------------------------------
        private VoteState TidyUp()
        {
            // Inactive makes the caller's UpdateVotePrompt close the window.
            Log.Info("Tidy Up");
            return VoteState.Inactive;
        }

        //---------------------------------------------------------------------------------------
        private void CountdownTimerTick(object sender, EventArgs e)
        {
            // For example, with Length 30 the ticks pass 29 down to 0; on the thirtieth tick,
            // about thirty seconds after opening, the timer stops and the vote is closed as if
            // Forward had been pressed while Polling.
            _countdownTime--;
            if (CountdownTickCallback != null)
                CountdownTickCallback(_countdownTime);

            if (_countdownTime <= 0)
            {
                _countdownTimer.Stop();
                if (_votePromptState != null)
                {
                    _votePromptState.VoteState = CloseVote();
                    UpdateVotePrompt();
                }
            }
        }

        #endregion

        //=======================================================================================
        #region Prompt Updating

        //---------------------------------------------------------------------------------------
        private void UpdateVotePrompt()
        {
            // The same object reference is kept even after the field is nulled below, so the
            // automator still sees the state that was just shown.
            var previousState = _votePromptState; // remember this for SendKeys

            // Remember current state and check on cancelling to stop overall service stalling
            if (_votePromptState != null && 
                !_votePromptState.IsSimulated &&        
                _activeServiceInterface.CurrentOverallServiceStatus == ServiceStatus.ServiceStatusEnum.PartiallyOperational &&
                _votePromptState.VoteState == VoteState.Opening)
            {
                _votePromptState.VoteState = VoteState.Failing;
            }
            // Both _votePrompt and _votePromptState are dereferenced here, so this must only run
            // while a prompt is open.
            _votePrompt.Update(_votePromptState);

            // Close the window
            if (_votePromptState.VoteState == VoteState.Inactive)
            {
                Log.Info("Closing vote prompt");              
                _votePromptState = null;
                _votePrompt.Closedown();
                _votePrompt = null;
            }

            // The automator runs after every prompt update, including the one that closed the
            // window.
            if (_isVoteControllerAutomated)
            {
                Log.Info("UpdatePrompt: calling VoteControllerAutomator.SendKeys");
                VoteControllerAutomator.SendKeys(previousState, _countdownOptions);
                Log.Info("UpdatePrompt: returned from VoteControllerAutomator.SendKeys");
            }
        }

        //---------------------------------------------------------------------------------------
        private uint NumberOfPopulatedValidReponses(List<Response> responses)
        {
            // Counts valid responses whose value is neither empty nor "-1". For example, valid
            // values "A", "" and "-1" give 1, and an invalid response with value "B" is not
            // counted.
            return (uint)responses.Where(e => e.Valid && e.Value != "" && e.Value != "-1").Count();
        }

        #endregion

        //=======================================================================================
        #region Data Service Interface Callbacks

        //---------------------------------------------------------------------------------------
        private void serviceInterface_VoteResponseReceived(List<Response> responses)
        {
            // The adapter may raise this from another thread, so the merge and prompt update are
            // queued to the application dispatcher. A response with smartcard UID 42 is stored
            // under "42"; with UID 0 it is stored under r.UID unless smartcard voting is required,
            // in which case it is dropped.
            Application.Current.Dispatcher.BeginInvoke(new Action(()=>
            {
                lock (_lockObject)
                {
                    foreach (var r in responses)
                    {
                        if (r.SmartcardUID > 0)
                            _responses[r.SmartcardUID.ToString()] = r;
                        else if(!PreferenceOptions.Instance.RequireSmartcardForVoting)
                            _responses[r.UID] = r;
                    }

                    if (_votePromptState != null) // e.g. first run of simulator 
                    {
                        // Responses and GetNumberKnownHandsets take _lockObject again while it is
                        // held here; C# locks are re-entrant on the same thread, so this does not
                        // deadlock.
                        var responses2 = Responses;
                        _votePromptState.NumRespondedHandsets = NumberOfPopulatedValidReponses(responses2);
                        _votePromptState.NumKnownHandsets = GetNumberKnownHandsets(responses2);
                        UpdateVotePrompt();
                    }
                }
            }));
        }
        
        //---------------------------------------------------------------------------------------
        private void serviceInterface_VoteOpened()
        {
            Log.Info("_serviceInterface_VoteOpened");
            // Without an open prompt nothing happens: no clearing, no callback and no countdown.
            if (_votePromptState == null)
            {
                Log.Info("!!! Vote Opened callback unexpected");
                return;
            }
            
            lock (_lockObject)
            {
                // Runs synchronously on the raising thread, before the switch to Polling is
                // queued, so responses from an earlier attempt never count toward this vote.
                _responses.Clear(); // need to do this because the previous validity setting needs clearing
            }

            // Can't assume the vote prompt exists, it may have been closed while waiting for a response
            Application.Current.Dispatcher.BeginInvoke(new Action(()=>
            {
                Log.Verbose("Dispatcher IN _serviceInterface_VoteOpened");
                if (_votePromptState == null)
                    return;
                _votePromptState.VoteState = VoteState.Polling;
                UpdateVotePrompt();
                Log.Verbose("Dispatcher OUT _serviceInterface_VoteOpened");
            }));
            Log.Verbose("Dispatcher End _serviceInterface_VoteOpened");

            // These fields are written on the raising thread right after the dispatcher work is
            // queued; a local copy is taken because the dispatcher can null the field at any time.
            var promptState = _votePromptState;
            if (promptState != null)
            {
                promptState.NumAPsWhenVoteStarted = _activeServiceInterface.NumAccessPoints;
                promptState.NumAPsNow = _activeServiceInterface.NumAccessPoints;
            }

			if (VoteOpeningCallback != null)
				VoteOpeningCallback.Invoke();

            // Configure the countdown
            if (_countdownOptions != null)
            {
                // A new timer is built for each opened vote. The parameterless DispatcherTimer
                // ticks on the dispatcher of the thread that creates it, here the thread raising
                // VoteOpened.
                _countdownTime = _countdownOptions.Length;
                _countdownTimer = new DispatcherTimer();
                _countdownTimer.Interval = new TimeSpan(0, 0, 1);
                _countdownTimer.Tick += CountdownTimerTick;
                _countdownTimer.Start();
            }
        }

        //---------------------------------------------------------------------------------------
        private void serviceInterface_VoteClosed(List<Response> resp)
        {
            // The prompt's own Saving state ends only in the dispatcher work below, not when the
            // close is requested.
            Log.Info("_serviceInterface_VoteClosed");

            if (VoteClosedCallback != null)
                VoteClosedCallback.Invoke();

            // Can't assume the vote prompt exists, it may have been closed while waiting for a response
            if (_votePromptState != null && _votePromptState.VoteState != VoteState.Inactive)
            {
                // The responses handed on are the controller's stored ones, copied when the
                // dispatcher runs this work.
                Application.Current.Dispatcher.BeginInvoke(new Action(()=>
                {
                    Log.Info("VoteClosed in vote controller");
                    if (VoteResponsesReadyCallback != null)
                        VoteResponsesReadyCallback.Invoke(Responses);
                    if (_votePromptState == null)
                        return;
                    _votePromptState.VoteState = VoteState.Inactive;
                    UpdateVotePrompt();
                }));
            }
            else
            {
                Log.Info("!!! Vote Closed callback unexpected");
            }

        }

        //---------------------------------------------------------------------------------------
        private void serviceInterface_VoteCancelled()
        {
            Log.Info("_serviceInterface_VoteCancelled");

            // The countdown is stopped at once on the raising thread, so no tick can close the
            // cancelled vote.
            if ((_countdownTimer is DispatcherTimer) && _countdownTimer.IsEnabled)
                _countdownTimer.Stop();

            // Cancel has completed, so call the controller routine to allow any tidying up
            if (VoteCancelledCallback != null)
                VoteCancelledCallback.Invoke();


            // We're back in "ready to vote" phase
            Application.Current.Dispatcher.BeginInvoke(new Action(()=>
            {
                // Returning to Waiting keeps the prompt open on the same question, so Forward can
                // reopen the vote with an empty response set.
                lock (_lockObject)
                {
                    _responses.Clear();
                }

                if (_votePromptState != null)
                {
                    _votePromptState.VoteState = VoteState.Waiting;
                    UpdateVotePrompt();
                }
            }));
        }

        //---------------------------------------------------------------------------------------
        private void serviceInterface_VoteFailed(string failedText)
        {
            // Failing shows failedText on the prompt. From there Forward, Back or Escape close it,
            // and a later OK status from the monitor returns it to Waiting.
            Application.Current.Dispatcher.BeginInvoke(new Action(()=>
            {
                lock (_lockObject)
                {
                    _responses.Clear();
                }

                if (_votePromptState != null)
                {
                    _votePromptState.VoteState = VoteState.Failing;
                    _votePromptState.VoteFailingText = failedText;
                    UpdateVotePrompt();
                }
            }));
        }

        //---------------------------------------------------------------------------------------
        private void serviceInterface_ServiceStatusChanged() // from live service only
        {
            // Any status change from the live adapter switches the mode to Live for the next
            // InitialisePoll, and refreshes the access point count on an open prompt from the
            // active adapter.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                ServiceInterfaceMode = ServiceMode.Live;
                if (_votePromptState != null)
                {
                    _votePromptState.NumAPsNow = _activeServiceInterface.NumAccessPoints;
                    UpdateVotePrompt();
                }
            }), null);
        }

        //---------------------------------------------------------------------------------------
        private void _serviceStatusMonitor_ServiceStatusChanged(ServiceStatus status)
        {
            // Only a prompt in Failing reacts, and only when the overall status is OK; every other
            // status change is ignored here.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                if (status.OverallStatus == ServiceStatus.ServiceStatusEnum.OK && 
                    _votePromptState != null &&
                    _votePromptState.VoteState == VoteState.Failing)
                {
                    _votePromptState.VoteState = VoteState.Waiting;
                    UpdateVotePrompt();
                }
            }), null);
        }

        #endregion

        //=======================================================================================
        #region Misc

        //---------------------------------------------------------------------------------------
        /// <summary>
        /// This is being called in two places:
        /// 
        /// 1) In serviceInterface_VoteResponseReceived - where it's being called with a copy 
        /// of the contents of the Responses dictionary
        /// 
        /// 2) In VoteCancelled - where it's being called with the thread safe Responses property,
        /// which returns a copy of the responses dictionary for the function to use
        /// </summary>
        /// <param name="responses"></param>
        private uint GetNumberKnownHandsets(List<Response> responses)
        {
            uint currentKnownHandsets = 0;

            // With the live adapter, the larger of the stored response count and the adapter's own
            // handset count is used, so 12 stored responses against 10 reported handsets gives 12.
            // The simulated adapter gives its own count, and any other adapter gives 0.
            if (_activeServiceInterface is LiveServiceDataAdapter)
            {
                lock (_lockObject)
                {
                    currentKnownHandsets = Math.Max((uint)_responses.Count, _realServiceInterface.NumKnownHandsets);
                }
            }
            else if (_activeServiceInterface is SimulatedServiceDataAdapter)
            {
                currentKnownHandsets = _simulatedServiceInterface.NumKnownHandsets;
            }

            return currentKnownHandsets;
        }

        #endregion

        //=======================================================================================
        #region IDisposable Members

        public void Dispose()
        {
            // Removes the handlers the constructor added on the live adapter and the status
            // monitor, and stops the VotePrompt hooks started in the constructor.
            _realServiceInterface.VoteCancelled -= serviceInterface_VoteCancelled;
            _realServiceInterface.VoteClosed -= serviceInterface_VoteClosed;
            _realServiceInterface.VoteOpened -= serviceInterface_VoteOpened;
            _realServiceInterface.VoteFailed -= serviceInterface_VoteFailed;
            _realServiceInterface.VoteResponseReceived -= serviceInterface_VoteResponseReceived;
            _realServiceInterface.ServiceStatusChanged -= serviceInterface_ServiceStatusChanged;
            _serviceStatusMonitor.ServiceStatusChangedEvent -= _serviceStatusMonitor_ServiceStatusChanged;

            VotePrompt.StopHooks();
        }

        #endregion
    }
}
