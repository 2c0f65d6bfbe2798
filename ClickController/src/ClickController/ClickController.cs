/*
 * Drives one wireless keypad receiver through the ClickBase API: it finds and connects to a
 * receiver, drains keypad votes into a serial-keyed dictionary, runs keypad training, and reports
 * everything to subscribers through internal events. A five-second dispatcher timer keeps retrying
 * the connection, guarded by a machine-wide named mutex, until the receiver is connected;
 * OnBaseStationStatusChange then swaps it for a 500 ms timer that polls for votes. Licensing
 * combines a USB dongle licence and an XML licence file per receiver, and the usable handset limit
 * is the larger of the two, capped at 500. Licence state is recomputed whenever the licence folder
 * changes, the dongle is inserted or removed, or a periodic clock check sees the time jump, go
 * backwards or expire a licence. Most entry points take lock (this), so timer ticks, API callbacks
 * and public calls do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using ClickController.Properties;
using Talrelia;
using Talrelia.Diagnostics;
using Talrelia.Interfaces.ClickHubInterfaces;
using Talrelia.Licensing;
using VelleRa;

namespace ClickController
{
    /// <summary>
    /// Owns the receiver connection, keypad list and licence state. Call Initialise once after
    /// construction to create the API object and start connecting; Dispose disconnects the
    /// receiver.
    /// </summary>
    public class ClickController :IDisposable
    {
        #region Constants

        /// <summary>
        /// The "Global\" prefix puts the mutex in the machine-wide Windows namespace, so processes
        /// in every session share one mutex of this name.
        /// </summary>
        private const string mutexName = "Global\\__IMLCLICKHUB";

        #endregion

        #region Fields

        /// <summary>
        /// Single status object whose fields are updated in place and passed to every
        /// BaseStationStatusChanged subscriber, so subscribers see later changes to the same
        /// instance.
        /// </summary>
        private readonly BaseStationStatus _baseStationStatus = new BaseStationStatus();

        /// <summary>
        /// Runs only while the receiver is not connected; OnBaseStationStatusChange starts and
        /// stops it together with _tmrPollKeypads, so at most one of the two is running after each
        /// status change.
        /// </summary>
        private DispatcherTimer _tmrAttemptToConnectToBaseStation;
        private DispatcherTimer _tmrPollKeypads;
        /// <summary>
        /// A System.Timers.Timer, so its Elapsed handler runs on a thread pool thread rather than
        /// the dispatcher thread.
        /// </summary>
        private System.Timers.Timer _tmrRefreshCurrentDateTime;

        /// <summary>
        /// Latest time reading and its source and trust flag; used as a lock object by the clock
        /// check, the remaining-days calculation and FileSystemChanged.
        /// </summary>
        private CurrentDateTime _currentDateTime;
        private ClickBase _baseStn;
        /// <summary>
        /// Set for the duration of ConnectToBaseStation so a tick arriving during a slow connect
        /// does not start a second attempt.
        /// </summary>
        private bool _isAttemptingToConnect;
        private ReceiverFileLicense _receiverFileLicense;
        private ReceiverDongleLicense _receiverDongleLicense;
        private FileSystemWatcher _fileSystemWatcher;
        private LicenseCheck _licenseChecker;
        /// <summary>
        /// Starts true, but a successful connect immediately begins a single-digit question and
        /// sets it false.
        /// </summary>
        private bool _isMultiDigitVote = true;
        /// <summary>
        /// Index given to the next keypad that asks to be trained; StartTraining sets it and each
        /// training acknowledgement advances it unless the dynamic setup flag is on.
        /// </summary>
        private int _trainingIndex = 1;
        private byte _trainingChannel = 1;
        private bool _isV3ClickDynamicSetup;
        /// <summary>
        /// Makes a missing native library be logged once, not on every five-second retry.
        /// </summary>
        private bool _isDllNotFoundExceptionLogged;
        private Mutex _mutex;

        /// <summary>
        /// Keypads seen so far, keyed by serial number; a new vote for a known serial replaces the
        /// entry rather than adding another.
        /// </summary>
        public Dictionary<string, TalreliaClickKeypad> _keypads = new Dictionary<string, TalreliaClickKeypad>();
        #endregion

        #region Constructors

        public ClickController()
        {
            // The dongle licence starts unlicensed, so handset limits count as zero until
            // ReadDongle runs in Initialise.
            Log.Info("ClickController - constructor");

            _licenseChecker = new LicenseCheck(null);
            _receiverDongleLicense = new ReceiverDongleLicense(){IsLicensed = false};
            try
            {
                var sec = new MutexSecurity();
                // Grants the Everyone SID full control so processes running under other accounts
                // can open and wait on the same named mutex.
                var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl,AccessControlType.Allow);
                sec.AddAccessRule(rule);
                bool createdNew;
                // Passing false means the mutex is not owned on creation; ownership is taken only
                // for the length of each connection attempt in
                // TmrAttemptToConnectToBaseStation_Tick.
                _mutex = new Mutex(false, mutexName, out createdNew,sec);
                Log.Info("ClickController : Mutex created.");
            }
            catch (Exception exception)
            {
                // On failure _mutex stays null and construction continues without the
                // cross-process guard.
                Log.Error("ClickController : " + mutexName + " Mutex could not be created" + exception.ToString());
            }

            
            // Setting the status here means the first real change reported by
            // OnBaseStationStatusChange is a move away from Disconnected.
            _baseStationStatus.Status = BaseStationStatus.StatusEnum.Disconnected;

            // set up file system watcher to monitor for changes to license files
            
            if (Directory.Exists(ReceiverFileLicense.LicensesDirectory))
            {
                // Only XML files in the licence folder are watched; create, change, delete and
                // rename all lead to the same licence reload.
                _fileSystemWatcher = new FileSystemWatcher(ReceiverFileLicense.LicensesDirectory, "*.xml");
                _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                _fileSystemWatcher.Changed += FileSystemChanged;
                _fileSystemWatcher.Created += FileSystemChanged;
                _fileSystemWatcher.Deleted += FileSystemChanged;
                _fileSystemWatcher.Renamed += FileSystemChanged_Rename;
                _fileSystemWatcher.EnableRaisingEvents = true;
            }
            else
            {
                Log.Error("ERROR: The license directory does not exist : " + ReceiverFileLicense.LicensesDirectory);
            }

            // timer which causes load keypad to continually poll for attached new keypads
            // (timer starts/stops automatically according to connection state)
            _tmrAttemptToConnectToBaseStation = new DispatcherTimer();
            // A TimeSpan of 0 days, 0 hours, 0 minutes and 5 seconds; retries a connection every
            // five seconds.
            _tmrAttemptToConnectToBaseStation.Interval = new TimeSpan(0, 0, 0, 5);
            _tmrAttemptToConnectToBaseStation.Tick += TmrAttemptToConnectToBaseStation_Tick;

            _tmrPollKeypads = new DispatcherTimer();
            // 500 ms between vote polls while connected.
            _tmrPollKeypads.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _tmrPollKeypads.Tick += TmrPollKeypads_Tick;

            // timer to refresh current date time
            _currentDateTime = CurrentDateTime.GetCurrentDateTime();
            // The 5000 ms set here is replaced at once, because StartTmrRefreshCurrentDateTime
            // sets the interval to 15 or 1 minute before starting the timer.
            _tmrRefreshCurrentDateTime = new System.Timers.Timer(5000);
            _tmrRefreshCurrentDateTime.Elapsed += TmrRefreshCurrentDateTimeElapsed;
            StartTmrRefreshCurrentDateTime();
        }

        private void TmrRefreshCurrentDateTimeElapsed(object sender, ElapsedEventArgs e)
        {
            // Thread pool entry point for the periodic clock check.
            RefreshCurrentDateTime();
        }

        /// <summary>
        /// Fetches a new time reading, compares it with the previous one and triggers a licence
        /// reload when the source changed, the time jumped or went backwards, or the file licence
        /// has passed its end date; then restarts its own timer.
        /// </summary>
        private void RefreshCurrentDateTime()
        {
            // disable the timer to prevent thread pool run time and InvalidOperationException
            _tmrRefreshCurrentDateTime.Stop();

            // get the date time from timeserver or system
            DateTime timeBeforeGetTime = DateTime.Now;
            // Timed so the jump threshold below can allow for a slow fetch.
            CurrentDateTime currentDateTime = CurrentDateTime.GetCurrentDateTime();
            TimeSpan timeTakenToGetTime = DateTime.Now - timeBeforeGetTime;

            // refresh current date time and check file system if there license change
            lock (_currentDateTime)
            {
                // check for time jump
                TimeSpan timeTakenToGetTimeAndTmrRefreshCurrentDateTimeInterval = timeTakenToGetTime + new TimeSpan(10000 * (long)(_tmrRefreshCurrentDateTime.Interval + 5000));
                // Positive when the new reading is later than the previous one.
                TimeSpan timeDifference = currentDateTime.Now - _currentDateTime.Now;
                // Computed alongside the trust flags, but only the source change, the time checks
                // and licence expiry feed the condition below.
                bool hasCurrentDateTimeSourceChanged = currentDateTime.CurrentDateTimeSource != _currentDateTime.CurrentDateTimeSource;
                bool hasBecomeTrusted = currentDateTime.IsCurrentDateTimeTrusted && !_currentDateTime.IsCurrentDateTimeTrusted;
                bool hasLostTrusted = !currentDateTime.IsCurrentDateTimeTrusted && _currentDateTime.IsCurrentDateTimeTrusted;
                bool hasTimeWentBackwards = currentDateTime.Now < _currentDateTime.Now;
                // Example: untrusted clock, fetch took 2 s, so the limit is 67 s; a new reading 10
                // minutes after the previous one counts as a jump.
                bool hasTimeJump = (timeDifference > timeTakenToGetTimeAndTmrRefreshCurrentDateTimeInterval);
                bool hasTimeJumpOrGoneBackwards = hasTimeWentBackwards || hasTimeJump;

                // Check for license expiry
                bool hasLicenseExpired = _receiverFileLicense != null && _receiverFileLicense.ToDateTime < currentDateTime.Now;

                 // update current date time
                _currentDateTime = currentDateTime;
                // FileSystemChanged reloads the file licence against the new time and republishes
                // the status when it changed.
                if (hasLicenseExpired || hasCurrentDateTimeSourceChanged || hasTimeJumpOrGoneBackwards)
                {
                    // raise license change
                    FileSystemChanged();
                }
            }

            // start the timer
            StartTmrRefreshCurrentDateTime();
        }

        /// <summary>
        /// Chooses the next check interval from the current reading's trust flag: 900000 ms (15
        /// minutes) when trusted, 60000 ms (1 minute) otherwise or when no reading exists.
        /// </summary>
        private void StartTmrRefreshCurrentDateTime()
        {
            _tmrRefreshCurrentDateTime.Interval = (_currentDateTime != null && _currentDateTime.IsCurrentDateTimeTrusted) ? 900000 : 60000;
            _tmrRefreshCurrentDateTime.Start();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised synchronously on whatever thread produced the change, often while this object's
        /// lock is held, so handlers must not block waiting on another thread that calls back into
        /// this class.
        /// </summary>
        internal event EventHandler<EventArgs<BaseStationStatus>> BaseStationStatusChanged;
        internal event EventHandler<EventArgs<List<TalreliaClickKeypad>>> KeypadDataReceived;
        internal event EventHandler<EventArgs<TalreliaClickKeypad>> KeypadAlertReceived;
        internal event EventHandler<EventArgs<TalreliaClickKeypad>> KeypadTrained;
        internal event EventHandler<EventArgs<uint>> TrainingIndexChanged;
        internal event EventHandler<EventArgs<uint>> KeypadCountChanged;
        internal event EventHandler<EventArgs<bool>> VoteModeChanged;
        internal event EventHandler<EventArgs<List<ReceiverFileLicense>>> ReceiverLicenseFilesChanged;
        #endregion

        #region Properties

        public BaseStationStatus BaseStationStatus { get { return _baseStationStatus; } }

        /// <summary>
        /// Reflects the answer type of the last question started by BeginQuestion or by a
        /// successful connect.
        /// </summary>
        public bool IsVoteMultiDigit { get { return _isMultiDigitVote; } }

        /// <summary>"host:port" of a base station on the network; empty for the USB receiver</summary>
        public string BaseStationAddress { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the ClickBase object, subscribes to its callbacks and sets the 500-keypad limit,
        /// then reads the dongle and starts the connection timer. If the API object cannot be
        /// created, the status is set to Error and no connection attempts are made.
        /// </summary>
        public void Initialise()
        {
            try
            {
                // instantiate the VelleRa.ClickBase 
                bool success = false;
                try
                {
                    Log.Info("ClickController - instantiating the VelleRa.dll");
                    _baseStn = new ClickBase();
                    // The byte array is passed to the API unchanged.
                    _baseStn.ValidateAPI(new byte[] { 149, 158, 93, 215, 58, 44, 66, 101, 247, 196, 139, 45, 3, 145, 126, 106, 150, 190, 108, 62, 247, 170, 134, 31, 235, 199, 156, 234, 82, 58, 182, 47 });
                    _baseStn.OnError += OnBaseStationError;
                    _baseStn.OnKeypadAlert += OnKeypadAlert;
                    _baseStn.OnTrainingRequest += OnTrainingRequest;
                    _baseStn.OnTrainingAck += OnTrainingAck;
                    _baseStn.OnDebug += OnDebug;
                    _baseStn.OnDuplicateID += OnDuplicateId;
                    _baseStn.OnKeypadMsgTimeout += _baseStn_OnKeypadMsgTimeout;
                    _baseStn.OnKeypadNotAuthorized += OnKeypadNotAuthorized;
                    _baseStn.OnLowBatteryWarning += OnLowBatteryWarning;
                    _baseStn.OnKeypadLogin += OnKeypadLogin;
                    _baseStn.OnKeypadPing += OnKeypadPing;
                    _baseStn.OnMessageAck += OnMessageAck;
                    _baseStn.OnMomentToMoment += OnMomentToMoment;
                    _baseStn.OnSMSVoteTimeout += OnSMSVoteTimeout;
                    // Lets the API report faults through OnError, which OnBaseStationError maps to
                    // Disconnected, Error or a keypad re-add.
                    _baseStn.ErrorsEnabled = true;
                    _baseStn.MaxKeypadsAllowed = 500;
                    success = true;
                }
                catch (Exception ex)
                {
                    Log.Info(string.Format("ClickController - instantiate VelleRa exception.\r\n{0}", ex), TraceEventType.Error);
                    success = false;
                }

                if (success)
                {
                    // read dongle
                    Log.Verbose("Reading Dongle");
                    // Subscribed before the first read so later dongle insertions and removals
                    // update the licence.
                    _licenseChecker.DongleStatusChanged += DongleStatusChanged;
                    ReadDongle();

                    // start the connection timer
                    Log.Verbose("Starting connection timer...");
                    // The first attempt happens on the first tick, five seconds later, not
                    // immediately.
                    _tmrAttemptToConnectToBaseStation.Start();
                }
                else
                {
                    // A status other than Connected also starts the connection timer, but with the
                    // API object not created the attempts cannot succeed.
                    OnBaseStationStatusChange(BaseStationStatus.StatusEnum.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Info(string.Format("ClickController.Initialise exception.\r\n{0}", ex), TraceEventType.Error);
            }
        }

        /// <summary>
        /// Starts a new question numbered 1 on a connected receiver, using multi-character
        /// alphanumeric answers when isMultiDigit is true and single digits otherwise. isRestart is
        /// not read. When not connected the call only logs.
        /// </summary>
        public void BeginQuestion(bool isMultiDigit, bool isRestart = false)
		{
			// we will sync an sbegin question with tmrPollKeypads to prevent 
			lock (this)
			{
				try
				{
					Log.Info("ClickController - BeginQuestion multidigit - " + isMultiDigit);
					if (BaseStationStatus.Status == BaseStationStatus.StatusEnum.Connected)
					{
						try
						{
							_baseStn.BeginQuestion(1, isMultiDigit
								? ClickBase.AnswerType.MultiAlphaNumeric
								: ClickBase.AnswerType.SingleDigit);
							// Stored only after the receiver accepted the question, so a failed
							// call leaves the previous mode in place.
							_isMultiDigitVote = isMultiDigit;
							if (VoteModeChanged != null)
							{
								VoteModeChanged(this, new EventArgs<bool>(isMultiDigit));
							}
						}
						catch (Exception ex)
						{
							Log.Info("ClickController - exception in BeginQuestion - GOING INTO ERROR MODE - " + ex);
							// Any API failure here moves the status to Error, which stops polling
							// and restarts connection attempts.
							OnBaseStationStatusChange(BaseStationStatus.StatusEnum.Error);
						}
					}
					else
					{
						Log.Info(string.Format(
							"ClickController - BeginQuestion failed because base station is not connected",
							isMultiDigit));
					}
				}
				catch (Exception ex)
				{
					Log.Info(string.Format("ClickController - BeginQuestion exception occurred\r\n{0}",
						ex));
				}
			}
		}

        /// <summary>
        /// Applies the addressing mode and channel to the receiver and mirrors them into the status
        /// object, then notifies subscribers. Does nothing unless connected.
        /// </summary>
        public void ConfigureBaseStation(bool isAddressModeDynamic, int channelNumber)
        {
            lock (this)
            {
                if (BaseStationStatus.Status == BaseStationStatus.StatusEnum.Connected)
                {
                    Log.Info(string.Format("ClickController - ConfigureBaseStation. Dynamic = {0}. Channel = {1}", isAddressModeDynamic, channelNumber));
                    _baseStn.AddressMode = isAddressModeDynamic ? ClickBase.AddrMode.Dynamic : ClickBase.AddrMode.Static;
                    _baseStationStatus.AddressingMode = isAddressModeDynamic ? BaseStationStatus.ReceiverAddressingMode.Dynamic : BaseStationStatus.ReceiverAddressingMode.Static;
                    _baseStn.BaseChannel = channelNumber;
                    _baseStationStatus.Channel = channelNumber;
                    if (BaseStationStatusChanged != null)
                    {
                        BaseStationStatusChanged(this, new EventArgs<BaseStationStatus>(_baseStationStatus));
                    }
                }
            }
        }

        /// <summary>
        /// Turns on the mode where training does not advance the index, only when both channel and
        /// start index are 0; any other pair turns it off.
        /// </summary>
        private void SetIsAV3ClickDynamicSetup(int channelNumber, int startIndex)
        {
            lock (this)
            {
                if(channelNumber == 0
                    && startIndex == 0)
                {
                    // new functionality in AV3.0 for dynamic addresses - don't increment training index
                    _isV3ClickDynamicSetup = true;
                }
                else
                {
                    _isV3ClickDynamicSetup = false;
                }
            }
        }
        
        /// <summary>
        /// Puts the receiver into training at high power. The index and channel used for keypads
        /// that ask to be trained are taken from the arguments only if the receiver accepted;
        /// TrainingIndexChanged is raised either way with the current index. Returns whether
        /// training mode is on.
        /// </summary>
        public bool StartTraining(int channelNumber, int startIndex)
        {
            lock (this)
            {
                SetIsAV3ClickDynamicSetup(channelNumber, startIndex);
                Log.Info(string.Format("ClickController - Starting training mode for channel/base {0} startIndex {1}", channelNumber, startIndex));
                // The API result is stored directly, so a refused request records TrainingMode as
                // false.
                _baseStationStatus.TrainingMode = _baseStn.SetToTraining(ClickBase.TrainMode.tmTraining, ClickBase.BasePowerLevel.High);
                if (_baseStationStatus.TrainingMode)
                {
                    _trainingIndex = startIndex;
                    _trainingChannel = (byte)channelNumber;
                }

                if (TrainingIndexChanged != null)
                {
                    TrainingIndexChanged(this, new EventArgs<uint>((uint)_trainingIndex));
                }   
            }
            return _baseStationStatus.TrainingMode;
        }

        /// <summary>
        /// Returns the receiver to normal mode. TrainingMode is recorded as the inverse of the API
        /// result, so it stays true if the receiver refuses, and the return value is true when
        /// training was left.
        /// </summary>
        public bool StopTraining()
        {
            lock (this)
            {
                Log.Info("ClickController - stop Training");
                _baseStationStatus.TrainingMode = !_baseStn.SetToTraining(ClickBase.TrainMode.tmNormal, ClickBase.BasePowerLevel.High);
            }
            return !_baseStationStatus.TrainingMode;
        }

        /// <summary>
        /// Empties the keypad dictionary, rebuilds the receiver's polling list when connected, and
        /// reports the new count (0).
        /// </summary>
        public void ResetDeviceList()
        {
            lock (this)
            {
                _keypads.Clear();
                SetupClickPollingGroups();
                if (KeypadCountChanged != null) KeypadCountChanged(this, new EventArgs<uint>((uint)_keypads.Count));
            }
        }

        /// <summary>
        /// Clears every keypad's response and sends all keypads in one KeypadDataReceived event.
        /// The event is raised after the lock is released, and only when at least one keypad
        /// exists.
        /// </summary>
        public void ResetDeviceResponses()
        {
            var keypadsToBroadcast = new List<TalreliaClickKeypad>();
            lock (this)
            {
                foreach (var talreliaClickKeypad in _keypads)
                {
                    talreliaClickKeypad.Value.Response = string.Empty;
                    keypadsToBroadcast.Add(talreliaClickKeypad.Value);
                }
            }
            if (keypadsToBroadcast.Count > 0 && KeypadDataReceived != null)
            {
                KeypadDataReceived(this, new EventArgs<List<TalreliaClickKeypad>>(keypadsToBroadcast));
            }
        }

        #endregion

        #region Instantiate Reply Plus API stuff
        /// <summary>
        /// Repeats the API creation and callback subscription from Initialise, reporting success as
        /// a return value instead of a status change.
        /// </summary>
        private bool InstantiateReplyPlusAPI()
        {
            Log.Verbose("ClickController.InstantiateReplyPlusAPI");
            try
            {
                Log.Info("ClickController - instantiating the ReplyPlusAPI");
                _baseStn = new ClickBase();
                _baseStn.ValidateAPI(new byte[] { 149, 158, 93, 215, 58, 44, 66, 101, 247, 196, 139, 45, 3, 145, 126, 106, 150, 190, 108, 62, 247, 170, 134, 31, 235, 199, 156, 234, 82, 58, 182, 47 });

                _baseStn.OnError += OnBaseStationError;
                _baseStn.OnKeypadAlert += OnKeypadAlert;
                _baseStn.OnTrainingRequest += OnTrainingRequest;
                _baseStn.OnTrainingAck += OnTrainingAck;
                _baseStn.OnDebug += OnDebug;
                _baseStn.OnDuplicateID += OnDuplicateId;
                _baseStn.OnKeypadMsgTimeout += _baseStn_OnKeypadMsgTimeout;
                _baseStn.OnKeypadNotAuthorized += OnKeypadNotAuthorized;
                _baseStn.OnLowBatteryWarning += OnLowBatteryWarning;
                _baseStn.OnKeypadLogin += OnKeypadLogin;
                _baseStn.OnKeypadPing += OnKeypadPing;
                _baseStn.OnMessageAck += OnMessageAck;
                _baseStn.OnMomentToMoment += OnMomentToMoment;
                _baseStn.OnSMSVoteTimeout += OnSMSVoteTimeout;
                _baseStn.ErrorsEnabled = true;
                _baseStn.MaxKeypadsAllowed = 500;

                return true;
            }
            catch (Exception ex)
            {
                Log.Info(string.Format("ClickController - instantiateReplyPlusAPI exception.\r\n{0}", ex), TraceEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Logs an SMS vote timeout from the receiver; no state changes.
        /// </summary>
        private void OnSMSVoteTimeout(string BaseSerial, string serialNumber, int questionNumber, string voteData)
        {
            Log.Info(
                string.Format(
                    "OnSMSVoteTimeout serial: {0} SerialNumber: {1} questionNumber {2}",
                    BaseSerial, serialNumber, questionNumber, voteData));
        }

        /// <summary>
        /// Logs moment-to-moment data from a keypad; no state changes.
        /// </summary>
        private void OnMomentToMoment(string BaseSerial, string serialNumber, int keypadID, int batteryLevel, string momentData)
        {
            Log.Info(
                string.Format(
                    "OnKeypadPing serial: {0} SerialNumber: {1} keypadId {2} batteryLevel {3} momentData {4}",
                    BaseSerial, serialNumber, keypadID,batteryLevel,momentData));
        }

        private void OnMessageAck(string BaseSerial, string serialNumber, int keypadID)
        {
            Log.Info(
                string.Format(
                    "OnMessageAck serial: {0} SerialNumber: {1} keypadId {2}",
                    BaseSerial, serialNumber, keypadID));
        }

        private void OnKeypadPing(string BaseSerial, string serialNumber, int keypadID)
        {
            Log.Info(
                string.Format(
                    "OnKeypadPing serial: {0} SerialNumber: {1} keypadId {2}",
                    BaseSerial, serialNumber, keypadID));
        }

        /// <summary>
        /// The password argument is not written to the log.
        /// </summary>
        private void OnKeypadLogin(string BaseSerial, string serialNumber, string password)
        {
            Log.Info(
                string.Format(
                    "OnKeypadLogin serial: {0} SerialNumber: {1}",
                    BaseSerial, serialNumber));
        }

        private void OnLowBatteryWarning(string BaseSerial, string serialNumber, int keypadID)
        {
            Log.Info(
                string.Format(
                    "OnLowBatteryWarning serial: {0} SerialNumber: {1} keypadId {2}",
                    BaseSerial, serialNumber, keypadID));
        }

        private void OnKeypadNotAuthorized(string BaseSerial, string serialNumber)
        {
            Log.Info(
                string.Format(
                    "OnKeypadNotAuthorised serial: {0} SerialNumber: {1}",
                    BaseSerial, serialNumber));
        }

        private void _baseStn_OnKeypadMsgTimeout(string BaseSerial, string serialNumber, int keypadID)
        {
            Log.Info(
                string.Format(
                    "KeypadMessageTimeout serial: {0} SerialNumber: {1} keypadId {2}",
                    BaseSerial, serialNumber, keypadID));
        }

        private void OnDuplicateId(string BaseSerial, string serialNumber, int keypadID)
        {
            Log.Info(
                string.Format(
                    "OnDuplicateID serial: {0} SerialNumber: {1} keypadId {2}",
                    BaseSerial, serialNumber, keypadID));
        }

        private void OnDebug(string BaseSerial, string Data)
        {
            Log.Info(
                string.Format(
                    "OnDebug serial: {0} Data: {1}",
                    BaseSerial, Data));
        }

        #endregion

        #region Polling
        /// <summary>
        /// Connection retry tick. Skips when already connected or when an attempt is running;
        /// otherwise waits up to 10 s for the shared mutex so only one process at a time probes for
        /// receivers.
        /// </summary>
        private void TmrAttemptToConnectToBaseStation_Tick(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!_isAttemptingToConnect && BaseStationStatus.Status != BaseStationStatus.StatusEnum.Connected)
                {
                    var wasMutexSignalled = false;
                    try
                    {
                        // The attempt goes ahead even when the 10 s wait times out; the result
                        // only decides whether the mutex is released.
                        wasMutexSignalled = _mutex.WaitOne(10000);
                        ConnectToBaseStation();
                    }
                    catch (Exception e2)
                    {
                        Log.Error("mutex wait thrown exception: {0}", e2.Message);
                    }
                    finally
                    {
                        // ReleaseMutex must only be called by the thread that owns the mutex,
                        // hence the check on the wait result.
                        if (_mutex != null && wasMutexSignalled) _mutex.ReleaseMutex();
                    }
                }

            }
        }

        /// <summary>
        /// Finds a receiver (USB discovery when BaseStationAddress is empty, otherwise the given
        /// host and port), connects, accepts it only for one of six model strings, then loads its
        /// file licence, builds polling groups, starts a single-digit question 0 and reports
        /// Connected. Failures map to Disconnected, InvalidVersion or Error.
        /// </summary>
        private void ConnectToBaseStation()
        {
            try
            {
                _isAttemptingToConnect = true;

                if (BaseStationStatus.Status != BaseStationStatus.StatusEnum.Connected)
                {
                    // Discovery's reply is upper-cased so the comparison with the no-device text
                    // below is case-insensitive.
                    string connectionString = String.IsNullOrEmpty(BaseStationAddress) ? _baseStn.GetAvailableBases().ToUpper() : BaseStationAddress;
                    if (connectionString == "NO DEVICE FOUND")
                    {
                        // Unchanged status is ignored by OnBaseStationStatusChange, so repeated
                        // empty scans do not repeat events.
                        OnBaseStationStatusChange(BaseStationStatus.StatusEnum.Disconnected);
                    }
                    else
                    {
                        Log.Info("ClickController - ConnectToBaseStation - FOUND BASESTATION");
                        // Initialising is reported before connecting; subscribers see it, and
                        // since it is not Connected the connect timer keeps running.
                        OnBaseStationStatusChange(BaseStationStatus.StatusEnum.Initialising);

                        // SET THE CULTURE TO EN
                        var culture = Thread.CurrentThread.CurrentCulture;
                        // The thread culture is set to English only around Connect and put back
                        // afterwards.
                        Thread.CurrentThread.CurrentCulture = new CultureInfo("en");
                        if (String.IsNullOrEmpty(BaseStationAddress)) _baseStn.Connect(connectionString);
                        else _baseStn.Connect(connectionString.Split(':')[0], int.Parse(connectionString.Split(':')[1]));
                        Thread.CurrentThread.CurrentCulture = culture;

                        // If Connect returns without a connection, no status is set here and the
                        // status stays Initialising, so the timer retries.
                        if (_baseStn.Connected)
                        {
                            Log.Info("ClickController - ConnectToBaseStation - Found model " + _baseStn.Model);
                            if (_baseStn.Model == "TALRELIA-WRS971"
                                || _baseStn.Model == "TALRELIA-WRS970"
                                || _baseStn.Model == "WRS971-TALRELIA"
                                || _baseStn.Model == "WRS970-TALRELIA"
                                || _baseStn.Model == "WRS971T-TALRELIA"
                                || _baseStn.Model == "WRS970T-TALRELIA")
                            {
                                // The file licence is looked up by the receiver's serial and
                                // checked against the current time reading before
                                // SetupClickPollingGroups computes the handset limit.
                                _receiverFileLicense = ReceiverFileLicense.GetLicense(_baseStn.BaseSerial, _currentDateTime);

                                SetupClickPollingGroups();

                                // Question 0 with single-digit answers; the vote mode flag and
                                // event follow so subscribers match the receiver.
                                _baseStn.BeginQuestion(0, ClickBase.AnswerType.SingleDigit);
                                _isMultiDigitVote = false;
                                if (VoteModeChanged != null)
                                {
                                    VoteModeChanged(this, new EventArgs<bool>(_isMultiDigitVote));
                                }
                                // Reported last, so by the time Connected fires the licence,
                                // polling list and question are already in place.
                                OnBaseStationStatusChange(BaseStationStatus.StatusEnum.Connected);
                            }
                            else
                            {
                                Log.Info("ClickController - ConnectToBaseStation - Invalid model");
                                OnBaseStationStatusChange(BaseStationStatus.StatusEnum.InvalidVersion);
                            }
                        }
                    }
                }
            }
            catch (DllNotFoundException ex)
            {
                // Reported once per object lifetime; later occurrences only set Disconnected.
                if (!_isDllNotFoundExceptionLogged)
                {
                    Log.Info(string.Format("ClickController - connectToBaseStation exception (ONLY REPORTED ONCE).\r\n{0}", ex));
                    _isDllNotFoundExceptionLogged = true;
                }
                OnBaseStationStatusChange(BaseStationStatus.StatusEnum.Disconnected);
            }
            catch (Exception ex)
            {
                Log.Info(string.Format("ClickController - connectToBaseStation exception.\r\n{0}", ex));

                // This message from the API marks unsupported hardware and maps to InvalidVersion
                // instead of Error.
                if (ex.Message.ToUpper().StartsWith("THIS SOFTWARE IS NOT COMPATIBLE FOR THE HARDWARE PROVIDED"))
                {
                    OnBaseStationStatusChange(BaseStationStatus.StatusEnum.InvalidVersion);
                }
                else
                {
                    OnBaseStationStatusChange(BaseStationStatus.StatusEnum.Error);
                }
            }
            finally
            {
                // Cleared on every path so the next tick can try again.
                _isAttemptingToConnect = false;
            }
        }

        /// <summary>
        /// Stores the minimum and maximum keypad index in the user settings, saves them, and
        /// rebuilds the polling list if connected.
        /// </summary>
        public void SetIndexRangeToPoll(uint minIndexNumberToPoll, uint maxIndexNumberToPoll)
        {
            Settings.Default.MinIndexNumberToPoll = minIndexNumberToPoll;
            Settings.Default.MaxIndexNumberToPoll = maxIndexNumberToPoll;

            Settings.Default.Save();

            SetupClickPollingGroups();
        }

        public uint GetMinIndexNumberToPoll()
        {
            return Settings.Default.MinIndexNumberToPoll;
        }


        public uint GetMaxIndexNumberToPoll()
        {
            return Settings.Default.MaxIndexNumberToPoll;
        }

        /// <summary>
        /// Only when connected: updates the licensed handset limit, clears the receiver's keypad
        /// list, removes and re-adds one entry per block of 100 keypad IDs. Does nothing when the
        /// API object is missing or disconnected.
        /// </summary>
        private void SetupClickPollingGroups()
        {
            if (_baseStn != null && _baseStn.Connected)
            {
                _baseStationStatus.LicensedHandsetLimit = GetMaxLicensedHandsets();

                // delete all keypads off the polling list
                _baseStn.ClearKeypadList();

                Log.Info("ClickController - Deleting old polling groups");
                // i runs 0, 100, 200, 300, 400, so the IDs removed are "1", "101", "201", "301"
                // and "401".
                for (int i = 0; i < 500; i = i + 100)
                {
                    _baseStn.RemoveKeypadByID((i + 1).ToString());
                }

                // set up polling groups
                Log.Info("ClickController - setup polling group from 1 to 500");
                for (uint i = 0; i < 500; i = i + 100)
                {
                    // Adds the same five starting IDs (1, 101, 201, 301, 401) with serial "0", one
                    // per block.
                    _baseStn.AddKeypad("0",(int)i + 1, true);
                }
            }
        }

        /// <summary>
        /// Takes the larger of the dongle and file licence limits, counting an unlicensed source as
        /// 0, and caps the result at 500. Example: dongle 100 and file 250 give 250; a file
        /// allowing 1000 gives 500; neither licensed gives 0.
        /// </summary>
        private uint GetMaxLicensedHandsets()
        {
            uint maxNumHandsets = 0;
            
            if(_receiverDongleLicense != null && _receiverDongleLicense.IsLicensed)
            {
                maxNumHandsets = _receiverDongleLicense.MaxNumHandsets;
            }
            
            if(_receiverFileLicense != null && _receiverFileLicense.IsLicensed)
            {
                maxNumHandsets = Math.Max(maxNumHandsets, _receiverFileLicense.MaxNumHandsets);
            }

            return Math.Min(maxNumHandsets, 500);
        }

        /// <summary>
        /// Days left on the licence that GetReceiverLicenseType picks. The dongle value is used
        /// when the dongle is licensed and chosen; otherwise a licensed file belonging to the
        /// connected receiver (UID equals status Id) gives whole days from the current reading to
        /// its end date. Neither case gives null.
        /// </summary>
        private uint? GetReceiverLicenseRemainingDays()
        {
            if (_receiverDongleLicense != null && _receiverDongleLicense.IsLicensed
                && GetReceiverLicenseType() == BaseStationStatus.LicenseTypeEnum.Dongle)
            {
                return _receiverDongleLicense.RemainingDays;
            }

            if (_receiverFileLicense != null
                && _receiverFileLicense.IsLicensed 
                && _receiverFileLicense.ReceiverUID == BaseStationStatus.Id)
            {
                TimeSpan ts = default(TimeSpan);
                lock (_currentDateTime)
                {
                    // TimeSpan.Days drops the partial day: an end date 10 days and 5 hours away
                    // gives 10.
                    ts = _receiverFileLicense.ToDateTime - _currentDateTime.Now;
                }
                return (uint)ts.Days;
            }
            
            return default(uint?);
        }

        /// <summary>
        /// Licensed when either the dongle or the file licence reports licensed; the dongle is
        /// checked first.
        /// </summary>
        private bool IsReceiverLicensed()
        {
            if (IsReceiverLicensedWithDongle())
            {
                return true;
            }
            return _receiverFileLicense != null && _receiverFileLicense.IsLicensed;
        }

        private bool IsReceiverLicensedWithDongle()
        {
            return _receiverDongleLicense != null && _receiverDongleLicense.IsLicensed;
        }

        /// <summary>
        /// Picks whichever licensed source allows more handsets. The file wins ties, so with
        /// neither licensed (0 and 0) the type is File; the dongle wins only with strictly more,
        /// e.g. dongle 200 vs file 100.
        /// </summary>
        private BaseStationStatus.LicenseTypeEnum GetReceiverLicenseType()
        {
            uint maxHandsetsDongle = 0;
            uint maxHandsetsFile = 0;
            if (_receiverDongleLicense != null && _receiverDongleLicense.IsLicensed)
            {
                maxHandsetsDongle = _receiverDongleLicense.MaxNumHandsets;
            }
            if (_receiverFileLicense != null && _receiverFileLicense.IsLicensed)
            {
                maxHandsetsFile = _receiverFileLicense.MaxNumHandsets;
            }

            if (maxHandsetsFile >= maxHandsetsDongle)
            {
                return BaseStationStatus.LicenseTypeEnum.File;
            }
            return BaseStationStatus.LicenseTypeEnum.Dongle;
        }

        /// <summary>
        /// Lists every licensed XML licence file in the shared documents licence folder, creating
        /// the folder if needed. A file that throws while loading is logged and skipped; a failure
        /// reaching the folder gives an empty list.
        /// </summary>
        internal List<ReceiverFileLicense> GetAllLicenseFiles()
        {
            var licenses = new List<ReceiverFileLicense>();
            try
            {
                var directory = Path.Combine(Utils.GetTalreliaSharedDocumentsDirectory("TALRELIA"), "Licences");

                var di = Directory.CreateDirectory(directory);
                var fileNames = di.GetFiles("*.xml");
                foreach (var fileName in fileNames)
                {
                    try
                    {
                        // Each file is checked against the current time reading, so expired
                        // licences can drop out of the list.
                        var rl = ReceiverFileLicense.GetLicenseFromFile(fileName.FullName, _currentDateTime);
                        if (rl != null && rl.IsLicensed) licenses.Add(rl);
                    }
                    catch (Exception exception)
                    {
                        Log.Info("Exception during GetAllLicenseFiles : " + exception);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Info("Exception during GetAllLicenseFiles2 : " + e);
            }
            return licenses;
        }

        /// <summary>
        /// Poll tick: drains votes only while connected, under the same lock as BeginQuestion.
        /// </summary>
        private void TmrPollKeypads_Tick(object sender, EventArgs e) 
        {
            lock (this)
            {
                if (BaseStationStatus.Status == BaseStationStatus.StatusEnum.Connected)
                {
                    GetNewResponses();
                }
            }
        }

        /// <summary>
        /// Reads votes until the API returns an empty string, turning each valid line into a keypad
        /// entry that replaces any earlier entry for that serial. Valid keypads are sent together
        /// in one KeypadDataReceived event after the lock is released; a count change is reported
        /// when a serial is new.
        /// </summary>
        public void GetNewResponses() 
		{
			try
			{
				var keypadsToBroadcast = new List<TalreliaClickKeypad>();

				lock (this)
				{
					// Any non-empty start value makes the loop run at least once.
					var responses = "?";

					while (responses != string.Empty)
					{
						responses = _baseStn.GetNextKeypadVote();
						if (responses != string.Empty)
						{
							Log.Info(string.Format("Keypad response {0} ", responses));

							// Fields are split on '|'; at least 8 are needed: 0 serial, 1 keypad
							// ID, 2 time stamp, 3 version, 4 battery, 5 response, 6 question
							// number, 7 keypad type.
							var elements = responses.Split('|');

							if (elements.Length > 7)
							{
								var k = new TalreliaClickKeypad();

								// Serial must be exactly six upper-case hex characters; other
								// lines are logged and dropped.
								if (ValidateSerialNumber(elements[0]))
								{
									// The channel is taken from the receiver's current channel,
									// not from the vote line.
									k.Channel = _baseStn.BaseChannel;
									k.SerialNumber = elements[0];
									k.Version = elements[3];
									k.Response = elements[5];
									k.KeypadType = elements[7];
									// byte.Parse throws on a value outside 0 to 255 or not a
									// number; the exception reaches the outer catch, which logs
									// it.
									k.QuestionNumber = byte.Parse(elements[6]);
									int timeStamp;
									// Time stamp, keypad ID and battery keep their defaults when
									// their fields do not parse.
									if (int.TryParse(elements[2], out timeStamp)) k.TimeStamp = timeStamp;
									try
									{
										k.KeypadId = uint.Parse(elements[1]);
									}
									catch { }
									try
									{
										k.BatteryLevel = int.Parse(elements[4]);
									}
									catch { }

									var originalNum = _keypads.Count;

									// Remove then Add replaces the entry for the serial, so the
									// count only rises for a serial not seen before.
									_keypads.Remove(k.SerialNumber);
									_keypads.Add(k.SerialNumber, k);

									Log.Info(
										string.Format(
											"Keypad response added to list {0} {1} {2} {3} {4} {5}",
											k.SerialNumber, k.KeypadId, k.BatteryLevel, k.Alert,
											k.TimeStamp,
											k.Response));
									keypadsToBroadcast.Add(k);

									// Comparing counts before and after fires KeypadCountChanged
									// only for new serials, not for repeat votes.
									if (originalNum != _keypads.Count && KeypadCountChanged != null)
									{
										KeypadCountChanged(this, new EventArgs<uint>((uint)_keypads.Count));
									}
								}
								else
								{
									Log.Error("Received data from invalid keypad id : " + elements[0]);
								}
							}
							else
							{
								Log.Error("Received fewer fields than expected");
							}
						}
					}
				}

				if (keypadsToBroadcast.Count > 0)
				{
					if (KeypadDataReceived != null)
					{
						KeypadDataReceived(this, new EventArgs<List<TalreliaClickKeypad>>(keypadsToBroadcast));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Info(string.Format("ClickController - getNewResponses exception.\r\n{0}", ex));
			}
		}

        /// <summary>
        /// Disconnects and disposes the API object, and disposes the mutex in the same block; when
        /// the API object was never created, nothing is disposed. Exceptions are logged.
        /// </summary>
        public void Dispose()
        {
            if (_baseStn != null)
            {
                try
                {
                    _baseStn.Disconnect();
                    _baseStn.Dispose();
                    if (_mutex != null) _mutex.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Info("ClickController - Exception during dispose" + ex);
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary itself, not a copy; the lock covers only the return, so
        /// callers reading it later are not synchronised with polling.
        /// </summary>
        public Dictionary<string, TalreliaClickKeypad> GetKeypads()
        {
            lock (this)
            {
                return _keypads;
            }
        }

        /// <summary>
        /// Marks the keypad as alerting, adding it with battery level -1 when its serial is
        /// unknown, and reports it through KeypadAlertReceived.
        /// </summary>
        private void OnKeypadAlert(string baseNum, string serialNumber, int keypadID)
        {
            lock (this)
            {
                Log.Info("ClickController - OnKeypadAlert");
                TalreliaClickKeypad k;
                if (!_keypads.TryGetValue(serialNumber, out k))
                {
                    k = new TalreliaClickKeypad { KeypadId = (uint)keypadID, SerialNumber = serialNumber, Alert = true, BatteryLevel = -1 };
                    _keypads.Add(serialNumber, k);
                    if (KeypadCountChanged != null) KeypadCountChanged(this, new EventArgs<uint>((uint)_keypads.Count));
                }
                k.Alert = true;
                if (KeypadAlertReceived != null)
                {
                    KeypadAlertReceived(this, new EventArgs<TalreliaClickKeypad>(k));
                }
            }
        }

        /// <summary>
        /// Records a keypad that finished training: adds it if unknown, updates channel, ID and
        /// battery, raises KeypadTrained, then moves the training index on. Example: start index 1
        /// and three acks give 4, unless channel and start index were both 0 at StartTraining, when
        /// it stays 1.
        /// </summary>
        private void OnTrainingAck(string baseSerial, string serialNumber, int batteryLevel, string version, int baseID, int keypadID)
        {
            lock (this)
            {
                Log.Info(string.Format("ClickController - OnTrainingAck: base serial: {0} serial number: {1} battery level: {2} version: {3} baseId: {4} keypadId: {5}", baseSerial, serialNumber, batteryLevel, version, baseID, keypadID));
                TalreliaClickKeypad k;
                if (!_keypads.TryGetValue(serialNumber, out k))
                {
                    k = new TalreliaClickKeypad { KeypadId = (uint)keypadID, SerialNumber = serialNumber, BatteryLevel = batteryLevel };
                    _keypads.Add(serialNumber, k);
                    if (KeypadCountChanged != null) KeypadCountChanged(this, new EventArgs<uint>((uint)_keypads.Count));
                }
                k.Channel = baseID;
                k.KeypadId = (uint)keypadID;
                k.BatteryLevel = batteryLevel;

                if (KeypadTrained != null)
                {
                    KeypadTrained(this, new EventArgs<TalreliaClickKeypad>(k));
                }

                // increment track next training index
                if (!_isV3ClickDynamicSetup)
                {
                    _trainingIndex += 1;
                }
                if (TrainingIndexChanged != null)
                {
                    TrainingIndexChanged(this, new EventArgs<uint>((uint)_trainingIndex));
                }
            }
        }

        /// <summary>
        /// Answers a keypad's training request by assigning it the current training index and
        /// channel, only while training mode is on; requests outside training are only logged.
        /// </summary>
        private void OnTrainingRequest(string baseSerial, string serialNumber, int batteryLevel, string Version, int requestedBaseID, int currentBaseID, int group, int address)
        {
            Log.Info(string.Format("ClickController - OnTrainingRequest from keypad - base serial number: {0} serial number: {1} battery level: {2} version {3} requestedBase: {4} currentBase: {5} group: {6} address (keypad id): {7}", baseSerial, serialNumber, batteryLevel, Version, requestedBaseID, currentBaseID, group, address));
            lock (this)
            {
                if (_baseStationStatus.TrainingMode)
                {
                    Log.Info("Setting keypad - base serial number: {0} serial number: {1} trainingIndex: {2} trainingChannel: {3}", baseSerial, serialNumber, _trainingIndex,_trainingChannel);
                    _baseStn.TrainKeypad(serialNumber, _trainingIndex, _trainingChannel);
                }
            }
        }

        /// <summary>
        /// Central status setter: ignores a status equal to the current one, switches between the
        /// poll timer (Connected) and the connect timer (any other status), resets or fills status
        /// fields, stores the new status, then raises BaseStationStatusChanged.
        /// </summary>
        private void OnBaseStationStatusChange(BaseStationStatus.StatusEnum baseStationStatus)
        {
            try
            {
                if (baseStationStatus != BaseStationStatus.Status)
                {
                    Log.Info("ClickController - Base station status changed to " + baseStationStatus);
                    if (baseStationStatus == BaseStationStatus.StatusEnum.Connected)
                    {
                        _tmrPollKeypads.Start();
                        _tmrAttemptToConnectToBaseStation.Stop();
                    }
                    else
                    {
                        _tmrPollKeypads.Stop();
                        _tmrAttemptToConnectToBaseStation.Start();
                    }
                    if (baseStationStatus == BaseStationStatus.StatusEnum.Disconnected)
                    {
                        // Clearing the device list also reports a keypad count of 0; the polling
                        // list is not touched because the receiver is no longer connected.
                        ResetDeviceList();

                        // With no receiver only the dongle can give a licence, so the file licence
                        // is left out here.
                        _baseStationStatus.IsLicensed = IsReceiverLicensedWithDongle();
                        _baseStationStatus.Id = string.Empty;
                        _baseStationStatus.LicensedHandsetLimit = 0;
                        _baseStationStatus.Channel = 0;
                        _baseStationStatus.RemainingDays = default(uint?);
                        _baseStationStatus.TrainingMode = false;
                    }
                    else if (baseStationStatus == BaseStationStatus.StatusEnum.Connected)
                    {
                        _baseStationStatus.AddressingMode = _baseStn.AddressMode == ClickBase.AddrMode.Dynamic ? BaseStationStatus.ReceiverAddressingMode.Dynamic : BaseStationStatus.ReceiverAddressingMode.Static;
                        _baseStationStatus.Channel = _baseStn.BaseChannel;
                        _baseStationStatus.Id = _baseStn.BaseSerial;
                        _baseStationStatus.IsLicensed = IsReceiverLicensed();
                        _baseStationStatus.LicenseType = GetReceiverLicenseType();
                        _baseStationStatus.RemainingDays = GetReceiverLicenseRemainingDays();
                        _baseStationStatus.TrainingMode = false;
                        Log.Info("ClickController - New TALRELIA Click receiver detected on channel " + _baseStn.BaseChannel + ". Mode: " + _baseStn.AddressMode);
                    }
                    // Stored after the fields above, so subscribers of the event below see the
                    // complete status.
                    BaseStationStatus.Status = baseStationStatus;
                    _baseStationStatus.TrainingIndex = _trainingIndex;
                    if (BaseStationStatusChanged != null)
                    {
                        BaseStationStatusChanged(this, new EventArgs<BaseStationStatus>(_baseStationStatus));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Info(string.Format("ClickController - onBaseStationStatusChange exception.\r\n{0}", ex));
            }
        }

        /// <summary>
        /// Maps receiver error text to an action: connection-loss messages set Disconnected, a
        /// duplicate-keypad message removes and re-adds that keypad, and any other message sets
        /// Error. Both status changes also clear training mode.
        /// </summary>
        private void OnBaseStationError(string baseNum, string data)
        {
            lock (this)
            {
                try
                {
                    Log.Info("ClickController - OnBaseStationError - " + data);
                    // The first three prefixes are compared upper-cased; the last phrase is
                    // matched with its exact case.
                    if (data.ToUpper().StartsWith("USB CONNECTION LOST")
                        || data.ToUpper().StartsWith("SENDTOBASE FAILED!")
                        || data.ToUpper().StartsWith("NO RESPONSE FROM BASE")
                        || data.Contains("Error retrieving base description")
                        )
                    {
                        _baseStationStatus.TrainingMode = false;
                        OnBaseStationStatusChange(BaseStationStatus.StatusEnum.Disconnected);
                    }
                    else if (data.ToLower().Contains("keypad ") && data.ToLower().Contains("is already in the list"))
                    {
                        // try to remove and re-add it again
                        var removeKeypadNum = data.Split(' ')[2].Trim();
                        Log.Info(string.Format("ClickController - OnBaseStationError - reindexed keypad, removing {0} from list", removeKeypadNum));
                        _baseStn.RemoveKeypad(removeKeypadNum);
                        _baseStn.AddKeypad(removeKeypadNum);
                        // The local dictionary is not changed, so this reports the unchanged
                        // count.
                        if (KeypadCountChanged != null) KeypadCountChanged(this, new EventArgs<uint>((uint)_keypads.Count));
                    }
                    else
                    {
                        _baseStationStatus.TrainingMode = false;
                        OnBaseStationStatusChange(BaseStationStatus.StatusEnum.Error);
                    }
                }
                catch (Exception ex)
                {
                    Log.Info("ClickController - onBaseStationError exception : " + ex);
                }
            }
        }
        #endregion

        #region path events for license file changed
        /// <summary>
        /// Rename, create, change and delete events from the watcher all lead to the same reload;
        /// watcher events arrive on thread pool threads.
        /// </summary>
        private void FileSystemChanged_Rename(object sender, RenamedEventArgs e)
        {
            FileSystemChanged();
        }

        private void FileSystemChanged(object sender, FileSystemEventArgs e)
        {
            FileSystemChanged();
        }

        /// <summary>
        /// Re-reads the clock when the system time and the stored reading differ by more than a
        /// minute or are reversed, reloads the file licence for the current receiver, recomputes
        /// licence status, and rebuilds polling and notifies when a connected receiver's licence
        /// changed. Always ends by sending the current list of licensed files.
        /// </summary>
        private void FileSystemChanged()
        {
            lock (this)
            {
                // check if time is tampered with
                var timeDifference = new TimeSpan(1,0,0,0);
                lock (_currentDateTime)
                {
                    if (_currentDateTime != null)
                    {
                        timeDifference = DateTime.Now - _currentDateTime.Now;
                    }

                    // Example: stored 12:00:00 and system 12:02:00 gives 2 minutes, over the
                    // limit; system 11:59:59 gives a negative difference and also refreshes.
                    if (timeDifference.TotalMinutes > 1 || timeDifference.TotalSeconds < 0)
                    {
                        _tmrRefreshCurrentDateTime.Stop();
                        _currentDateTime = CurrentDateTime.GetCurrentDateTime();
                        StartTmrRefreshCurrentDateTime();
                    }
                        
                }
                Log.Info("ClickController - FileSystemChanged");
                // Skipped while Id is null; after a disconnect Id is an empty string, so the
                // licence lookup still runs.
                if (_baseStationStatus.Id != null)
                {
                    var wasLicensed = _baseStationStatus.IsLicensed;
                    // Old values are kept so the check below can tell whether anything a
                    // subscriber sees has changed.
                    var maxLicenseHandsets = _baseStationStatus.LicensedHandsetLimit;
                    var remainingDays = _baseStationStatus.RemainingDays;
                    _receiverFileLicense = ReceiverFileLicense.GetLicense(_baseStationStatus.Id, _currentDateTime);
                    _baseStationStatus.IsLicensed = IsReceiverLicensed();
                    _baseStationStatus.LicenseType = GetReceiverLicenseType();
                    _baseStationStatus.RemainingDays = GetReceiverLicenseRemainingDays();
                    // Only a connected receiver is updated; SetupClickPollingGroups refreshes
                    // LicensedHandsetLimit before the event is raised.
                    if (_baseStationStatus.Status == BaseStationStatus.StatusEnum.Connected &&
                        (wasLicensed != _baseStationStatus.IsLicensed ||
                         maxLicenseHandsets != GetMaxLicensedHandsets() ||
                         remainingDays != _baseStationStatus.RemainingDays))
                    {
                        SetupClickPollingGroups();

                        BaseStationStatusChanged(this, new EventArgs<BaseStationStatus>(_baseStationStatus));
                    }
                }
                if (ReceiverLicenseFilesChanged != null)
                {
                    ReceiverLicenseFilesChanged(this, new EventArgs<List<ReceiverFileLicense>>(GetAllLicenseFiles()));
                }
            }
        }
        #endregion

        #region Dongle license stuff
        
        /// <summary>
        /// Dongle callback: re-reads the licence when a dongle is inserted, otherwise marks the
        /// dongle unlicensed with 0 handsets, then recomputes status. Polling groups are rebuilt
        /// and subscribers notified only when licensed state or handset limit changed; remaining
        /// days alone do not trigger it.
        /// </summary>
        private void DongleStatusChanged(DongleStatus ds)
        {
            var wasLicensed = _baseStationStatus.IsLicensed;
            var maxLicenseHandsets = _baseStationStatus.LicensedHandsetLimit;
            if (ds == DongleStatus.DongleIn)
            {
                ReadDongle();
            }
            else
            {
                _receiverDongleLicense.IsLicensed = false;
                _receiverDongleLicense.MaxNumHandsets = 0;
            }
            
            _baseStationStatus.IsLicensed = IsReceiverLicensed();
            _baseStationStatus.LicenseType = GetReceiverLicenseType();
            _baseStationStatus.RemainingDays = GetReceiverLicenseRemainingDays();

            if (wasLicensed != _baseStationStatus.IsLicensed || maxLicenseHandsets != GetMaxLicensedHandsets())
            {
                SetupClickPollingGroups();
                BaseStationStatusChanged(this, new EventArgs<BaseStationStatus>(_baseStationStatus));
            }
        }
        
        /// <summary>
        /// Asks the licence checker for this product and version and stores licensed state, handset
        /// count and remaining days; -1 days is stored as null.
        /// </summary>
        private void ReadDongle()
        {
            uint maxNumHandsets;
            int daysRemaining;
            _receiverDongleLicense.IsLicensed = _licenseChecker.AmILicensed(ProductId.ClickHub, "5.20.0.1", out maxNumHandsets, out daysRemaining);
            _receiverDongleLicense.MaxNumHandsets = maxNumHandsets;
            _receiverDongleLicense.RemainingDays = daysRemaining == -1 ? (uint?)null : (uint)daysRemaining;
            Log.Info(string.Format("Dongle In : {0} licensed. {1} handsets. {2} days remaining.", _receiverDongleLicense.IsLicensed ? "is" : "is not", maxNumHandsets, daysRemaining));
        }

        #endregion

        /// <summary>
        /// Accepts exactly six characters from 0-9 and A-F. Example: "0A1B2C" passes; "0a1b2c"
        /// fails on lower case and "12345" fails on length.
        /// </summary>
        private bool ValidateSerialNumber(string serial)
        {
            if (serial.Length != 6)
                return false;
            //fail if non-hex characters are found

            const string compare = "0123456789ABCDEF";
            foreach (var ch in serial)
            {
                if (!compare.Contains(ch))
                    return false;
            }
            return true;
        }
    }
}
