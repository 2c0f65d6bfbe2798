/*
 * Drives one base device for handheld keypads through a Communication object over USB or TCP: it
 * keeps a 500-slot keypad serial table, sends configuration packets and turns incoming base
 * messages into queued votes and events. Each request clears a response flag or sets
 * WaitingForAcknowledge, then checkForResponse calls processKeypadData directly until that state
 * changes or a time limit passes; processKeypadData also runs on a 10 ms timer. Further timers
 * send queued keypad text, expire partial multi-packet votes, drain error lists and probe TCP
 * links. Callers pass ValidateAPI before GetAvailableBases or Connect, then configure, ask
 * questions, read votes and disconnect.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Windows.Forms;
using VelleRa.Packets.MTC11;
using VelleRa.Packets.MTC13;
using VelleRa.Packets.MTC14;
using VelleRa.Packets.MTC15;
using VelleRa.Packets.MTC16;
using VelleRa.Packets.MTC17;
using VelleRa.Packets.MTC18;
using VelleRa.Packets.MTC19;
using VelleRa.Packets.MTC1D;
using VelleRa.Packets.MTC20;
using VelleRa.Packets.MTC21;
using VelleRa.Packets.MTC22;
using VelleRa.Packets.MTC23;
using VelleRa.Packets.MTC24;
using VelleRa.Packets.MTC27;
using VelleRa.Packets.MTC28;

namespace VelleRa
{
	[LicenseProvider(typeof(ClickLicenseProvider))]
	public partial class ClickBase : IDisposable
	{
		#region Constants

		/// <summary>
		/// The two sizes multiply to 500, the highest keypad ID. Arrays indexed by ID use 1 through
		/// 500, and an ID maps to group (ID - 1) / 100 and an address within that group, so ID 250
		/// is group 2, address 50.
		/// </summary>
		private const int MAXBASEGROUPS = 5;
		private const int KEYPADSPERGROUP = 100;
		/// <summary>
		/// Marks a free slot in IntKeypadList; a slot holding 0 is a separate case, the zero-serial
		/// entry.
		/// </summary>
		private const int NONEXISTANTKEYPAD = -1;
		/// <summary>
		/// Period in milliseconds for the stateTimer and CommTimer polling callbacks, which both
		/// restart themselves with 10 ms after each pass.
		/// </summary>
		private const int TIMEOUTVALUE = 10;
		/// <summary>
		/// Disconnect skips sending its TMTC18 packet to the base when KeepAliveTries equals this
		/// value.
		/// </summary>
		private const int MAXKEEPALIVETRIES = 2;
		/// <summary>
		/// Separates the fields of the vote string built by GetNextKeypadVote.
		/// </summary>
		private const string VoteDelimiter = "|";

		#endregion

		#region Fields

		private License license;
		private byte[] Key;
		private byte[] IV;
		private bool keypadHideVote;
		private bool keypadAlertEnabled;
		private bool keypadLowBatteryNotification;
		private bool keypadLoginEnabled;
		private bool keypadsPowerDown;
		private bool keypadBacklight;
		private bool debugEnabled;
		private bool errorsEnabled;
		private bool connected;
		private bool receiveArrowOnAnyBase;
		private bool showReceived;
		private bool showSending;
		private bool autoConnect;
		private bool exceptionsEnabled;
		private bool authentication;
		private bool showAnswer;
		private bool forceMenu;
		private bool beepKeypads;
		private bool keypadsOutOfRange;
		private bool keyLockFeedback;
		private bool secureLogin;
		private bool sMSEntry;
		private bool msgAckEnabled;
		private bool automateQuestionNumber;
		private bool hideBatteryIcon;
		private bool scrollFaster;
		private bool hideAntennaIcon;
		/// <summary>
		/// Set by processKeypadData when the base replies with an error; checkForResponse stops
		/// waiting when it is set and returns Error.
		/// </summary>
		private bool BaseErrorMessage;
		/// <summary>
		/// Three reply flags indexed by TResponseType values. A requester clears its slot and
		/// sends, and checkForResponse waits until processKeypadData sets it. processKeypadData
		/// clears all three before handling each message, so a flag survives only until the next
		/// message is processed.
		/// </summary>
		private bool[] responseType;
		/// <summary>
		/// True while checkForResponse waits for an acknowledge. During that time processKeypadData
		/// only scans for acknowledge messages and leaves others queued, and sendKeypadMessages
		/// skips its pass.
		/// </summary>
		private bool WaitingForAcknowledge;
		private bool GotBaseProperties;
		/// <summary>
		/// True while processKeypadData handles a join or login request, so AddKeypad skips its
		/// per-add scanning-range update and a single update is sent after processRequest returns.
		/// </summary>
		private bool FromJoinRequest;
		private bool powerKeyDisabled;
		/// <summary>
		/// Read by LockKeys to choose the lock group code and the unlock flag; UnlockKeys sets it
		/// around its LockKeys call.
		/// </summary>
		private bool FromUnlock;
		private bool NoTimeout;
		/// <summary>
		/// Stays false until ValidateAPI accepts the license bytes; GetAvailableBases and Connect
		/// throw while it is false.
		/// </summary>
		private bool Validated;
		/// <summary>
		/// Cleared by processTCPKeepAlive before its probe and set by processKeypadData when any
		/// TCP message arrives; the probe counts as answered once it turns true.
		/// </summary>
		private bool ResponseReceived;
		private bool keepAliveEnabled;
		private TTrainingMode trainingMode;
		private int baseID;
		private int communicationTimeout;
		private int baseChannel;
		private int maxKeypadsAllowed;
		private int seqLinkPackets;
		private int answerPackets;
		private int messagePackets;
		private int tCPPort;
		/// <summary>
		/// Output of IsKeypadInList: the slot holding the serial it found, otherwise the first free
		/// slot, which is 501 when no slot is free. AddKeypad, SendMsgBySerial, KeypadLoginResult
		/// and processRequest read it right after that call.
		/// </summary>
		private int FoundKeypadIndex;
		/// <summary>
		/// Slot 0 holds the keypad count, and slots 1 to 500 hold the serial number assigned to
		/// that keypad ID as an int; -1 means free and 0 is the zero-serial entry, stored but never
		/// counted.
		/// </summary>
		private int[] IntKeypadList;
		/// <summary>
		/// Handle returned by Communicator.Connect; Connect treats null as a failed connection.
		/// </summary>
		private unsafe void* FTHandle;
		private int sMSVoteTimeout;
		private int productID;
		private int baseGroup;
		private int SendTimeOut;
		/// <summary>
		/// Running count of non-zero serials in IntKeypadList; every change is copied into slot 0
		/// so KeypadListCount and IsKeypadInList see it.
		/// </summary>
		private int NumberOfKeypads;
		/// <summary>
		/// Question number sent with BeginQuestion; incremented per question when
		/// AutomateQuestionNumber is set, otherwise taken from the caller.
		/// </summary>
		private int QuestionNumber;
		private int numberOfMessages;
		/// <summary>
		/// Counter that processTCPKeepAlive raises before a forced Disconnect and clears
		/// afterwards.
		/// </summary>
		private int KeepAliveTries;
		private int tcpKeepAliveTimeout;
		private string keypadList;
		private string controlVersion;
		private string baseVersion;
		private string baseSerial;
		private string baseName;
		private string tCPAddress;
		private string customSoftKeys;
		private string model;
		private string customMessage;
		private string baseSession;
		private TAddressMode addressMode;
		private TOpMethod keypadBacklightOpMethod;
		private TOnTimer keypadBacklightOnTimer;
		private TBasePowerLevel powerLevel;
		private TBand avoidWifi;
		private TMenuAccess menuAccess;
		private TCommType CommType;
		private TPingTimer pingTimer;
		private TDynamicAddressTimeout dynamicAddressTimeout;
		private TPowerTimer keypadPowerTimer;
		private TimerCallback msgTimerDelegate;
		private System.Threading.Timer SendLongDataTimer;
		/// <summary>
		/// One outgoing text record per keypad ID, at index ID - 1. TimeSent equal to InitTime
		/// means queued or idle; any later time marks when the batch holding the message was sent.
		/// </summary>
		private TMessageRecord[] KeypadMsgs;
		private TimerCallback SMSTimerDelegate;
		private System.Threading.Timer SMSVoteTimer;
		private TimerCallback SendDataTimerDelegate;
		private System.Threading.Timer SendDataTimer;
		private TimerCallback CommTimerDelegate;
		private System.Threading.Timer CommTimer;
		private System.Threading.Timer TCPKeepAlive;
		private AutoResetEvent reset;
		private System.Threading.Timer stateTimer;
		private TimerCallback timerDelegate;
		/// <summary>
		/// Fixed construction time used as a sentinel in KeypadMsgs; comparisons against it
		/// separate idle or queued records from ones in flight.
		/// </summary>
		private DateTime InitTime;
		private TMTC10 KeypadSession;
		private TMTC11 KeypadQuestionOptions;
		private TMTC19 CustomKeys;
		/// <summary>
		/// Parser for incoming base messages; FormatData fills its flags and data blocks, and
		/// processKeypadData reads them after each message.
		/// </summary>
		private TBaseToPC BaseToPC;
		/// <summary>
		/// Transport wrapper used for every send and receive; GetAvailableBases replaces it with a
		/// fresh instance and Connect creates one if it is null.
		/// </summary>
		private Communication Communicator;
		/// <summary>
		/// Partial multi-packet votes waiting for their remaining packets, matched by
		/// processKeypadData on serial number and question number; chkSMSVotes expires entries
		/// older than sMSVoteTimeout.
		/// </summary>
		private List<TVotes> MultiVotes;
		/// <summary>
		/// Queue of completed votes filled by processKeypadData and emptied by GetNextKeypadVote.
		/// </summary>
		private ThreadSafeResponseList KeypadResponses;
		private readonly ASCIIEncoding Enc;
		/// <summary>
		/// While true, checkForResponse suppresses its no-response error; Connect(address, port)
		/// sets it for the first TCP attempt and Disconnect sets it too.
		/// </summary>
		private bool FirstTimeThrough;

		#endregion

		#region Constructor's Destructor

		/// <summary>
		/// Allocates the keypad tables and timers and sets API defaults; no base is contacted until
		/// a Connect call. The license check runs here, while Validated still needs ValidateAPI.
		/// </summary>
		public ClickBase()
		{
			this.Enc = new ASCIIEncoding();
			this.Key = new byte[16];
			this.IV = new byte[16];
			// LicenseManager.Validate throws a LicenseException when the ClickLicenseProvider
			// grants no license, so construction fails in that case; the returned License is kept
			// for ValidateAPI and released by Dispose.
			license = LicenseManager.Validate(typeof(ClickBase), this);
			this.Validated = false;

			this.Communicator = new Communication();
			this.BaseToPC = new TBaseToPC();
			this.KeypadSession = new TMTC10();
			this.KeypadQuestionOptions = new TMTC11();
			this.CustomKeys = new TMTC19();
			this.InitTime = DateTime.Now;

            this.MultiVotes = new List<TVotes>();
            this.KeypadResponses = new ThreadSafeResponseList();

			// 500 IDs plus slot 0 for the count gives 501 entries.
			this.IntKeypadList = new int[MAXBASEGROUPS * KEYPADSPERGROUP + 1];     // Each index is a corresponding ID and will have a keypad SN for a value in hex
			this.responseType = new bool[3];

			for (int x = 0; x < 3; ++x) Convert.ToBoolean(this.responseType[x] = false);

			// Record x serves keypad ID x + 1; the same loop marks every ID slot from 1 to 500 as
			// free.
			this.KeypadMsgs = new TMessageRecord[500];
			for (int x = 0; x < 500; ++x)
			{
				this.KeypadMsgs[x] = new TMessageRecord();
				this.KeypadMsgs[x].KeypadMsg = String.Empty;
				// TimeSent equal to InitTime with an empty message marks the record as idle for
				// sendKeypadMessages.
				this.KeypadMsgs[x].TimeSent = this.InitTime;
				this.IntKeypadList[x + 1] = NONEXISTANTKEYPAD;		// Initialize all entries to -1 - non existant
			}
			this.IntKeypadList[0] = 0;							// Default number of keypads to 0

			// Passed as state to every timer; the callbacks shown ignore their argument.
			this.reset = new AutoResetEvent(false);

			this.msgTimerDelegate = new TimerCallback(sendKeypadLongMessages);
			// A due time and period of -1 create the timer disabled; Connect and SendMsgBySerial
			// start it at 80 ms.
			this.SendLongDataTimer = new System.Threading.Timer(this.msgTimerDelegate, this.reset, -1, -1);
            this.SMSTimerDelegate = new TimerCallback(chkSMSVotes);
            this.SMSVoteTimer = new System.Threading.Timer(this.SMSTimerDelegate, this.reset, -1, -1);
            this.SendDataTimerDelegate = new TimerCallback(sendKeypadMessages);
			// Created disabled; sendKeypadMessages re-arms it at 50 ms intervals after the passes
			// that send or find nothing.
			this.SendDataTimer = new System.Threading.Timer(this.SendDataTimerDelegate, this.reset, -1, -1);
			this.timerDelegate = new TimerCallback(processKeypadData);
			// Started at once, so processKeypadData runs every 10 ms even before a connection and
			// returns immediately while the Communicator is not connected.
			this.stateTimer = new System.Threading.Timer(this.timerDelegate, this.reset, TIMEOUTVALUE, TIMEOUTVALUE);
			this.CommTimerDelegate = new TimerCallback(processCommMessages);
			// Also started at once, so error lists from the transport are drained every 10 ms.
			this.CommTimer = new System.Threading.Timer(this.CommTimerDelegate, this.reset, TIMEOUTVALUE, TIMEOUTVALUE);
			// The field is reused for the keep-alive callback; stateTimer already holds its own
			// delegate, so reassigning the field does not change it. Connect starts this timer for
			// TCP only.
			this.timerDelegate = new TimerCallback(processTCPKeepAlive);
			this.TCPKeepAlive = new System.Threading.Timer(this.timerDelegate, this.reset, -1, -1);

			this.SendTimeOut = 1200;
			this.WaitingForAcknowledge = false;
			this.NumberOfKeypads = 0;
			this.QuestionNumber = 0;
			this.FromJoinRequest = false;
			this.FromUnlock = false;
			// Copied into the Communicator when GetAvailableBases or Connect prepares it.
			this.communicationTimeout = 3000;
			this.keypadAlertEnabled = true;
			// Format F with the invariant culture gives two decimals, so the version string is
			// 1.52 whatever the local decimal separator.
			this.controlVersion = (1.52).ToString("F", CultureInfo.InvariantCulture);
			// None makes Connect fall back to USB unless SetBaseInterfaceType or Connect(address,
			// port) chose another type.
			this.CommType = TCommType.None;

			// An empty session lets Connect adopt the session stored in the base; a non-empty one
			// is pushed back to the base on connect.
			this.baseSession = String.Empty;

			// Defaults for API
			this.maxKeypadsAllowed = MAXBASEGROUPS * KEYPADSPERGROUP;
            this.ResponseReceived = false;
            // Partial multi-packet votes older than 40000 ms are reported by chkSMSVotes through
            // OnSMSVoteTimeout and dropped.
            this.sMSVoteTimeout = 40000;
            this.trainingMode = TTrainingMode.Normal;
            this.KeepAliveTries = 0;
            this.debugEnabled = false;
            this.customSoftKeys = String.Empty;
            this.keepAliveEnabled = false;
            this.tcpKeepAliveTimeout = 4000;
            this.errorsEnabled = true;
            this.FirstTimeThrough = false;
        }

		/// <summary>
		/// Releases the license held by this instance.
		/// </summary>
		public void Dispose()
		{
			// Only the license is released; a second call finds it null and skips straight to
			// SuppressFinalize.
			if (this.license != null)
			{
				this.license.Dispose();
				this.license = null;
			}
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Accessors

        /// <summary>
        /// Gets the next keypad vote.
        /// </summary>
        /// <returns>The next keypad vote.  String format is Serial Number|Address|TimeStamp|Firmware Version|Battery Level|Message|Question Number|Keypad Type</returns>
        public string GetNextKeypadVote()
		{
            // Returns an empty string when no vote is queued.
            string vote = String.Empty;
            TKeypadResponse kpResponse;
			if (this.KeypadResponses.Count() > 0)
			{
				kpResponse = this.KeypadResponses.ReadNext();
                // Eight fields in the order
                // Serial|Address|TimeStamp|Firmware|Battery|UserData|Question|KeypadType; a vote
                // from serial 00A1B2 at ID 5 starts with 00A1B2|5|. The serial is the six-digit
                // hex form built in processKeypadData.
                vote = kpResponse.SerialNumber + VoteDelimiter + kpResponse.Address + VoteDelimiter + kpResponse.TimeStamp + VoteDelimiter + kpResponse.FirmwareVersion +
                    VoteDelimiter + kpResponse.BatteryLevel + VoteDelimiter + kpResponse.UserData + VoteDelimiter + kpResponse.QuestionNumber + VoteDelimiter + kpResponse.KeypadType;
                // Removes the entry just read so the next call returns the following vote.
                this.KeypadResponses.Delete(0);
			}
			// Strips NUL characters from both ends of the assembled string.
			return vote.Trim('\0');
		}

        /// <summary>
        /// Status of training mode
        /// </summary>
		public TrainMode TrainingMode
		{
			// Casts the internal enum by numeric value; SetToTraining stores it only after the
			// base acknowledges.
			get { return (TrainMode)this.trainingMode; }
		}

        /// <summary>
        /// Number of votes waiting in queue to be read.
        /// </summary>
        /// <returns>The number of votes waiting in queue.</returns>     
		public int NumberOfKeypadVotes
		{
            // Counts votes already reassembled and queued; partial multi-packet votes still in
            // MultiVotes are not included.
            get { return this.KeypadResponses.Count(); }
		}

        /// <summary>
        /// Get the session assigned during communication initialization.
        /// </summary>
        /// <returns>the current session.</returns>
		public string SessionName
		{
			get
			{
				return baseSession;
			}
		}

        /// <summary>
        /// Gets a list of activated keypads.
        /// </summary>
        /// <returns>The list of keypad serial numbers and associated keypad ID.  String includes : (Serial Number " IDnumber,")</returns>            
        public string KeypadList
        {
            get
            {
                // Builds entries as six-digit hex serial, a space and the ID, joined with commas;
                // ID 3 holding 0xA1B2 gives the entry 00A1B2 3.
                string sTempString = String.Empty;
                try
                {
                    // Scans all 500 ID slots in ID order, so the output is sorted by ID.
                    for (int i = 1; i <= MAXBASEGROUPS * KEYPADSPERGROUP; ++i)
                    {
                        // Free slots (-1) and the zero-serial entry (0) are left out.
                        if (this.IntKeypadList[i] != NONEXISTANTKEYPAD && this.IntKeypadList[i] != 0)
                        {
                            sTempString = sTempString + String.Format("{0} {1},", this.IntKeypadList[i].ToString("X").PadLeft(6, '0'), i);
                        }
                    }
                    if (sTempString.Length > 0)
                    {
                        // Removes the trailing comma; with no keypads the result is an empty
                        // string.
                        sTempString = sTempString.TrimEnd(',');        // Trim the last comma
                    }
                }
                catch (Exception e)
                {
                    // FireError can itself throw when ExceptionsEnabled is set, in which case no
                    // empty string is returned.
                    this.FireError("KeypadList: " + e.Message);
                    return String.Empty;
                }
                return sTempString;
            }
        }

        /// <summary>
        /// Get the software version of the interface.
        /// </summary>
        /// <returns>The control version.</returns>
		public string ControlVersion
		{
			get
			{
				return this.controlVersion;
			}
		}

        /// <summary>
        /// Sets/Gets enable or disable debugging
        /// </summary>
        /// <returns>Current value of debugEnabled</returns>        
        public bool DebugEnabled
		{
			get { return debugEnabled; }
            // Also copied into the Communicator's DebugEventsEnabled when GetAvailableBases or
            // Connect prepares it; a later change does not reach an existing connection.
            set { debugEnabled = value; }
		}

        /// <summary>
        /// Determines if TCPKeepAlive Message is enabled
        /// </summary>
        public bool TCPKeepAliveEnabled
        {
            get
            {
                return this.keepAliveEnabled;
            }
            set
            {
                // Read on each processTCPKeepAlive tick, so a change takes effect at the next
                // 5-second probe.
                this.keepAliveEnabled = value;
            }
        }


        /// <summary>
        /// Enable/disable API to send error data to error event (exceptions still OK).
        /// </summary>
        /// <returns>True or False value of current enable state.</returns>
        public bool ErrorsEnabled
		{
			get { return errorsEnabled; }
            // Controls only delivery to OnError; FireError still throws when ExceptionsEnabled is
            // true. Copied to the Communicator's ErrorEventsEnabled at connect time.
            set { errorsEnabled = value; }
		}

        /// <summary>
        /// Get/Set the timout value in milliseconds of possible communication responses from the device.   Default is 3000mSec
        /// </summary>        
        public int CommunicationTimeout
        {
            get { return communicationTimeout; }
            // Only stored here; the value reaches the Communicator when GetAvailableBases or
            // Connect prepares it, and checkForResponse uses its own fixed limits.
            set { communicationTimeout = value; }
        }

        /// <summary>
        /// Get the current state of the communication link.
        /// </summary>
        /// <returns>True or False value indicating current comm link state.</returns>
        public bool Connected
		{
			// Cached flag updated by Connect, Disconnect and processCommMessages rather than read
			// live from the Communicator.
			get { return connected; }
		}

        /// <summary>
        /// Get count of current keypad list
        /// </summary>        
        public int KeypadListCount
        {
            get
            {
                try
                {
                    // Slot 0 of IntKeypadList, kept equal to NumberOfKeypads by the add and remove
                    // methods.
                    return IntKeypadList[0];
                }
                catch (Exception ex)
                {
                    FireError("KeypadListCount: " + ex.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// toggle keypad hide vote.  Value set to true will mask votes.
        /// </summary>
        public bool KeypadHideVote
        {
        	get
        	{ 
        		return keypadHideVote;
        	}
        	set
        	{
                // Same pattern as most setters below: store the new value, resend the whole TMTC3
                // block built from all cached setup fields, and restore the old value if the send
                // or acknowledge fails, including when no base is connected.
                FireDebug("Set KeypadHideVote: " + value.ToString());
                bool oldValue = keypadHideVote;
                keypadHideVote = value;
                if (!updateSystemSetup())
                {
                    keypadHideVote = oldValue;
                    FireError("Unable to update keypad hide vote.");
                }
        	}
        }

        /// <summary>
        /// Determines whether keypad alerts are supported and send the associated event.
        /// </summary>
        public bool KeypadAlertEnabled
        {
            get
            {
                return keypadAlertEnabled;
            }
            set
            {
                FireDebug("Set KeypadAlertEnabled: " + value.ToString());
                // Only local: BeginQuestion sets the alert key when true, and processKeypadData
                // raises OnKeypadAlert only when true.
                keypadAlertEnabled = value;
            }
        }

        /// <summary>
        /// Determines whether low battery notifications are supported and will fire a warning event.
        /// </summary>
        public bool KeypadLowBatteryNotification
        {
            get
            {
                return keypadLowBatteryNotification;
            }
            set
            {
                FireDebug("Set keypadLowBatteryNotification: " + value.ToString());
                keypadLowBatteryNotification = value;
            }
        }

        /// <summary>
        /// toggle enable or disable physical keypad logins at keypads when connected to base.
        /// </summary>
        public bool KeypadLoginEnabled
        {
        	get
        	{ 
        		return this.keypadLoginEnabled;
        	}
        	set
        	{
                FireDebug("Set KeypadLoginEnabled: " + value.ToString());
                bool oldValue = this.keypadLoginEnabled;
                this.keypadLoginEnabled = value;
                // Sent as the Login field of TMTC3; processRequest also reads it to choose between
                // raising OnKeypadLogin and refusing the login.
                if (!this.updateSystemSetup())
                {
                    this.keypadLoginEnabled = oldValue;
                    FireError("Unable to update keypad login enabled.");
                }
        	}
        }

        /// <summary>
        /// toggle enable/disable keypads powering down when idle.
        /// </summary>
        public bool KeypadsPowerDown
        {
        	get
        	{ 
        		return this.keypadsPowerDown;
        	}
        	set
        	{
                FireDebug("Set KeypadsPowerDown: " + value.ToString());
                bool oldValue = this.keypadsPowerDown;
                this.keypadsPowerDown = value;
                // Goes to the base through the TMTC12 scanning-range packet rather than TMTC3, so
                // keypadsOutOfRange, scrollFaster and powerKeyDisabled are resent with it.
                if (!this.determineOptimalScanningRange(true))
                {
                    this.keypadsPowerDown = oldValue;
                    this.FireError("Unable to power down keypads!");
                }
        	}
        }
        
        /// <summary>
        /// Get/Set Keypad Backlight Power
        /// </summary>
        public bool KeypadBacklight
        {
            get
            {
                return this.keypadBacklight;
            }
            set
            {
                FireDebug("Set KeypadBacklight: " + value.ToString());
                bool oldValue = this.keypadBacklight;
                this.keypadBacklight = value;
                if (!updateSystemSetup())
                {
                    this.keypadBacklight = oldValue;
                    FireError("Unable to update keypad backlight.");
                }
            }
        }

        /// <summary>
        /// Get the base version.
        /// </summary>
        public string BaseVersion
        {
            get
            {
                return this.baseVersion;
            }
        }

        /// <summary>
        /// Get the base serial number.
        /// </summary>
        public string BaseSerial
        {
            get
            {
                return this.baseSerial;
            }
        }

        /// <summary>
        /// Get / Set the channel of the base.
        /// </summary>
        public int BaseChannel
        {
            get
            {
                return this.baseChannel;
            }

            set
            {
                FireDebug("Set BaseChannel: " + value.ToString());
                // Only channels 1 to 31 are accepted; other values leave the channel unchanged and
                // raise an error.
                if ((value >= 1) && (value <= 31))
                {
                    int oldValue = this.baseChannel;
                    this.baseChannel = value;
                    // The channel travels as the BaseID byte of TMTC3.
                    if (!this.updateSystemSetup())
                    {
                        this.baseChannel = oldValue;
                        FireError("Unable to update the system base channel.");
                    }
                }
                else
                {
                    FireError("Invalid base channel set!  Valid values 1 - 31.");
                }
            }
        }

        /// <summary>
        /// Get / Set base name   Default is BaseXXXXXX where XXXXXX is the middle 6 characters of the Serial Number
        /// </summary>
        public string BaseName
        {
            get
            {
                // Read from the saved-properties block the base reported, not from a local field.
                return BaseToPC.BasePropsSaved.BaseName;
            }

            set
            {
                // A null value is ignored without any error.
                if (value == null)
                {
                    return;
                }
                FireDebug("Set BaseName: " + value);
                TMTC4 tempCommand = new TMTC4();
                // Accepts 1 to 24 characters; the name is sent on its own in a TMTC4 packet and
                // stored locally only after the base acknowledges.
                if (value.Length <= 24 && value.Length >= 1)
                {
                    tempCommand.BaseName = value;
                    byte[] byteArrayOut = tempCommand.GetSendBytes();
                    if (this.sendToBase(byteArrayOut) == false)
                    {
                        this.FireError("Base name not saved.  Unable to send to base!");
                    }
                    else if (this.checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
                    {
                        this.FireError("Base name not saved.  No acknowledge from the base!");
                    }
                    else
                    {
                        BaseToPC.BasePropsSaved.BaseName = value;
                    }
                }
                else
                {
                    this.FireError("Invalid BaseName.  BaseName may not be empty nor exceed 24 characters.");
                }
            }
        }

        /// <summary>
        /// Get / Set the base address mode.
        /// </summary>
        public AddrMode AddressMode
        {
            get
            {
                return (AddrMode)this.addressMode;
            }

            set
            {
                this.FireDebug("Set AddressMode: " + value.ToString());
                AddrMode oldValue = (AddrMode)this.addressMode;
                // The public enum is cast to TAddressMode by number. The mode decides whether
                // AddKeypad(serial) overwrites at the found slot and how processRequest and
                // KeypadLoginResult address keypads.
                this.addressMode = (TAddressMode)value;
                // Resends the whole TMTC6 block built from all cached default-behaviour fields.
                if (!updateBaseDefaultBehavior())
                {
                    this.addressMode = (TAddressMode)oldValue;
                    FireError("Unable to update address mode!");
                }
            }
        }

        /// <summary>
        /// Get / Set the keypad backlight operation method.
        /// </summary>
        public OpMethod KeypadBacklightOpMethod
        {
            get
            {
                return (OpMethod)this.keypadBacklightOpMethod;
            }

            set
            {
                FireDebug("Set KeypadBacklightOpMethod: " + value.ToString());
                TOpMethod tempOpMethod = this.keypadBacklightOpMethod;
                this.keypadBacklightOpMethod = (TOpMethod)value;
                if (!this.updateSystemSetup())
                {
                    this.keypadBacklightOpMethod = tempOpMethod;
                    this.FireError("Unable to update the keypad backlight operation method.");
                }
            }
        }

        /// <summary>
        /// Get / Set the keypad cycle power to backlight on timeout.
        /// </summary>
        public OnTimer KeypadBacklightOnTimer
        {
            get
            {
                return (OnTimer)this.keypadBacklightOnTimer;
            }
            set
            {
                FireDebug("Set KeypadBacklightOnTimer: " + value.ToString());
                TOnTimer tempOnTimer = this.keypadBacklightOnTimer;
                this.keypadBacklightOnTimer = (TOnTimer)value;
                if (!this.updateSystemSetup())
                {
                    this.keypadBacklightOnTimer = tempOnTimer;
                    this.FireError("Unable to update the keypad backlight timer.");
                }
            }
        }

        /// <summary>
        /// Enable/disable keypad authentication. 
        /// By setting to true, keypads must be in the keypad list in order to have their votes accepted; otherwise they will be dumped.
        /// </summary>
        public bool Authentication
        {
            get
            {
                return this.authentication;
            }

            set
            {
                FireDebug("Set Authentication: " + value.ToString());
                // Only local: when true, processKeypadData logs out and drops votes from serials
                // missing from the list and processRequest refuses their logins; when false,
                // unknown voters are added to the list.
                this.authentication = value;
            }
        }

        /// <summary>
        /// Get / Set the power outpupt level of the base.
        /// </summary>
        public BasePowerLevel PowerLevel
        {
            get
            {
                return (BasePowerLevel)this.powerLevel;
            }

            set
            {
                FireDebug("Set PowerLevel: " + value.ToString());
                TBasePowerLevel oldPowerLevel = this.powerLevel;
                this.powerLevel = (TBasePowerLevel)value;
                if (!updateBaseDefaultBehavior())
                {
                    this.powerLevel = oldPowerLevel;
                    FireError("Unable to update power level!");
                }
            }
        }

        /// <summary>
        /// Get / Set the UnLicensedRFChannel used by the base.
        /// </summary>
        public Band AvoidWifi
        {
            get
            {
                return (Band)this.avoidWifi;
            }

            set
            {
                FireDebug("Set AvoidWifi: " + value.ToString());
                TBand oldWifi = this.avoidWifi;
                this.avoidWifi = (TBand)value;
                if (!updateBaseDefaultBehavior())
                {
                    this.avoidWifi = oldWifi;
                    FireError("Unable to update avoid wifi settings!");
                }
            }
        }

        /// <summary>
        /// Enable/disable API to throw exceptions to unhandled event handler or debug.
        /// </summary>
        public bool ExceptionsEnabled
        {
            get
            {
                return this.exceptionsEnabled;
            }
            set
            {
                FireDebug("Set ExceptionsEnabled: " + value.ToString());
                // When true every FireError call throws after any OnError delivery, so the calling
                // method is left at that point.
                this.exceptionsEnabled = value;
            }
        }

        /// <summary>
        /// Get/Set Maximum number of keypads that may be associated with base.   
        /// Value may be 1 - 500 and defaults at startup to 500.  Send 10 for no remote list scenarios.
        /// </summary>
        public int MaxKeypadsAllowed
        {
            get
            {
                return this.maxKeypadsAllowed;
            }
            set
            {
                FireDebug("Set MaxKeypadsAllowed: " + value.ToString());
                // Only stored locally; AddKeypad checks it before growing the list and LockKeys
                // uses it to size its scan. Lowering it removes no keypad already listed.
                if ((value >= 1) && (value <= 500))
                {
                    this.maxKeypadsAllowed = value;
                }
                else
                {
                    FireError("Invalid max keypad value.  Valid values are 1 - 500.");
                }
            }
        }

        /// <summary>
        /// Get / Set the availability of the base menu system for keypads.
        /// </summary>
        public MnuAccess MenuAccess
        {
            get
            {
                return (MnuAccess)this.menuAccess;
            }

            set
            {
                FireDebug("Set MenuAccess: " + value.ToString());
                TMenuAccess oldMenuAccess = this.menuAccess;
                this.menuAccess = (TMenuAccess)value;
                if (!updateBaseDefaultBehavior())
                {
                    this.menuAccess = oldMenuAccess;
                    FireError("Unable to update the menu access!");
                }
            }
        }

        /// <summary>
        /// Get/Set the state of receive arrow on any base.
        /// </summary>
        public bool ReceiveArrowOnAnyBase
        {
            get
            {
                return this.receiveArrowOnAnyBase;
            }

            set
            {
                FireDebug("Set ReceiveArrowOnAnyBase: " + value.ToString());
                bool prevSetting = this.receiveArrowOnAnyBase;
                this.receiveArrowOnAnyBase = value;
                if (!updateBaseDefaultBehavior())
                {
                    this.receiveArrowOnAnyBase = prevSetting;
                    FireError("Unable to update receive arrow on any base!");
                }
            }
        }

        /// <summary>
        /// Enable/disable "RECEIVED" indicator when a keypad vote is submitted.
        /// </summary>
        public bool ShowReceived
        {
            get
            {
                return this.showReceived;
            }

            set
            {
                FireDebug("Set ShowReceived: " + value.ToString());
                this.showReceived = value;
                if (!updateBaseDefaultBehavior())
                {
                    FireError("Unable to update show received!");
                }
            }
        }

        /// <summary>
        /// Enable"SENDING" indicator when a keypad answer is accepted by the base.
        /// </summary>
        public bool ShowSending
        {
            get
            {
                return this.showSending;
            }
            set
            {
                FireDebug("Set ShowSending: " + value.ToString());
                bool tempBool = this.showSending;
                this.showSending = value;
                if (!updateBaseDefaultBehavior())
                {
                    this.showSending = tempBool;
                    FireError("Unable to update show sending!");
                }
            }
        }

        /// <summary>
        /// Get / Set whether the base auto connects to the computer.  Value = false means the base reconnects only when the system is power cycled.
        /// </summary>
        public bool AutoConnect
        {
            get
            {
                return this.autoConnect;
            }
            set
            {
                FireDebug("Set AutoConnect: " + value.ToString());
                bool prevAuto = this.autoConnect;
                this.autoConnect = value;
                if (!updateBaseDefaultBehavior())
                {
                    this.autoConnect = prevAuto;
                    FireError("Unable to update auto connect!");
                }
            }
        }

        /// <summary>
        /// Get / Set the custom message displayed on the keypad lcd.  
        /// Set to String.Empty and/or null to cancel.  
        /// Messages longer than 12 characters in a version of firmware under 3 can not be longer than 12 characters.
        /// Maximum length may not exceed 140 characters.
        /// </summary>
        public string CustomMessage
        {
            get
            {
                return this.customMessage;
            }
            set
            {
                // A null value is ignored; an empty string is still sent.
                if (value == null)
                {
                    return;
                }
                FireDebug("Set CustomMessage: " + value);
                // Returns silently while disconnected, without raising an error.
                if (this.Communicator == null || !this.Communicator.Connected)
                {
                    return;
                }

                // Firmware below 3.0 takes a single TMTC14 packet limited to 12 characters; newer
                // firmware takes a TMTC1D packet split into 19-character lines. baseVersion comes
                // from the last BaseProperties reply.
                if (Double.Parse(this.baseVersion, CultureInfo.InvariantCulture) < 3.0)
                {
                    if (value.Length > 12)
                    {
                        this.FireError("Messages to keypads may not exceed 12 characters with a version 2.XX base!");
                        return;
                    }
                    TMTC14 tempMessage = new TMTC14();
                    tempMessage.CustomMessage = value;
                    // Group 0 and address 0 are used for this message to all keypads.
                    tempMessage.Group = 0;
                    tempMessage.Address = 0;
                    byte[] tempBytes = tempMessage.GetSendBytes();
                    if (!sendToBase(tempBytes))
                    {
                        this.FireError("Unable to send custom message!");
                        return;
                    }
                    else if (this.checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
                    {
                        this.FireError("Unable to send custom message.  No response from base!");
                        return;
                    }
                    // Stored only after the base acknowledges.
                    this.customMessage = value;
                    return;
                }
				// Text longer than 140 characters is refused before any packet is built.
				if (value.Length > 140)
				{
					this.FireError("Messages to keypads may not exceed 140 characters!");
					return;
				}
				// Keeps the unpadded text so the property later returns what the caller set.
				string newMessage = value;
				// Short messages are padded with spaces to 12 characters before splitting.
				if (value.Length < 12)
				{
					value = value.PadRight(12);
				}
                TMTC1D tempMessage1 = new TMTC1D();
                // One line per full 19-character block plus one: a 40-character message gives 40 /
                // 19 + 1 = 3 lines of 19, 19 and 2 characters, and a padded 12-character message
                // gives a single line.
                byte nLines = (byte)(value.Length / 19 + 1);
                tempMessage1.NumberOfMessages = nLines;
                for (int iLine = 0; iLine < nLines; ++iLine)
				{
					TLongMessages tempMessages = new TLongMessages();
					tempMessages.KeypadGroup = 0;
					tempMessages.KeypadAddress = 0;
                    // Every line carries the total line count and its own zero-based packet
                    // number.
                    tempMessages.MessageCounter = tempMessage1.NumberOfMessages;
                    tempMessages.PacketNumber = (byte)iLine;
					tempMessages.MorePackets = true;
					tempMessages.CodePacketNumber = false;
					int sPosition;
					if (value.Length < 19)
					{
						sPosition = value.Length;
					}
					else
					{
						sPosition = 19;
					}
					tempMessages.Message = tempMessages.Message + value.Substring(0, sPosition);
					// The last line clears MorePackets and ends with a carriage return.
					if (iLine == nLines - 1)
					{
						tempMessages.MorePackets = false;
						tempMessages.Message = tempMessages.Message + "\r";
					}
                    tempMessage1.KeypadMessages.Add(tempMessages);
					// Drops the characters just placed so the next line starts after them.
					value = value.Substring(sPosition);
                }
                // Serialised with the line count held in NumberOfMessages.
                byte[] bytes = tempMessage1.GetSendBytes(tempMessage1.NumberOfMessages);
                if (!sendToBase(bytes))
				{
					this.FireError("Unable to update custom message!");
					return;
				}
				if (this.checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
				{
					this.FireError("Unable to update custom message!  No response from base!");
					return;
				}
				// Stores the caller's original text, without padding, once acknowledged.
				this.customMessage = newMessage;
			}
		}

        /// <summary>
        /// Get / Set whether the forced answer option should be enabled or not.  Must set correct answer first by calling BeginQuestion() method.
        /// </summary>
        public bool ShowAnswer
        {
            get
            {
                return this.showAnswer;
            }
            set
            {
                FireDebug("Set ShowAnswer: " + value.ToString());
                // Silently does nothing while disconnected.
                if (this.Communicator != null && this.Communicator.Connected)
                {
                    // Turning it on requires an answer stored by BeginQuestion in
                    // KeypadQuestionOptions; turning it off has no such check.
                    if (this.KeypadQuestionOptions.Answer.Length < 1 && value == true)
                    {
                        FireError("Answer not set!");
                    }
                    else
                    {
                        // The TMTC13 packet is built without any field taken from value, so the
                        // same bytes go out for true and false; only the stored flag differs.
                        TMTC13 tempCommand = new TMTC13();
                        byte[] byteMessage = tempCommand.GetSendBytes();
                        if (!sendToBase(byteMessage))
                        {
                            this.FireError("Unable to show answer!");
                        }
                        else if (this.checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
                        {
                            this.FireError("Unable to show answer.  No response from base!");
                        }
                        else
                        {
                            this.showAnswer = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get / set the availability of the base menu to all keypads.
        /// </summary>
        public bool ForceMenu
        {
            get
            {
                return this.forceMenu;
            }
            set
            {
                FireDebug("Set ForceMenu: " + value.ToString());
                // Silently ignored while disconnected; the flag is stored only after the base
                // acknowledges the TMTC16 packet.
                if (this.Communicator != null && this.Communicator.Connected)
                {
                    TMTC16 tempMessage = new TMTC16();
                    tempMessage.ForceMenu = value;
                    byte[] tempBytes = tempMessage.GetSendBytes();
                    if (!sendToBase(tempBytes))
                    {
                        this.FireError("Unable to force menu!");
                    }
                    else if (this.checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
                    {
                        this.FireError("Unable to force menu.  No response from base!");
                    }
                    else
                    {
                        this.forceMenu = value;
                    }
                }
            }
        }

        /// <summary>
        /// Get / Set whether the keypad sounder is enabled after a vote is accepted.
        /// </summary>
        public bool BeepKeypads
        {
            get
            {
                return this.beepKeypads;
            }
            set
            {
                FireDebug("Set BeepKeypads: " + value.ToString());
                // Same flow as ForceMenu, with a TMTC17 packet carrying the beep setting.
                if (this.Communicator != null && this.Communicator.Connected)
                {
                    TMTC17 tempMessage = new TMTC17();
                    tempMessage.KeypadsBeep = value;
                    byte[] tempBytes = tempMessage.GetSendBytes();
                    if (!sendToBase(tempBytes))
                    {
                        this.FireError("Unable to beep keypads!");
                    }
                    else if (this.checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
                    {
                        this.FireError("Unable to beep keypads.  No response from base!");
                    }
                    else
                    {
                        this.beepKeypads = value;
                    }
                }
            }
        }

        /// <summary>
        /// Get / Set whether keypads beep when they go out of range
        /// </summary>
        public bool KeypadsOutOfRange
        {
            get
            {
                return this.keypadsOutOfRange;
            }
            set
            {
                FireDebug("Set KeypadsOutOfRange: " + value.ToString());
                bool prevOutOfRange = this.keypadsOutOfRange;
                this.keypadsOutOfRange = value;
                if (!this.updateSystemSetup())
                {
                    this.keypadsOutOfRange = prevOutOfRange;
                    this.FireError("Unable to update keypad out of range property!");
                }
            }
        }

        /// <summary>
        /// Get / Set the value indicating how many sequential packets the base will send to a keypad.
        /// </summary>
        public int SeqLinkPackets
        {
            get
            {
                return this.seqLinkPackets;
            }
            set
            {
                FireDebug("Set SeqLinkPackets: " + value.ToString());
                int oldValue = this.seqLinkPackets;
                this.seqLinkPackets = value;
                // The three packet-control properties share one TMTC0F packet; a failed update
                // restores the old value without raising an error of its own, though
                // updatePacketControl or checkForResponse may already have raised one.
                if (!updatePacketControl())
                {
                    this.seqLinkPackets = oldValue;                    
                }
            }
        }

        /// <summary>
        /// Get / Set how many scans of single packet the base will do between polling a keypad.
        /// </summary>
        public int AnswerPeriod
        {
            get
            {
                return this.answerPackets;
            }
            set
            {
                FireDebug("Set AnswerPeriod: " + value.ToString());
                int oldValue = this.answerPackets;
                this.answerPackets = value;
                if (!updatePacketControl())
                {
                    this.answerPackets = oldValue;
                }
            }
        }

        /// <summary>
        /// Get / Set how many scans of single packet the base will do between sending a message to a keypad.
        /// </summary>
        public int MessagePeriod
        {
            get
            {
                return this.messagePackets;
            }
            set
            {
                FireDebug("Set MessagePeriod: " + value.ToString());
                int oldValue = this.messagePackets;
                this.messagePackets = value;
                if (!updatePacketControl())
                {
                    this.messagePackets = oldValue;
                }
            }
        }

        /// <summary>
        /// Enable/Disable the base sounder generation when a keypad with locked keys is used to answer a question.
        /// </summary>
        public bool KeyLockFeedback
        {
            get
            {
                return this.keyLockFeedback;
            }
            set
            {
                FireDebug("Set KeyLockFeedback: " + value.ToString());
                bool prevFeedback = this.keyLockFeedback;
                this.keyLockFeedback = value;
                if (!this.updateSystemSetup())
                {
                    this.FireError("Unable to update key lock feedback property!");
                    this.keyLockFeedback = prevFeedback;
                }
            }
        }

        /// <summary>
        /// Enable/disable the base sounder when a secure login fails
        /// </summary>
        public bool SecureLogin
        {
            get
            {
                return this.secureLogin;
            }
            set
            {
                FireDebug("Set SecureLogin: " + value.ToString());
                bool prevLogin = this.secureLogin;
                this.secureLogin = value;
                if (!this.updateSystemSetup())
                {
                    this.secureLogin = prevLogin;
                    this.FireError("Unable to update secure login property!");
                }
            }
        }

        /// <summary>
        /// Get/Set the time the base waits for a keypad acknowledge for an independent RF channel ping on active keypads.
        /// </summary>
        public PngTimer PingTimer
        {
            get
            {
                return (PngTimer)this.pingTimer;
            }
            set
            {
                FireDebug("Set PingTimer: " + value.ToString());
                TPingTimer prevPing = this.pingTimer;
                this.pingTimer = (TPingTimer)value;
                if (!updateBaseDefaultBehavior())
                {
                    this.pingTimer = prevPing;
                    FireError("Unable to update ping timer!");
                }
            }
        }

        /// <summary>
        /// Get/Set the minutes of keypad voting inactivity that remove an address assigned to a keypad with dynamic addressing
        /// </summary>
        public DAddressTimeout DynamicAddressTimeout
        {
            get
            {
                return (DAddressTimeout)this.dynamicAddressTimeout;
            }
            set
            {
                FireDebug("Set DyanmicAddressTimeout: " + value.ToString());
                TDynamicAddressTimeout tempAddressTimeout = this.dynamicAddressTimeout;
                this.dynamicAddressTimeout = (TDynamicAddressTimeout)value;
                if (!this.updateBaseDefaultBehavior())
                {
                    this.dynamicAddressTimeout = tempAddressTimeout;
                    this.FireError("Unable to update Dynamic Address Timeout!");
                }
            }
        }

        /// <summary>
        /// Disable use of the power key less than 2 sec
        /// </summary>
        public bool PowerKeyDisabled
        {
            get
            {
                return this.powerKeyDisabled;
            }
            set
            {
                FireDebug("Set PowerKeyDisabled: " + value.ToString());
                bool lDisabled = this.powerKeyDisabled;
                this.powerKeyDisabled = value;

                // The new value is kept whatever determineOptimalScanningRange returns; only a
                // missing connection restores the old value.
                if (this.Communicator != null && this.Communicator.Connected)
                {
                    this.determineOptimalScanningRange(true);
                }
                else
                {
                    this.FireError("Must be connected to base to set PowerKeyEnabled");
                    this.powerKeyDisabled = lDisabled;
                }
            }
        }

        /// <summary>
        /// String of custom soft keys
        /// </summary>
        public string CustomSoftKeys
        {
            get
            {
                return this.customSoftKeys;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                FireDebug("Set CustomSoftKeys: " + value);
                // Longer strings are cut to their first 12 characters, so ABCDEFGHIJKLMN is sent
                // as ABCDEFGHIJKL.
                if (value.Length > 12)
                {
                    value = value.Substring(0, 12);
                }
                // Written into the persistent CustomKeys packet before sending, so the packet
                // holds the new keys even when the base refuses them; the property value changes
                // only on acknowledge.
                this.CustomKeys.SoftKeys = value;
                byte[] tempBytes = this.CustomKeys.GetSendBytes();
                if (!sendToBase(tempBytes))
                {
                    this.FireError("Custom soft keys not saved.  Unable to send to base!");
                }
                else if (this.checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
                {
                    this.FireError("Custom soft keys not saved.  No acknowledge from the base!");
                }
                else
                {
                    this.customSoftKeys = value;
                }
            }
        }

        /// <summary>
        /// Getting the base type model
        /// </summary>
        public string Model
        {
            get
            {
                // TCP connections report a fixed model string, other connections ask the
                // Communicator, and a null Communicator gives Click.
                if (this.CommType == TCommType.TCPIP)
                    return "WRS970-TALRELIA";
                if (this.Communicator != null)
                    return this.Communicator.Model;
                return "Click";
            }
        }

        /// <summary>
        /// SMSEntry
        /// </summary>
        public bool SMSEntry
        {
            get
            {
                return this.sMSEntry;
            }
            set
            {
                FireDebug("Set SMSEntry: " + value.ToString());
                // Read by BeginQuestion, which then starts the 1-second SMSVoteTimer and sends the
                // flag with the question.
                this.sMSEntry = value;
            }
        }

        /// <summary>
        /// Enable/disable MsgAck messages from keypad
        /// </summary>
        public bool MsgAckEnabled
        {
            get
            {
                return this.msgAckEnabled;
            }
            set
            {
                FireDebug("Set MsgAckEnabled: " + value.ToString());
                // Gates only the OnMessageAck event; processKeypadData clears the acknowledged
                // message record either way.
                this.msgAckEnabled = value;
            }
        }

        /// <summary>
        /// Get / Set the time the keypad cycles power and disconnects from the base if it does not receive an ack from the base.
        /// </summary>
        public PowerTimer KeypadPowerTimer
        {
            get
            {
                return (PowerTimer)this.keypadPowerTimer;
            }
            set
            {
                FireDebug("Set KeypadPowerTimer: " + value.ToString());
                TPowerTimer tempPowerTimer = this.keypadPowerTimer;
                this.keypadPowerTimer = (TPowerTimer)value;
                if (!this.updateSystemSetup())
                {
                    this.keypadPowerTimer = tempPowerTimer;
                    this.FireError("Unable to update the keypad power timer property!");
                }
            }
        }

        /// <summary>
        /// Get the time that the interface will send out a TCP keep alive message and wait for a response.
        /// </summary>
        public int TCPKeepAliveTimeout
        {
            get
            {
                // Read-only and set to 4000 in the constructor.
                return this.tcpKeepAliveTimeout;
            }
        }

        /// <summary>
        /// Sets/Gets the state of automating increment of the question number when BeginQuestion is called.
        /// </summary>
        /// <returns>True if feature is enabled; otherwise False</returns>
        public bool AutomateQuestionNumber
		{
			get
			{
                return automateQuestionNumber;
			}
			set
			{
				this.FireDebug("Set AutomateQuestionNumber: " + value.ToString());
				// When true, BeginQuestion ignores its questionNumber argument and increments the
				// stored number instead.
				this.automateQuestionNumber = value;
			}
		}

        /// <summary>
        /// Gets/Sets the state of the property Hide Battery Icon
        /// </summary>
        /// <returns>True if feature is enabled; otherwise False</returns>
        public bool HideBatteryIcon
        {
        	get
        	{
        		return this.hideBatteryIcon;
        	}
        	set
        	{
        		this.FireDebug("Set HideBatteryIcon: " + value.ToString());
        		bool prevVal = this.hideBatteryIcon;
                this.hideBatteryIcon = value;
        		if(!this.updateBaseDefaultBehavior())
        		{
                    this.hideBatteryIcon = prevVal;
        			this.FireError("Unable to update hide battery icon!");
        		}
        	}
        }

        /// <summary>
        /// Gets/Sets the state of the property Scroll Faster where lower is faster
        /// </summary>
        /// <returns>True if feature is enabled; otherwise False</returns>
        public bool ScrollFaster
        {
        	get
        	{
        		return this.scrollFaster;
        	}
        	set
        	{
        		FireDebug("Set ScrollFaster: " + value.ToString());
                bool prevVal = this.scrollFaster;
                this.scrollFaster = value;
        		// Sent through the TMTC12 scanning-range packet, as KeypadsPowerDown is.
        		if(!determineOptimalScanningRange(true))
        		{
                    this.scrollFaster = prevVal;
        			this.FireError("Unable to scroll faster on keypads!");
        		}
        	}
        }

        /// <summary>
        /// Gets/Sets the state of the property Hide Antenna Icon
        /// </summary>
        public bool HideAntennaIcon
        {
        	get
        	{
        		return this.hideAntennaIcon;
        	}
        	set
        	{
        		FireDebug("Set HideAntennaIcon: " + value.ToString());
        		// Does nothing while disconnected, not even storing the value, and on failure
        		// restores the old value and throws an Exception instead of calling FireError.
        		if (this.connected)
				{
					bool prevState = this.hideAntennaIcon;
                    this.hideAntennaIcon = value;
					if (!updateBaseDefaultBehavior())
					{
						this.hideAntennaIcon = prevState;
						throw new Exception("Unable to update hide antenna icon!");
					}
				}
        	}
        }

        /// <summary>
        /// Gets/Sets the Simple Messaging Service vote timeout which will guarantee all messages received by the API.  Value stated in msec; default 40000
        /// </summary>
        public int SMSVoteTimeout
        {
            get 
            {
                return this.sMSVoteTimeout; 
            }
            set 
            {
                FireDebug("Set SMSVoteTimeout: " + value.ToString());
                // Only stored; chkSMSVotes compares each partial vote's age in milliseconds
                // against it.
                this.sMSVoteTimeout = value;
            }
        }

        /// <summary>
        /// Get the connected hardware product ID.   0 = System, 145 = USB Base, and 146 = Ethernet IMLite
        /// </summary>
        public int ProductID
        {
            get
            {
                // Filled from the saved base properties; Connect and GetAvailableBases accept only
                // the values 145 and 146.
                return this.productID;
            }
        }

		#endregion

		#region Private Methods

		/// <summary>
		/// Sends bytes to device.
		/// </summary>
		/// <param name="sendBytes">Bytes to be sent.</param>
		/// <returns>True if successful, false if it failed.</returns>
		private bool sendToBase(Byte[] sendBytes)
		{
			FireDebug("SendToBase()");
			// Reads the Communicator field once into a local and sends through it; a disconnected
			// transport raises an error and returns false.
			Communication lComm = this.Communicator;
			if (!lComm.Connected)
			{
				this.FireError("You must connect to a base before attempting operation.");
				return false;
			}
            // Returns the transport's own success flag; no acknowledge is awaited here, so callers
            // follow with checkForResponse.
            bool sendData = lComm.SendToBase(sendBytes);
			if (!sendData)
			{
				this.FireError("SendToBase failed!");
			}
			return sendData;
		}

		/// <summary>
		/// Communicates device changes.
		/// </summary>
		/// <returns>True if successful, false if it failed.</returns>
		private bool updatePacketControl()
		{
			FireDebug("UpdatePacketControl()");
			Communication lComm = this.Communicator;
			if (lComm == null || !lComm.Connected)
			{
				this.FireError("Connection not established");
				return false;
			}
			this.responseType[(int)TResponseType.Acknowledge] = false;
			using (TMTC0F messageUpdate = new TMTC0F())
			{
				// Each count is cast to byte, so only the low eight bits of larger values are
				// sent; Connect sets 8, 3 and 3.
				messageUpdate.AnswerPeriod = (byte)this.answerPackets;
				messageUpdate.MessagePeriod = (byte)this.messagePackets;
				messageUpdate.SeqLinkPackets = (byte)this.seqLinkPackets;
                byte[] byteArrayOut = messageUpdate.GetSendBytes();
                bool sendData = sendToBase(byteArrayOut);
				// The acknowledge wait runs even when the send failed; success needs both the send
				// and an OK acknowledge.
				if (this.checkForResponse(TResponseType.Acknowledge) == TSendResult.OK)
				{
					return sendData;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true or false depending on if the base is connected or not.
		/// </summary>
		/// <returns>True if base is not connected, false if it is</returns>
		private bool noConnection()
		{
			// Returns true when there is no usable connection, meaning a null or disconnected
			// Communicator, the opposite sense of Connected.
			bool error = false;
			Communication lComm = this.Communicator;
			if (lComm != null)
			{
				if (!lComm.Connected)
				{
					error = true;
				}
			}
			else
			{
				error = true;
			}
			return error;
		}

		/// <summary>
		/// Sends the base firmware version to the base to set system compatibility.
		/// </summary>
		/// <returns>True if acknowledged, otherwise false.</returns>
		private bool setSystemCompatibility()
		{
			FireDebug("setSystemCompatibility()");
			Communication lComm = this.Communicator;
			if (lComm == null || !lComm.Connected)
			{
				return false;
			}
			this.responseType[(int)TResponseType.Acknowledge] = false;
			TMTC7 message = new TMTC7();
			// Sends the firmware version string from the last BaseProperties reply inside a TMTC7
			// packet.
			byte[] arrByte = message.GetSendBytes(this.baseVersion);
			if (!this.sendToBase(arrByte))
			{
				// The packet is disposed through an IDisposable check on both paths before
				// returning.
				IDisposable disposable = message as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				this.FireError("SetSystemCompatibility() send to base failed!");
				return false;
			}
			IDisposable disposable2 = message as IDisposable;
			if (disposable2 != null)
			{
				disposable2.Dispose();
			}
			return this.checkForResponse(TResponseType.Acknowledge) == TSendResult.OK;
		}

		/// <summary>
		/// Checks for a response after the base has been send data.
		/// </summary>
		/// <param name="response">Type of response to expect.</param>
		/// <returns>OK if a response was recieved, TimedOut if a timeout occured, Error if the base reported an error.</returns>
		private TSendResult checkForResponse(TResponseType response)
		{
			FireDebug("checkForResponse(" + ((int)response).ToString() + ")");
			// Clears the error flag first so only an error reported during this wait counts.
			this.BaseErrorMessage = false;
			this.WaitingForAcknowledge = false;
			// Acknowledge waits watch WaitingForAcknowledge, which processKeypadData clears on an
			// acknowledge message; other response types wait on their responseType slot.
			if (response == TResponseType.Acknowledge)
			{
				this.WaitingForAcknowledge = true;
			}
			DateTime startTime = DateTime.Now;
			bool timeOut = false;
			// Non-acknowledge replies get up to 4000 ms over USB and 3000 ms otherwise.
			if (!this.WaitingForAcknowledge)
			{
				if (this.CommType == TCommType.USB)
				{
					while (!this.responseType[(int)response] && !this.BaseErrorMessage)
					{
						if ((DateTime.Now.Subtract(startTime)).TotalMilliseconds > 4000.0)
						{
							timeOut = true;
						}
						// Pumps incoming messages on the calling thread instead of waiting for the
						// 10 ms timer, and DoEvents keeps a Windows Forms message loop running
						// while the caller blocks.
						this.processKeypadData(null);
						System.Windows.Forms.Application.DoEvents();
						Thread.Sleep(0);
						// After the limit passes one more processing pass runs before giving up,
						// so a reply arriving right at the limit still counts.
						if (timeOut)
						{
							break;
						}
					}
				}
                else
                {
                    while (!this.responseType[(int)response] && !this.BaseErrorMessage)
                    {
                        if ((DateTime.Now.Subtract(startTime)).TotalMilliseconds > 3000.0)
                        {
                            timeOut = true;
                        }
                        this.processKeypadData(null);
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(0);
                        if (timeOut)
                        {
                            break;
                        }
                    }
                }
			}
			else
			{
				// Acknowledge waits allow 2000 ms for TCP or no interface type and 4000 ms for
				// USB.
				if (this.CommType != TCommType.USB)
				{
					while (this.WaitingForAcknowledge && !this.BaseErrorMessage)
					{
						if ((DateTime.Now.Subtract(startTime)).TotalMilliseconds > 2000.0)
						{
							timeOut = true;
						}
						this.processKeypadData(null);
						System.Windows.Forms.Application.DoEvents();
						Thread.Sleep(0);
						if (timeOut)
							break;
					}
				}
				else
				{
					while (this.WaitingForAcknowledge && !this.BaseErrorMessage)
					{
						if ((DateTime.Now.Subtract(startTime)).TotalMilliseconds > 4000.0)
						{
							timeOut = true;
						}
						this.processKeypadData(null);
						System.Windows.Forms.Application.DoEvents();
						Thread.Sleep(0);
						if (timeOut)
						{
							break;
						}
					}
				}
			}
			// Cleared on every exit so processKeypadData returns to normal message handling.
			this.WaitingForAcknowledge = false;
			if (timeOut)
			{
				// During a first TCP connect attempt the timeout is reported only through the
				// return value, so Connect can retry without an error event.
				if (!this.FirstTimeThrough)
					this.FireError("No response from base.  Please check connection and retry.");
				return TSendResult.TimedOut;
			}
			if (this.BaseErrorMessage)
			{
				// Uses the description that processKeypadData left in BaseToPC.Error.
				this.FireError("Base error: " + this.BaseToPC.Error.ErrorDescription);
				return TSendResult.Error;
			}
			return TSendResult.OK;
		}

		/// <summary>
		/// Centers a string.
		/// </summary>
		/// <param name="sData">String to be centered.</param>
		/// <param name="lData">Length of string to be centered.</param>
		/// <returns>Centered string.</returns>
		private string CenterString(string sData, int lData)
		{
			string centerField = null;
			// Splits the free space evenly, and odd-length text gets one extra space at the end.
			// For ABC in 8 columns the gap is (8 - 3) / 2 = 2, the odd length raises the trailing
			// gap to 3, giving two spaces, ABC and three spaces.
			int leadingGap = (lData - sData.Length) / 2;
			int startCount = leadingGap;
			if (sData.Length % 2 != 0)
			{
				leadingGap++;
			}
			// Text as long as the field or longer gets no leading spaces; 7 characters in 8
			// columns get a leading gap of 0 and one trailing space.
			if (startCount > 0)
			{
				for (int x = startCount; x > 0; --x)
				{
					centerField = centerField + " ";
				}
			}
			// centerField starts as null, and string concatenation treats null as empty.
			centerField = centerField + sData;
			if (leadingGap > 0)
			{
				for (int x = leadingGap; x > 0; --x)
				{
					centerField = centerField + " ";
				}
			}
			return centerField;
		}

		/// <summary>
		/// Sets the properties back to the correct states.
		/// </summary>
		private void clearKeypadVote()
		{
			// Resets the shared KeypadData block after a vote is queued or dropped, so a later
			// pass does not reuse its serial, data or battery level; the zero battery level set
			// here raises no warning because that check also needs a serial above zero.
			BaseToPC.KeypadData.UserData = string.Empty;
			BaseToPC.KeypadData.SerialNumber = 0;
			BaseToPC.KeypadData.TimeStamp = 0;
			BaseToPC.KeypadData.FirmwareVersion = string.Empty;
			BaseToPC.KeypadData.BatteryLevel = 0;
			BaseToPC.KeypadData.QuestionNumber = 0;
            BaseToPC.KeypadData.KeypadType = 0;
		}

		/// <summary>
		/// Sets base channel, keypad login procedures, keypad power indicator, backlight options, and configuration transmissions.
		/// </summary>
		/// <returns>True if updated, otherwise False.</returns>
		private bool updateSystemSetup()
		{
			FireDebug("UpdateSystemSetup()");
			Communication lComm = Communicator;
			if (lComm == null || !lComm.Connected)
			{
				return false;
			}
			// Builds TMTC3 from every cached setup field, so changing one property resends them
			// all; those fields come from the last BaseProperties reply plus later setter changes.
			TMTC3 message = new TMTC3();
			message.BaseID = (byte)this.baseChannel;
			message.BackLight.PowerOn = this.keypadBacklight;
			message.BackLight.OpMethod = this.keypadBacklightOpMethod;
			message.BackLight.OnTimer = this.keypadBacklightOnTimer;
			message.DigitEcho = this.keypadHideVote;
			message.KeypadOutOfRange = this.keypadsOutOfRange;
			message.LockedKeyDisplay = this.keyLockFeedback;
			message.Login = this.keypadLoginEnabled;
			message.PadTimer = this.keypadPowerTimer;
			message.SecureLogin = this.secureLogin;
			byte[] arrByte = message.GetSendBytes();
			// Short-circuits: when the send fails no acknowledge wait happens.
			return sendToBase(arrByte) && checkForResponse(TResponseType.Acknowledge) == TSendResult.OK;
		}

		/// <summary>
		/// Update advance settings of the keypads
		/// </summary>
		/// <returns>Returns false if updates fail</returns>
		private bool updateBaseDefaultBehavior()
		{
			FireDebug("UpdateBaseDefaultBehavior()");
			Communication lComm = Communicator;
			if (lComm == null || !lComm.Connected)
			{
				return false;
			}
			// Builds TMTC6 from every cached default-behaviour field in the same way.
			TMTC6 defaultMessage = new TMTC6();
			defaultMessage.PowerLevel = this.powerLevel;
			defaultMessage.Addressing = this.addressMode;
			defaultMessage.MenuAccessLevel = this.menuAccess;
			defaultMessage.ReceiveArrow = this.receiveArrowOnAnyBase;
			defaultMessage.ShowReceived = this.showReceived;
			defaultMessage.ShowSending = this.showSending;
			defaultMessage.AutoConnect = this.autoConnect;
			defaultMessage.PingTimer = this.pingTimer;
			defaultMessage.DynamicAddressTimeout = this.dynamicAddressTimeout;
			defaultMessage.HideBatteryIcon = this.hideBatteryIcon;
			defaultMessage.HideAntennaIcon = this.hideAntennaIcon;
			defaultMessage.AvoidWifi = this.avoidWifi;
			byte[] arrByte = defaultMessage.GetSendBytes();
			if (!sendToBase(arrByte))
			{
				FireError("Unable to update advance base options!");
				return false;
			}

			else if (checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
			{
				FireError("Unable to update advance base options. No response from base!");
				return false;
			}
			return true;
		}

		#endregion

		#region Events
		#region Error Event
		/// <summary>
		/// Every event here uses explicit add and remove accessors over a private delegate field,
		/// with a public raise_ method that calls it when subscribers exist.
		/// </summary>
		public delegate void TErrorMessage(string BaseSerial, string Data);

		public event TErrorMessage OnError
		{
			add
			{
				this.m_ErrorMessage = (TErrorMessage)Delegate.Combine(this.m_ErrorMessage, value);
			}
			remove
			{
				this.m_ErrorMessage = (TErrorMessage)Delegate.Remove(this.m_ErrorMessage, value);
			}
		}

		private TErrorMessage m_ErrorMessage;

        /// <summary>
        /// Public so other code can raise the event; unlike FireError it ignores ErrorsEnabled and
        /// never throws.
        /// </summary>
        public void raise_OnError(string BaseSerial, string Data)
		{
			if (this.m_ErrorMessage != null)
			{
				this.m_ErrorMessage(BaseSerial, Data);
			}
		}

		/// <summary>
		/// Central error path: delivers a timestamped message to OnError when ErrorsEnabled is
		/// true, and throws independently when ExceptionsEnabled is true.
		/// </summary>
		private void FireError(string error)
		{
			if (this.errorsEnabled)
            {
                // Prefixes hours, minutes, seconds and milliseconds padded to two, two, two and
                // three digits, for example 09:05:03:007: Base error.
                string sError = String.Format("{0}:{1}:{2}:{3}: {4}", 
                    DateTime.Now.Hour.ToString().PadLeft(2, '0'), DateTime.Now.Minute.ToString().PadLeft(2, '0'), 
                    DateTime.Now.Second.ToString().PadLeft(2, '0'), DateTime.Now.Millisecond.ToString().PadLeft(3, '0'), error);
				if (this.m_ErrorMessage != null)
				{
					// Passes baseSerial, which is empty after Disconnect and null before the first
					// saved-properties reply.
					this.m_ErrorMessage(this.baseSerial, sError);
				}
			}
			// The exception carries the raw text without the timestamp and is thrown even when
			// ErrorsEnabled is false.
			if (this.exceptionsEnabled)
			{
				throw new Exception(error);
			}
		}
		#endregion
		#region Debug Event
		public delegate void TDebugMessage(string BaseSerial, string Data);

		public event TDebugMessage OnDebug
		{
			add
			{
				this.m_DebugMessage = (TDebugMessage)Delegate.Combine(this.m_DebugMessage, value);
			}
			remove
			{
				this.m_DebugMessage = (TDebugMessage)Delegate.Remove(this.m_DebugMessage, value);
			}
		}

		private TDebugMessage m_DebugMessage;

        public void raise_OnDebug(string BaseSerial, string Data)
		{
			if (this.m_DebugMessage != null)
			{
				this.m_DebugMessage(BaseSerial, Data);
			}
		}

		private void FireDebug(string message)
		{
			// Debug text goes out only when DebugEnabled is true and a handler is attached; it
			// never throws.
			if (this.debugEnabled && this.m_DebugMessage != null)
			{
				this.m_DebugMessage(this.baseSerial, message);
			}
		}
		#endregion
		#region On Duplicate ID
		public delegate void TDuplicateID(string BaseSerial, string serialNumber, int keypadID);

		public event TDuplicateID OnDuplicateID
		{
			add
			{
				this.m_DuplicateID = (TDuplicateID)Delegate.Combine(this.m_DuplicateID, value);
			}
			remove
			{
				this.m_DuplicateID = (TDuplicateID)Delegate.Remove(this.m_DuplicateID, value);
			}
		}

		private TDuplicateID m_DuplicateID;

        public void raise_OnDuplicateID(string BaseSerial, string serialNumber, int keypadID)
		{
			if (this.m_DuplicateID != null)
			{
				this.m_DuplicateID(BaseSerial, serialNumber, keypadID);
			}
		}
		#endregion
		#region On Low Battery Warning
		public delegate void TLowBatteryWarning(string baseSerial, string serialNumber, int keypadID);

		public event TLowBatteryWarning OnLowBatteryWarning
		{
			add
			{
				m_LowBatteryWarning = (TLowBatteryWarning)Delegate.Combine(m_LowBatteryWarning, value);
			}
			remove
			{
				m_LowBatteryWarning = (TLowBatteryWarning)Delegate.Remove(m_LowBatteryWarning, value);
			}
		}

		private TLowBatteryWarning m_LowBatteryWarning;

        public void raise_OnLowBatteryWarning(string baseSerial, string serialNumber, int keypadID)
		{
			if (m_LowBatteryWarning != null)
			{
				this.m_LowBatteryWarning(baseSerial, serialNumber, keypadID);
			}
		}
		#endregion
		#region On Keypad Alert
		public delegate void TOnKeypadAlert(string BaseSerial, string serialNumber, int keypadID);

		public event TOnKeypadAlert OnKeypadAlert
		{
			add
			{
				m_KeypadAlert = (TOnKeypadAlert)Delegate.Combine(m_KeypadAlert, value);
			}
			remove
			{
				m_KeypadAlert = (TOnKeypadAlert)Delegate.Remove(m_KeypadAlert, value);
			}
		}

		private TOnKeypadAlert m_KeypadAlert;

		public void raise_OnKeypadAlert(string baseSerial, string serialNumber, int keypadID)
		{
			if (this.m_KeypadAlert != null)
			{
				this.m_KeypadAlert(baseSerial, serialNumber, keypadID);
			}
		}
		#endregion
		#region On Keypad Ping
		public delegate void TOnKeypadPing(string BaseSerial, string serialNumber, int keypadID);

		public event TOnKeypadPing OnKeypadPing
		{
			add
			{
				m_KeypadPing = (TOnKeypadPing)Delegate.Combine(m_KeypadPing, value);
			}
			remove
			{
				m_KeypadPing = (TOnKeypadPing)Delegate.Remove(m_KeypadPing, value);
			}
		}
		private TOnKeypadPing m_KeypadPing;

		public void raise_OnKeypadPing(string baseSerial, string serialNumber, int keypadID)
		{
			if (this.m_KeypadPing != null)
			{
				this.m_KeypadPing(baseSerial, serialNumber, keypadID);
			}
		}
		#endregion
		#region On Keypad Msg Timeout
		public delegate void TKeypadMsgTimeout(string BaseSerial, string serialNumber, int keypadID);

		public event TKeypadMsgTimeout OnKeypadMsgTimeout
		{
			add
			{
				m_KeypadMsgTimeout = (TKeypadMsgTimeout)Delegate.Combine(m_KeypadMsgTimeout, value);
			}
			remove
			{
				m_KeypadMsgTimeout = (TKeypadMsgTimeout)Delegate.Remove(m_KeypadMsgTimeout, value);
			}
		}

		private TKeypadMsgTimeout m_KeypadMsgTimeout;

        public void raise_OnKeypadMsgTimeout(string baseSerial, string serialNumber, int keypadID)
        {
            if (this.m_KeypadMsgTimeout != null)
            {
                this.m_KeypadMsgTimeout(baseSerial, serialNumber, keypadID);
            }
        }
		#endregion
		#region On Keypad Not Authorized
		public delegate void TOnKeypadNotAuthorized(string BaseSerial, string serialNumber);

		public event TOnKeypadNotAuthorized OnKeypadNotAuthorized
		{
			add
			{
				this.m_KeypadNotAuthorized = (TOnKeypadNotAuthorized)Delegate.Combine(this.m_KeypadNotAuthorized, value);
			}
			remove
			{
				this.m_KeypadNotAuthorized = (TOnKeypadNotAuthorized)Delegate.Remove(this.m_KeypadNotAuthorized, value);
			}
		}
		private TOnKeypadNotAuthorized m_KeypadNotAuthorized;

		public void raise_OnKeypadNotAuthorized(string baseSerial, string serialNumber)
		{
			if (this.m_KeypadNotAuthorized != null)
			{
				this.m_KeypadNotAuthorized(baseSerial, serialNumber);
			}
		}
		#endregion
		#region On Message Ack
		public delegate void TOnMessageAck(string BaseSerial, string serialNumber, int keypadID);

		public event TOnMessageAck OnMessageAck
		{
			add
			{
				// Only this event locks on the instance while changing subscribers; the other
				// accessors take no lock.
				lock (this)
				{
					this.messageAckEvent = (TOnMessageAck)Delegate.Combine(this.messageAckEvent, value);
				}
			}
			remove
			{
				lock (this)
				{
					this.messageAckEvent = (TOnMessageAck)Delegate.Remove(this.messageAckEvent, value);
				}
			}
		}

		private TOnMessageAck messageAckEvent;
		private TOnMessageAck m_MessageAck;

        protected void raise_OnMessageAck(string value0, string value1, int value2)
		{
			// Copying the delegate into a local before the null check means a concurrent remove
			// cannot leave a null between check and call.
			TOnMessageAck onMessageAckEvent = this.messageAckEvent;

            if (onMessageAckEvent != null)
			{
				onMessageAckEvent(value0, value1, value2);
			}
		}
		#endregion
		#region On Soft Key Data Received
		public delegate void TOnSoftKeydataReceived(string BaseSerial, string serialNumber, int keypadID, string vote, int timeStamp);

		public event TOnSoftKeydataReceived OnSoftKeydataReceived
		{
			add
			{
				this.m_SoftKeydataReceived = (TOnSoftKeydataReceived)Delegate.Combine(this.m_SoftKeydataReceived, value);
			}
			remove
			{
				this.m_SoftKeydataReceived = (TOnSoftKeydataReceived)Delegate.Remove(this.m_SoftKeydataReceived, value);
			}
		}
		private TOnSoftKeydataReceived m_SoftKeydataReceived;

		public void raise_OnSoftKeydataReceived(string BaseSerial, string serialNumber, int keypadID, string vote, int timeStamp)
		{
			if (this.m_SoftKeydataReceived != null)
			{
				this.m_SoftKeydataReceived(BaseSerial, serialNumber, keypadID, vote, timeStamp);
			}
		}
		#endregion
		#region On Moment To Moment
		public delegate void TOnMomentToMoment(string BaseSerial, string serialNumber, int keypadID, int batteryLevel, string momentData);

		public event TOnMomentToMoment OnMomentToMoment
		{
			add
			{
				this.m_MomentToMoment = (TOnMomentToMoment)Delegate.Combine(this.m_MomentToMoment, value);
			}
			remove
			{
				this.m_MomentToMoment = (TOnMomentToMoment)Delegate.Remove(this.m_MomentToMoment, value);
			}
		}

		private TOnMomentToMoment m_MomentToMoment;

		public void raise_OnMomentToMoment(string baseSerial, string serialNumber, int keypadID, int batteryLevel, string momentData)
		{
			if (this.m_MomentToMoment != null)
			{
				this.m_MomentToMoment(baseSerial, serialNumber, keypadID, batteryLevel, momentData);
			}
		}
		#endregion
		#region On SMS Vote Timeout
        public delegate void TOnSMSVoteTimeout(string BaseSerial, string serialNumber, int questionNumber, string voteData);

		public event TOnSMSVoteTimeout OnSMSVoteTimeout
		{
			add
			{
				this.m_SMSVoteTimeout = (TOnSMSVoteTimeout)Delegate.Combine(this.m_SMSVoteTimeout, value);
			}
			remove
			{
				this.m_SMSVoteTimeout = (TOnSMSVoteTimeout)Delegate.Remove(this.m_SMSVoteTimeout, value);
			}
		}

		private TOnSMSVoteTimeout m_SMSVoteTimeout;
        public void raise_OnSMSVoteTimeout(string baseSerial, string serialNumber, int questionNumber, string voteData)
		{
			if (this.m_SMSVoteTimeout != null)
			{
                this.m_SMSVoteTimeout(baseSerial, serialNumber, questionNumber, voteData);
			}
		}

		#endregion
		#region On Keypad Login
		public delegate void TOnKeypadLogin(string BaseSerial, string serialNumber, string password);

		public event TOnKeypadLogin OnKeypadLogin
		{
			add
			{
				this.m_KeypadLogin = (TOnKeypadLogin)Delegate.Combine(this.m_KeypadLogin, value);
			}
			remove
			{
				this.m_KeypadLogin = (TOnKeypadLogin)Delegate.Remove(this.m_KeypadLogin, value);
			}
		}
		private TOnKeypadLogin m_KeypadLogin;

		public void raise_OnKeypadLogin(string baseSerial, string serialNumber, string password)
		{
			if (this.m_KeypadLogin != null)
			{
				this.m_KeypadLogin(baseSerial, serialNumber, password);
			}
		}
		#endregion
		#region On Training Request
		public delegate void TOnTrainingRequest(string BaseSerial, string serialNumber, int batteryLevel, string Version, int requestedBaseID, int currentBaseID, int group, int address);

		public event TOnTrainingRequest OnTrainingRequest
		{
			add
			{
				this.m_TrainingRequest = (TOnTrainingRequest)Delegate.Combine(this.m_TrainingRequest, value);
			}
			remove
			{
				this.m_TrainingRequest = (TOnTrainingRequest)Delegate.Remove(this.m_TrainingRequest, value);
			}
		}

		private TOnTrainingRequest m_TrainingRequest;

		public void raise_OnTrainingRequest(string baseSerial, string serialNumber, int battery, string version, int requestedBaseID, int currentBaseID, int group, int address)
		{
			if (this.m_TrainingRequest != null)
			{
				this.m_TrainingRequest(baseSerial, serialNumber, battery, version, requestedBaseID, currentBaseID, group, address);
			}
		}
		#endregion
		#region On Training Ack
		public delegate void TOnTrainingAck(string baseSerial, string serialNumber, int batteryLevel, string version, int baseID, int keypadID);

		public event TOnTrainingAck OnTrainingAck
		{
			add
			{
				this.m_TrainingAck = (TOnTrainingAck)Delegate.Combine(this.m_TrainingAck, value);
			}
			remove
			{
				this.m_TrainingAck = (TOnTrainingAck)Delegate.Remove(this.m_TrainingAck, value);
			}
		}
		private TOnTrainingAck m_TrainingAck;

		public void raise_OnTrainingAck(string baseSerial, string serialNumber, int battery, string version, int baseID, int keypadID)
		{
			if (this.m_TrainingAck != null)
			{
				this.m_TrainingAck(baseSerial, serialNumber, battery, version, baseID, keypadID);
			}
		}
		#endregion
		#endregion

		#region Public Methods

		/// <summary>
		/// Sets the base into USB or TPIP mode.  <b>This must be the first command called before connecting.</b>
		/// </summary>
		/// <param name="value"> 0 (None), 1(TCPIP), or 2(USB)</param>
		public void SetBaseInterfaceType(int value)
		{
			// Values outside 0 to 2 raise an error and leave the type unchanged; 1 is cast to TCP
			// and 2 to USB.
			if (value > 2 || value < 0)
				this.FireError("Invalid communication type; may only be 0 = None, 1 = TCPIP, or 2 = USB");
			else
				this.CommType = (TCommType)value;
		}

		/// <summary>
		/// Calling this method will reset the base's system to default parameters.  
		/// <b>Use with caution!</b>
		/// <remarks> See the mannual to determine if you want to reset just the 
		/// application (power cycle the base) or if you want to reset everything.</remarks>
		/// </summary>
		/// <param name="global">True to only reset the avtive application, 
		/// false (default) to delete the active application and return the base to 
		/// factory default.</param>
        public unsafe void ResetBase(bool global)
        {
            // Both packets are built up front; global true sends TMTC29 and false sends TMTC26,
            // and nothing is sent while the cached Connected flag is false. No acknowledge is
            // awaited, so the method reports no result.
            TMTC29 cmd = new TMTC29();
            TMTC26 cmd1 = new TMTC26();

            if (this.Connected)
            {
                if (global)
                {
                    byte[] msg = cmd.GetSendBytes();
                    this.sendToBase(msg);
                }
                else
                {
                    byte[] msg = cmd1.GetSendBytes();
                    this.sendToBase(msg);
                }
            }
        }

        /// <summary>
		/// Gets a list of bases connected to the system.  <b>Use this command prior to connecting to the base.</b>
		/// </summary>
		/// <returns>String of serial numbers delimited by a comma.</returns>
		public unsafe string GetAvailableBases()
		{
            FireDebug("GetAvailableBases()");
            // Throws rather than calling FireError, so this gate does not depend on
            // ExceptionsEnabled.
            if (!Validated)
                throw new Exception("Application was created without a valid license!  Please contact the vendor.");
            // Refuses while connected; an existing disconnected Communicator goes through
            // Disconnect first and is then replaced.
            if (Communicator != null)
            {
                if(Communicator.Connected)
                {
                    FireError("Connected!  Please disconnect before getting available bases.");
                    return String.Empty;
                }
                else
                {
                    Disconnect();
                }
            }

            // A fresh Communication object gets the current timeout, debug and error settings
            // before enumeration.
            Communicator = new Communication();
            Communicator.CommunicationTimeout = this.communicationTimeout;
            if (Communicator.Connected == false)
            {
                Communicator.DebugEventsEnabled = this.debugEnabled;
                Communicator.ErrorEventsEnabled = this.errorsEnabled;
                Communicator.CommunicationTimeout = this.communicationTimeout;
            }

            string returnSerials = String.Empty;
            // The transport returns serial numbers joined by commas; each base is opened over USB
            // in turn to read its saved name.
            String[] serials = Communicator.GetAvailableBases().Split(new char[] { ',' });

            for (int i = 0; i < serials.Length; i++)
            {
                string serial = serials[i];
                // Only one base is open at a time, so any open connection is closed before the
                // next serial is tried.
                if (Communicator.Connected)
                {
                    Disconnect();
                }
                Communicator.SerialNumber = serial;
                Communicator.Connect(TCommType.USB);
                if (Communicator.Connected)
                {
                    // Appends serial-name followed by a comma from requestBaseSettings, or nothing
                    // on failure.
                    string tempReturn = requestBaseSettings(serial);
                    returnSerials = returnSerials + tempReturn;
                }
                // If the list is still empty after a base, the scan stops, so a failure on the
                // first base ends enumeration with later serials untried.
                if (returnSerials == String.Empty)
                {
                    Disconnect();
                    break;
                }
                else if (BaseToPC.BasePropsSaved.productID == 145 || BaseToPC.BasePropsSaved.productID == 146)
                {
                    // Accepted product IDs 145 and 146; the base is closed again so the caller can
                    // open one later with Connect.
                    Disconnect();
                }
                else
                {
                    // Any other product ID ends the whole scan with the text No device found,
                    // discarding bases already listed.
                    Disconnect();
                    FireError("This software is not compatible for the hardware provided.");
                    return "No device found";
                }
            }
            if (returnSerials.Length > 0)
            {
                // Trims trailing commas and NULs; for two bases the result looks like
                // serial1-name1,serial2-name2.
                returnSerials = returnSerials.Trim(',');
                returnSerials = returnSerials.Trim('\0');
            }
            else
            {
                // The same text is returned for no bases as for incompatible hardware, so callers
                // compare against it.
                returnSerials = "No device found";
            }
            return returnSerials;
        }

		/// <summary>
		/// Determines whether a keypad is in the activated keypad list.
		/// </summary>
		/// <param name="SerialNumber">The serial number of the keypad.</param>
		/// <returns>True if the keypad is in the active list, otherwise false.</returns>
        public bool IsKeypadInList(string SerialNumber)
        {
            FireDebug("IsKeypadInList(" + SerialNumber + ")");
            int keypadSN = NONEXISTANTKEYPAD;
            bool keypadFound = false;
            try
            {
                // Serials are hex strings, so 00A1B2 parses to 0xA1B2; invalid text raises an
                // error and returns false without touching FoundKeypadIndex.
                keypadSN = int.Parse(SerialNumber, System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception ex)
            {
                FireError("Invalid hexadecimal serial number entered.  IsKeypadInList():" + ex.Message);
                return false;
            }

            // Defaults to 1 so an empty list reports ID 1 as the next free slot.
            FoundKeypadIndex = 1;
            // Slot 0 holds the count; with no keypads the scan is skipped.
            if (this.IntKeypadList[0] < 1)
            {
                return false;
            }
            // The first matching ID wins, so if one serial sits in two slots only the lower ID is
            // found.
            for (int idxKeypad = 1; idxKeypad <= MAXBASEGROUPS * KEYPADSPERGROUP; ++idxKeypad)
            {
                if (this.IntKeypadList[idxKeypad] == keypadSN)
                {
                    keypadFound = true;
                    FoundKeypadIndex = idxKeypad;
                    break;
                }
            }
            if (!keypadFound)
            {
                // When not found, FoundKeypadIndex becomes the lowest free (-1) or zero-serial (0)
                // slot, or 501 when all 500 hold serials.
                int i = 1;
                for (; i <= MAXBASEGROUPS * KEYPADSPERGROUP; ++i)
                {
                    if (this.IntKeypadList[i] == NONEXISTANTKEYPAD || this.IntKeypadList[i] == 0)
                    {
                        break;
                    }
                }
                FoundKeypadIndex = i;
            }
            return keypadFound;
        }


        /// <summary>
        /// Attempts to connect to a TCPIP based device using standard socket connection over Ethernet.
        /// </summary>
        /// <param name="IPAddress">String based IP Address of the device.</param>
        /// <param name="Port">Port number used to connect to device.</param>
        /// <returns>True if successful, otherwise false.</returns>
		public bool Connect(string IPAddress, int Port)
		{
			try
			{
				// A non-empty address and non-negative port switch the interface type to TCP
				// before the shared Connect path runs; a null address throws inside the try and is
				// reported as an error.
				if (IPAddress.Length >= 1 && Port >= 0)
				{
					this.Communicator.TCPAddress = IPAddress;
					this.Communicator.TCPPort = Port;
					this.CommType = TCommType.TCPIP;
				}
				else
				{
					FireError("Invalid address or port parameter.  Please correct and try again.");
					return false;
				}
			}
			catch (Exception e)
			{
				this.FireError("Connect(TCP): " + e.Message);
				return false;
			}
			// Marks the first attempt so a failed base-info request in Connect disconnects and
			// retries through this method.
			this.FirstTimeThrough = true;
			// An empty serial is allowed because the TCP path does not need one.
			return this.Connect("");
		}

        /// <summary>
        /// Connects to the device based on serial number.  Use <c>GetAvailableBases()</c> call to obtain a list of devices connected to the USB interface.
        /// </summary>
        /// <param name="SerialNumber">The serial number of the device you want to connect to.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public unsafe bool Connect(string SerialNumber)
        {
            Exception exception1 = null;
            Exception exception = null;

            // The license gate throws regardless of ExceptionsEnabled.
            if (!Validated)
                throw new Exception("Application was created without a valid license!  Please contact the vendor.");
            FireDebug("Connect(" + SerialNumber + ")");
            // No interface type chosen means USB, which requires a serial number.
            if(CommType == TCommType.None)
                CommType = TCommType.USB;
            if(SerialNumber.Length < 1 && CommType == TCommType.USB)
            {
                FireError("Connect(): Serial Number is required.  Please call GetAvailableBases() method!");
                return false;
            }
			if (this.Communicator == null)
			{
				this.Communicator = new Communication();
			}
			// Refreshes the cached flag; an existing connection skips to the already-connected
			// error.
			this.connected = this.Communicator.Connected;
			if (!this.Communicator.Connected)
			{
                Communicator.DebugEventsEnabled = debugEnabled;
                Communicator.ErrorEventsEnabled = errorsEnabled;
                Communicator.CommunicationTimeout = communicationTimeout;
                // Only the part before the first hyphen is used, so an entry from
                // GetAvailableBases such as serial-name can be passed unchanged.
                string[] s = SerialNumber.Split(new char[] { '-' });
                Communicator.SerialNumber = s[0];
                FTHandle = null;
                // Communicator.Connect returns the transport handle; null means the link could not
                // be opened.
                FTHandle = Communicator.Connect(CommType);
                if (FTHandle == null)
                {
                    return false;
                }
                if(Communicator.Connected)
                {
                    // GetBaseInfo asks for the live properties, and processKeypadData copies them
                    // into the cached setting fields.
                    if(!GetBaseInfo())
                    {
                        // On a first TCP attempt a failure disconnects the transport and runs
                        // Connect(address, port) again with the stored address and port.
                        if (this.FirstTimeThrough && CommType == TCommType.TCPIP)
                        {
                            this.FirstTimeThrough = false;
                            Communicator.Disconnect();
                            Communication lComm = this.Communicator;
                            return this.Connect(lComm.TCPAddress, lComm.TCPPort);
                        }
                        Disconnect();
                        return false;
                    }
                    else
                    {
                        FireDebug("Communicator connected.");
                        // requestBaseSettings fills baseSerial and productID from the saved
                        // properties; an empty result means no usable reply.
                        string tempReturn = requestBaseSettings(String.Empty);
                        if(tempReturn == String.Empty)
                        {
                            Disconnect();
                            return false;
                        }

                        // Only product IDs 145 and 146 are accepted; any other closes the link.
                        switch (BaseToPC.BasePropsSaved.productID)
                        {
                            case 145:
                            case 146:
                                break;
                            default:
                                Disconnect();
                                FireError("This software is not compatible for the hardware provided.");
                                return false;
                        }
                    }                 
                }
                // The serial parses as hex; values up to 256, such as 000100, are refused, while
                // 000101 passes.
                if (UInt32.Parse(this.baseSerial, System.Globalization.NumberStyles.HexNumber) <= 256)
                {
                    Disconnect();
                    FireError("This base is a beta base and can not be used with this production API.");
                    return false;
                }
                // With no session stored locally the base's session and group are adopted;
                // otherwise the stored one is pushed to firmware 2.0 or newer, so a session set
                // before a reconnect survives it.
                if (String.Compare(this.baseSession, String.Empty) == 0)
                {
                    TBaseToPC lBaseToPC = this.BaseToPC;
                    this.baseSession = lBaseToPC.BaseProps.BaseSession;
                    this.baseGroup = lBaseToPC.BaseProps.BaseGroup;
                }
                else
                {
                    if (Double.Parse(this.baseVersion, CultureInfo.InvariantCulture) >= 2.0)
                    {
                        this.SetSession(this.baseSession, this.baseGroup);
                    }
                }
                // Fixed packet-control defaults of 8 sequential link packets and answer and
                // message periods of 3 are sent on every connect, replacing whatever the base
                // held.
                this.seqLinkPackets = 8;
                this.answerPackets = 3;
                this.messagePackets = 3;
                if (!this.updatePacketControl())
                {
                    return false;
                }

                // Sends the scanning-range packet for the current keypad count and power options.
                if (this.Communicator != null && this.Communicator.Connected && !this.determineOptimalScanningRange(true))
                {
                    return false;
                }

                try
                {
                    // Starts the long-message timer at 80 ms; a failure here ends the connect with
                    // an error.
                    this.SendLongDataTimer.Change(80, 80);
                }
                catch (Exception e)
                {
                    exception1 = e;
                    FireError("Connect(" + SerialNumber + "):" + exception1.Message);
                    return false;
                }

                try
                {
                    // The SMS vote timer stays off until BeginQuestion runs with SMSEntry set.
                    this.SMSVoteTimer.Change(-1, -1);
                }
                catch (Exception e)
                {
                    exception = e;
                    FireError("Connect(" + SerialNumber + "):" + exception.Message);
                    return false;
                }

                this.connected = this.Communicator.Connected;
                if (CommType == TCommType.TCPIP)
                {
                    // TCP links get a keep-alive check every 5000 ms; processKeypadData pushes it
                    // back to 5000 ms whenever a message arrives, so probes only run after
                    // silence.
                    TCPKeepAlive.Change(5000, 5000);
                }
                // Clearing the flag re-enables timeout errors in checkForResponse for normal use.
                FirstTimeThrough = false;
                return true;
            }
			else
			{
				this.connected = this.Communicator.Connected;
				this.FireError("Already connected to a base!");
				return false;
			}
		}

		/// <summary>
		/// Disconnect from current connection.
		/// </summary>
		public void Disconnect()
		{
			this.FireDebug("Disconnect()");
            // Set before the goodbye exchange so a missing reply raises no timeout error.
            this.FirstTimeThrough = true;
            if(this.CommType == TCommType.TCPIP)
                this.TCPKeepAlive.Change(-1, -1);
            // Resetting the type means the next Connect(serial) defaults to USB unless the type is
            // set again; the checkForResponse below therefore uses its non-USB acknowledge limit
            // of 2000 ms.
            this.CommType = TCommType.None;
            if(this.Communicator != null && this.Communicator.Connected)
			{
				// Custom soft keys are forgotten, so a CustomSoftKeys question after reconnecting
				// needs them set again.
				this.customSoftKeys = String.Empty;           
                // Sends TMTC18 and waits for an acknowledge unless KeepAliveTries equals
                // MAXKEEPALIVETRIES.
                if (this.KeepAliveTries != MAXKEEPALIVETRIES)
                {
                    TMTC18 tempMessage = new TMTC18();
                    byte[] tempBytes = tempMessage.GetSendBytes();
                    this.responseType[(int)TResponseType.Acknowledge] = false;
                    this.sendToBase(tempBytes);
                    this.checkForResponse(TResponseType.Acknowledge);
                }
				// Closes the transport; the keypad list and queued votes are kept.
				this.Communicator.Disconnect();
				// Clears identity fields; baseSession is kept and pushed back on the next connect.
				this.GotBaseProperties = false;
				this.baseSerial = String.Empty;
                this.model = String.Empty;
				this.connected = this.Communicator.Connected;
			}
		}

		/// <summary>
		/// Adds a keypad to the activated keypads list.
		/// </summary>
		/// <param name="serialNumber">Serial number of the keypad.</param>
		/// <param name="keypadID">Number (from 0 - 500) that will be assigned to the keypad (1 - 500).  Keypad with ID of 0 will accept all votes but won{'}t be relayed to you from the base.</param>
		/// <param name="overwrite">True to overwrite an already existing serial number.</param>
		/// <returns>True if keypad was successfully added, otherwise false.</returns>
		public bool AddKeypad(string serialNumber, int keypadID, bool overwrite)
		{
			// Needs a connection although the list is kept locally; the base learns of the change
			// only through the scanning-range packet sent afterwards.
			if(!this.Communicator.Connected)
			{
				this.FireError("You must be connected to a base to add to the keypad list");
				return false;
			}
			this.FireDebug("AddKeypad(" + serialNumber + ", " + keypadID.ToString() + ", " + overwrite.ToString() + ")");
            bool returnValue = true;
            int serial = NONEXISTANTKEYPAD;
            try
            {
                // Hex serial; invalid text raises an error and returns false.
                serial = int.Parse(serialNumber, System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception e)
            {
                this.FireError("Invalid hexidecimal Serial Number " + serialNumber + "  "  + e.Message);
                return false;
            }
				
			// ID 0 and negatives are refused; IDs are used directly as IntKeypadList indexes.
			if(keypadID <= 0)
            {
                FireError("KeypadID is less than the minimum ID allowed (0)");
                return false;
            }

            // The zero serial never overwrites, and it skips the duplicate and capacity checks
            // below.
            if(serial == 0)
            {
                // Special case of ID = 0
                overwrite = false;
            }

			// IsKeypadInList also sets FoundKeypadIndex, used in the error text; a duplicate
			// raises OnDuplicateID with the requested ID.
			if((this.IsKeypadInList(serialNumber) == true) && (overwrite == false) && (serial != 0))
			{
				this.raise_OnDuplicateID(this.baseSerial, serialNumber, keypadID);
				this.FireError("Keypad " + serialNumber + " is already in the list at address: " + this.FoundKeypadIndex + "!");
				return false;
			}
			// When the list is at MaxKeypadsAllowed only an overwrite of an occupied slot is
			// allowed, since it does not raise the count; with the limit at 10 and 10 keypads
			// listed, adding at a free ID fails.
			if((this.IntKeypadList[0] + 1 > this.maxKeypadsAllowed) && (serial != 0))
			{
				if ((overwrite == false) || (this.IntKeypadList[keypadID] == NONEXISTANTKEYPAD))
				{
					this.FireError("Number of keypads exceeds the maximum number of keypads (" + this.maxKeypadsAllowed.ToString() + ").");
					return false;
				}
			}
			if(overwrite == true)
            {
                // Only a free slot adds to the count; replacing an existing serial keeps it.
                if (this.IntKeypadList[keypadID] == NONEXISTANTKEYPAD)
                {
                    NumberOfKeypads++;
                }
                this.IntKeypadList[keypadID] = serial;
                IntKeypadList[0] = NumberOfKeypads;
                // Join-request handling defers this to a single update after processRequest.
                if (!this.FromJoinRequest)
                {
                    determineOptimalScanningRange(false);
                }
            }
			else
            {
				// Without overwrite an occupied slot is an error, except that the zero serial
				// returns true and leaves the slot as it was.
				int loc = this.IntKeypadList[keypadID];
				if (loc != NONEXISTANTKEYPAD && loc != 0)
                {
					if (serial != 0)
					{
						this.FireError("Keypad " + this.IntKeypadList[keypadID].ToString("X") + " already assigned ID " + keypadID.ToString() + ".");
						return false;
					}
					return true;
				}
                this.IntKeypadList[keypadID] = serial;
                // The zero serial is stored but not counted.
                if (this.IntKeypadList[keypadID] != 0)
                {
                    NumberOfKeypads++;
                }
                this.IntKeypadList[0] = NumberOfKeypads;
                if(!this.FromJoinRequest)
                {
                    determineOptimalScanningRange(false);
                }
				returnValue = true;
			}
			return returnValue;
		}

		/// <summary>
		/// Adds a keypad to the system using the next available ID for that keypad.
		/// </summary>
		/// <param name="serialNumber">Serial number of the keypad.</param>
		/// <returns>True if keypad was successfully added, otherwise false.</returns>
		public bool AddKeypad(string serialNumber)
		{
			// Chooses the ID itself: IsKeypadInList yields the keypad's current slot or the first
			// free one, and the add then uses that ID.
			if (!this.Communicator.Connected)
			{
				this.FireError("You must be connected to a base to add to the keypad list");
				return false;
			}
			this.FireDebug("AddKeypad(" + serialNumber + ")");
			int nLoc;
            bool retVal = true;
			try
			{
				// Zero is refused here; it may only be placed at an explicit ID.
				if (int.Parse(serialNumber, System.Globalization.NumberStyles.HexNumber) == 0)
				{
					this.FireError("Zero serial number is not valid.  You must use the keypad ID in the method to control groups.");
					return false;
				}
			}
			catch (Exception e)
			{
				this.FireError("Invalid hexidecimal SerialNumber: " + serialNumber + "  " + e.Message);
				return false;
			}
			this.IsKeypadInList(serialNumber);
            // Static mode overwrites at the found slot when it does not already hold this serial,
            // so a listed keypad returns true with no change.
            if (this.addressMode == TAddressMode.Static)
			{
                nLoc = FoundKeypadIndex;
                if (int.Parse(serialNumber, System.Globalization.NumberStyles.HexNumber) != this.IntKeypadList[nLoc])
				{
                    retVal = this.AddKeypad(serialNumber, this.FoundKeypadIndex, true);
				}
			}
			else
			{
                nLoc = this.FoundKeypadIndex;
                // Dynamic mode returns false without an error when FoundKeypadIndex is 501,
                // meaning every slot is taken.
                if (nLoc > MAXBASEGROUPS * KEYPADSPERGROUP)
				{
					return false;
				}
                if (int.Parse(serialNumber, System.Globalization.NumberStyles.HexNumber) != this.IntKeypadList[this.FoundKeypadIndex])
				{
                    retVal = this.AddKeypad(serialNumber, this.FoundKeypadIndex, false);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Overwrites the target keypad's stored base ID.
		/// </summary>
		/// <param name="serialNumber">The serial number of the keypad being trained.</param>
		/// <param name="keypadID">The ID to be overwritten with in the keypad.</param>
		/// <remarks>After a successful transmission, the keypad will cycle power and 
		/// wait for an acknowledge.  If the acknowledge is successful, the base will 
		/// update the keypad list and the keypad will power back down.</remarks>
		/// <param name="baseID">BaseID to set in the target keypad.</param>
		/// <returns>True if successful, otherwise false</returns>
		public bool TrainKeypad(string serialNumber, int keypadID, Byte baseID)
		{
			this.FireDebug("TrainKeypad: " + serialNumber + " KeypadID: " + keypadID.ToString() + " BaseID: " + baseID.ToString());
			// Base IDs above 75 are refused.
			if (baseID > 75)
			{
				this.FireError("Training Base ID cannot be greater than 75 or less than or equal to zero.");
				return false;
			}
			// IDs 0 to 500 pass; ID 0 gives group 0 and address 0 below because -1 / 100 is 0 in
			// integer division.
			if (keypadID < 0 || keypadID > 500)
			{
				this.FireError("Training keypad ID cannot be greater than 500 or less than or equal to zero.");
				return false;
			}
			TMTC24 message = new TMTC24();
			message.Serial = serialNumber;
			// Splits the ID into a group and an address from 1 to 100: ID 100 is group 0, address
			// 100, and ID 101 is group 1, address 1.
			byte group = (byte)((keypadID - 1) / 100);
			message.Group = group;
			message.Address = (byte)(keypadID - group * 100);
			message.BaseID = baseID;
			this.responseType[(int)TResponseType.Acknowledge] = false;
			byte[] arrByte = message.GetSendBytes();

			if (!this.sendToBase(arrByte))
                return false;
            // Returns true only when the base acknowledges the TMTC24 packet.
            return this.checkForResponse(TResponseType.Acknowledge) == TSendResult.OK;
		}

		/// <summary>
		/// Reset the keypad list to empty.
		/// </summary>
		public void ClearKeypadList()
		{
			FireDebug("ClearKeypadList()");
			// Empties the local list and count, then sends the scanning-range packet for an empty
			// list; nothing is returned, so a failed send shows only through events.
			this.IntKeypadList[0] = 0;
			this.NumberOfKeypads = 0;
			
			for (int x = 1; x <= MAXBASEGROUPS * KEYPADSPERGROUP; ++x)
			{
				this.IntKeypadList[x] = NONEXISTANTKEYPAD;
			}
			determineOptimalScanningRange(false);
		}

        /// <summary>
        /// Clear the data buffer if data read from base is not being processed for some reason.
        /// </summary>
        /// <remarks>In some cases the buffers will become full and the API will not clear them out automatically.  Use with caution, however, because unhandled exceptions may occur.</remarks>
        public void ClearDataBuffer()
        {
            Communication comm = this.Communicator;
            if (comm != null)
            {
                // Drops messages waiting in the transport without parsing them, so any votes among
                // them are lost.
                comm.ClearMessages();
            }
        }

		/// <summary>
		/// Removes an address from the base's system by keypad ID number (1 - 500).
		/// </summary>
		/// <param name="keypadID">ID of the keypad to be removed.</param>
		public void RemoveKeypad(int keypadID)
        {
                int targetID;

			    FireDebug("RemoveKeypad(" + keypadID.ToString() + ")");
			    // IDs outside 1 to 500 raise an error; removing a free slot changes nothing but
			    // still resends the scanning range.
			    if( (keypadID <= 0) || (keypadID > 500))
			    {
				    FireError("Keypad ID must be 1 - 500.");
			    }
			    else
			    {
				    targetID = this.IntKeypadList[keypadID];
				    if (targetID != NONEXISTANTKEYPAD)
				    {
					    // The zero-serial entry is removed without changing the count.
					    if (targetID != 0)
					    {
						    NumberOfKeypads--;
					    }
					    this.IntKeypadList[0] = NumberOfKeypads;
                        this.IntKeypadList[keypadID] = NONEXISTANTKEYPAD;
				    }
                    determineOptimalScanningRange(false);
			    }
		}
        
		/// <summary>
		/// Removes a keypad from the base's list by its serial number.
		/// </summary>
		/// <param name="SerialNumber">Serial Number of the keypad to be removed.</param>
		public void RemoveKeypad(string SerialNumber)
		{
			FireDebug("RemoveKeypad(" + SerialNumber + ")");
            int keypad = 1;
            bool found = false;
			// Linear search from ID 1, so only the first slot with a matching serial is cleared;
			// the serial is parsed on each comparison, and invalid hex raises from int.Parse to
			// the caller.
			while (keypad <= MAXBASEGROUPS * KEYPADSPERGROUP)
			{
				if (int.Parse(SerialNumber, System.Globalization.NumberStyles.HexNumber) == this.IntKeypadList[keypad])
                {
					found = true;
					break;
				}
				keypad++;
			}
			if (found)
			{
				if (this.IntKeypadList[keypad] != 0)
				{
					int n = this.NumberOfKeypads - 1;
					this.NumberOfKeypads = n;
					this.IntKeypadList[0] = n;
				}
				this.IntKeypadList[keypad] = NONEXISTANTKEYPAD;
			}
            determineOptimalScanningRange(false);
		}

		/// <summary>
		/// Lock keys at selected keypad(s).
		/// </summary>
		/// <param name="Keys">String denoting locked keys.<br>0 - Lock all keys off</br>
		/// <br>1 - Lock left and right arrows off</br><br>2 - Lock up and down arrows off</br><br>3 - Lock 2 and 3 keys off</br>
		/// <br>4 - Lock 5, 6, 7, and 8 keys off</br><br>5 - Lock 7 and 8 keys off</br></param>
		public void LockKeys(string Keys)
		{
			FireDebug("LockKeys(" + Keys + ")");
			// Collects the listed keypads, each with its serial and a group-and-address byte, into
			// one TMTC1B packet and sends it without waiting for an acknowledge.
			ThreadSafeKeypadLockQueue keyLocks = new ThreadSafeKeypadLockQueue();
            TMTC1B keyLock = new TMTC1B();
			keyLocks.LockKeys = Keys;
			keyLocks.Allowed = true;
			byte nLoop = 1;
			// Number of 100-ID blocks to scan, one more than MaxKeypadsAllowed / 100.
			byte maxBlock = (byte)((this.maxKeypadsAllowed / 100) + 1);
			do
			{
				byte address = 1;
				do
				{
					if (this.IntKeypadList[nLoop + address] != 0 && this.IntKeypadList[nLoop + address] != NONEXISTANTKEYPAD)
					{
						// Group code 128 locks and 129 unlocks, chosen by FromUnlock.
						keyLocks.Group = this.FromUnlock ? (byte)129 : (byte)128;
						keyLocks.Address = address;
						keyLocks.EnableTime = 5000;
						keyLocks.QueueTime = DateTime.Now;
						keyLocks.UnLockKeys = this.FromUnlock;
						keyLocks.Serial = this.IntKeypadList[nLoop + address];
                        keyLock.AddLockedKey(keyLocks);
                    }
					address = (byte)(address + 1);
				}
				while ((address <= 100));
			}
			while ((nLoop += 100) <= (maxBlock * 100));
			byte[] arrByte = keyLock.GetSendBytes();
			// On USB the packet goes out only when checkCTS returns true; otherwise it is dropped
			// without an error.
			if (this.CommType != TCommType.USB || this.checkCTS())
			{
				// FromUnlock is cleared before sending, and UnlockKeys clears it again afterwards.
				this.FromUnlock = false;
				this.sendToBase(arrByte);
				Thread.Sleep(4);
			}
		}

		/// <summary>
		/// Allows unlocked keys on specific keypads.
		/// </summary>
		/// <param name="Keys">String of unlocked keys (See LockKeys).</param>
		public void UnlockKeys(string Keys)
		{
			FireDebug("UnlockKeys(" + Keys + ")");
			// Reuses LockKeys with FromUnlock set, which switches the group code and the unlock
			// flag of every entry.
			this.FromUnlock = true;
			this.LockKeys(Keys);
			this.FromUnlock = false;
		}

		/// <summary>
		/// Relays information to Login command.
		/// </summary>
		/// <param name="serialNumber">Serial number of the keypad.</param>
		/// <param name="passed">True if login attempt passed, otherwise false.</param>
		public void KeypadLoginResult(string serialNumber, bool passed)
		{
            TMTC21 message;
			FireDebug("KeypadLoginResult(" + serialNumber + ", " + passed.ToString() + ")");
            // Tells the base whether a keypad's password passed after OnKeypadLogin; silently
            // skipped while disconnected.
            if (this.Communicator != null && this.Communicator.Connected)
            {
                message = new TMTC21();

                TMTC22 messageStatic = new TMTC22();      // Use a static addressable message
                Byte[] messageBytes;
                // The keypad must be in the list; IsKeypadInList also supplies its ID through
                // FoundKeypadIndex.
                if (this.IsKeypadInList(serialNumber))
                {
                    if (passed)
                    {
                        // Static mode answers with TMTC21 addressed by ID; dynamic mode uses
                        // TMTC22 addressed by serial, group and address.
                        if (this.addressMode == TAddressMode.Static)
                        {
                            message.Address = this.FoundKeypadIndex;
                            message.LoggedIn = true;
                            messageBytes = message.GetSendBytes();
                        }
                        else
                        {
                            messageStatic.Serial = serialNumber;
                            // For ID 257 the group is (257 - 1) / 100 = 2 and the address 257 -
                            // 200 = 57.
                            Byte messageGroup = (byte)((this.FoundKeypadIndex - 1) / 100);	// Zero based
                            messageStatic.Group = messageGroup;
                            messageStatic.Address = (byte)(this.FoundKeypadIndex - messageGroup * 100);	// Zero based
                            messageStatic.Login = true;
                            messageBytes = messageStatic.GetSendBytes();
                        }
                    }
                    else
                    {
                        if (this.addressMode == TAddressMode.Static)
                        {
                            message.Address = this.FoundKeypadIndex;
                            message.LoggedIn = false;
                            messageBytes = message.GetSendBytes();
                        }
                        else
                        {
                            // A failed dynamic login uses group 0 and address 128 instead of the
                            // keypad's slot, the same values processRequest sends for a login
                            // arriving without a password.
                            messageStatic.Serial = serialNumber;
                            messageStatic.Group = 0;
                            messageStatic.Address = 128;
                            messageStatic.Login = false;
                            messageBytes = messageStatic.GetSendBytes();
                        }
                    }
                    // On USB the answer is sent only when checkCTS returns true; otherwise nothing
                    // is sent and no error is raised.
                    if (CommType != TCommType.USB || this.checkCTS())
                    {
                        this.sendToBase(messageBytes);
                        IDisposable staticDisposable = messageStatic as IDisposable;
                        if (staticDisposable != null)
                        {
                            staticDisposable.Dispose();
                        }
                        IDisposable messageDisposable = message as IDisposable;
                        if (messageDisposable != null)
                        {
                            messageDisposable.Dispose();
                        }
                        Thread.Sleep(4);
                    }
                }
                else
                {
                    // The check is list membership only.
                    this.FireError("Keypad: " + serialNumber + " did not request login!");
                    IDisposable staticDisposable = messageStatic as IDisposable;
                    if (staticDisposable != null)
                    {
                        staticDisposable.Dispose();
                    }
                    IDisposable messageDisposable = message as IDisposable;
                    if (messageDisposable != null)
                    {
                        messageDisposable.Dispose();
                    }
                }
            }
		}

        /// <summary>
        /// Starts a new polling question that is not multi-alpha.
        /// </summary>
        /// <param name="questionNumber">Question number that may be referenced later or displayed on keypad with MTC11 command.</param>
        /// <param name="answerType">The type of question to ask.</param>
        public void BeginQuestion(int questionNumber, AnswerType answerType)
        {
            // Both short overloads use a blank first line.
            this.BeginQuestion(ClickBase.LineOnePrompt.Blank, questionNumber, answerType, String.Empty);
        }

        /// <summary>
        /// Starts a new polling question that can be multi-alpha.
        /// </summary>
        /// <param name="questionNumber">Question number that may be referenced later or displayed on keypad with MTC11 command.</param>
        /// <param name="answerType">The type of question to ask.</param>
        /// <param name="answer">The correct answer to the question; must be blank, null, or the same number of characters as the answerType (example: YesNo = 1).  MultiAlphaNumeric may select any length not longer than 12.</param>
        public void BeginQuestion(int questionNumber, AnswerType answerType, string answer)
        {
            this.BeginQuestion(ClickBase.LineOnePrompt.Blank, questionNumber, answerType, answer);
        }

        /// <summary>
        /// Starts a new polling question via Enumerated commands MTC11 (TAnswerType) and MTC0C (TLinOnePrompt)
        /// </summary>
        /// <param name="lineOnePrompt">String that will be displayed on first line.  Default is "QUESTION (question number)"</param>
        /// <param name="questionNumber">Number of the question from 0 - 99; additional questions outside this range will be relayed to the pc only.</param>
        /// <param name="answerType">Type of polling question.</param>
        /// <param name="answer">Correct answer to the question where the length of the string corresponds to the answer type x length.  Must be a length of 1 for MultiAlphanumeric too.  This must be set prior to calling ShowAnswer().</param>
        public void BeginQuestion(LineOnePrompt lineOnePrompt, int questionNumber, AnswerType answerType, string answer)
        {
            this.FireDebug("BeginQuestion(" + lineOnePrompt.ToString() + ", " + questionNumber.ToString() + ", " + answerType.ToString() + ", " + answer + ")");
            Communication lComm = this.Communicator;
            if (lComm == null || !lComm.Connected)
			{
				this.FireError("Base not connected.  Connect to base before calling BeginQuestion().");
				return;
			}

			// Relies on the AnswerType ordering from SingleAlpha to CustomSoftKeys; values outside
			// that numeric range are refused.
			if (answerType < AnswerType.SingleAlpha || answerType > AnswerType.CustomSoftKeys)
			{
				this.FireError("Invalid question type.  Please correct and try again.");
				return;
			}
			// Answers up to 12 characters pass; a null answer throws a NullReferenceException at
			// this check.
			if (answer.Length > 12)
			{
				this.FireError("Answer must be less than 12 characters long.");
				return;
			}
			if (questionNumber < 0)
			{
				this.FireError("Question Number cannot be a negative number.");
				return;
			}
			// Only the QuestionNumber prompt limits the number to 255; other prompts accept any
			// non-negative number, which is later cast to a byte, so 300 is sent as 44.
			if (lineOnePrompt == LineOnePrompt.QuestionNumber && questionNumber > 255)
			{
				this.FireError("Question number can not exceed 255 when displayed on LCD.");
				return;
			}
			// The CustomSoftKeys type needs soft keys set first through CustomSoftKeys, which
			// Disconnect clears.
			if (answerType == AnswerType.CustomSoftKeys && this.customSoftKeys.Length < 1)
			{
				this.FireError("Custom soft key string is not set!");
				return;
			}
			// Only MultiAlphaNumeric may carry a multi-character answer.
			if (answer.Length > 1 && answerType != AnswerType.MultiAlphaNumeric)
			{
				this.FireError("Correct Answer length must be a length of 1 for an Answer Type that is not MultiAlphanumeric!");
				return;
			}

            // SMS entry starts the partial-vote expiry check every second.
            if (sMSEntry)
            {
                this.SMSVoteTimer.Change(1000, 1000);
            }
            // With automation the stored counter increments and the argument is ignored.
            if (automateQuestionNumber)
            {
                QuestionNumber++;
            }
            else
            {
                this.QuestionNumber = questionNumber;
            }
            // KeypadQuestionOptions persists between questions, so fields not set here keep their
            // last values; the alert key is set when alerts are enabled and is not cleared here
            // otherwise.
            this.KeypadQuestionOptions.LineOne = (TLineOnePrompt)lineOnePrompt;
			this.KeypadQuestionOptions.AnswerType = (TAnswerType)answerType;
			this.KeypadQuestionOptions.Answer = answer;
			this.KeypadQuestionOptions.QuestionNumber = (byte)this.QuestionNumber;
            this.KeypadQuestionOptions.SMSEntry = sMSEntry;
			if (this.keypadAlertEnabled)
			{
                this.KeypadQuestionOptions.Keys.Alert = true;
			}
			// YesNo and TrueFalse clear the middle soft key.
			if (answerType == AnswerType.YesNo || answerType == AnswerType.TrueFalse)
			{
				this.KeypadQuestionOptions.Keys.SoftMid = false;
			}
			this.responseType[(int)TResponseType.Acknowledge] = false;
			byte[] arrByte = this.KeypadQuestionOptions.GetSendBytes();
			// The acknowledge result is not reported; failures appear only through OnError or
			// exceptions.
			if (this.sendToBase(arrByte))
			{
				this.checkForResponse(TResponseType.Acknowledge);
				return;
			}
		}

		/// <summary>
		/// Called to collect information from the base after it has begun communication and is ready to transmit information.
		/// </summary>
		/// <returns>True if successful, otherwise false.</returns>
		public bool GetBaseInfo()
		{
			this.FireDebug("GetBaseInfo()");
            Communication lComm = this.Communicator;
            if (lComm == null || !lComm.Connected)
			{
				return false;
			}
			// Clears the BaseProperties flag, sends TMTC5 and waits up to the non-acknowledge
			// limit; when the reply arrives processKeypadData copies every reported setting into
			// the cached fields.
			this.responseType[(int)TResponseType.BaseProperties] = false;
			TMTC5 message = new TMTC5();
			byte[] byteMessage = message.GetSendBytes();
			if (!this.sendToBase(byteMessage))
			{
				IDisposable disposable = message as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				return false;
			}
			IDisposable disposable2 = message as IDisposable;
			if (disposable2 != null)
			{
				disposable2.Dispose();
			}
			return this.checkForResponse(TResponseType.BaseProperties) == TSendResult.OK;
		}

		/// <summary>
		/// Forces a keypad with a specified address off the system.
		/// </summary>
		/// <param name="address">Address of the keypad to be logged off.</param>
		public void LogoutKeypad(int address)
		{
			FireDebug("LogoutKeypad(" + address.ToString() + ")");
            Communication lComm = this.Communicator;
            if (lComm != null && lComm.Connected)
			{
				this.responseType[(int)TResponseType.Acknowledge] = false;
				TMTC21 message = new TMTC21();
				// The address goes straight into TMTC21 without a range check; LogoutAllKeypads
				// uses TMTC20 instead.
				message.Address = address;
				byte[] byteArrayOut = message.GetSendBytes();
				if (!this.sendToBase(byteArrayOut))
				{
					IDisposable disposable = message as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
					return;
				}
				IDisposable disposable2 = message as IDisposable;
				if (disposable2 != null)
				{
					disposable2.Dispose();
				}
				this.checkForResponse(TResponseType.Acknowledge);
			}
		}

		/// <summary>
		/// Logs out all the keypads in the active keypad list.
		/// </summary>
		public void LogoutAllKeypads()
		{
			FireDebug("LogoutAllKeypads()");
            Communication lComm = this.Communicator;
			if (lComm != null && lComm.Connected)
			{
				this.responseType[(int)TResponseType.Acknowledge] = false;
				// One TMTC20 packet covers every keypad; the acknowledge result is not reported.
				TMTC20 message = new TMTC20();
				byte[] byteArrayOut = message.GetSendBytes();
				if (!this.sendToBase(byteArrayOut))
				{
					IDisposable disposable = message as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
					return;
				}
				this.checkForResponse(TResponseType.Acknowledge);
			}
		}

		/// <summary>
		/// Removes all keypads listed by serial number in the comma delimited string.
		/// </summary>
		/// <param name="keypads">Comma delimited string of serial numbers to be removed.</param>
		/// <returns>True if successful, otherwise false.</returns>
		public bool RemoveKeypadByID(string keypads)
		{
			this.FireDebug("RemoveKeypadByID(" + keypads + ")");
			try
			{
				char[] comma = new char[] { ',' };
				// Each comma-separated item is parsed as a decimal keypad ID, so 3,17 removes IDs
				// 3 and 17.
				string[] data = keypads.Split(comma);
				for(int x = 0; x < data.Length; x++)
				{
					// int.Parse failures land in the catch and return false; IDs removed before a
					// bad item stay removed.
					int address = int.Parse(data[x]);
					if(address < 1 || address > 500)
					{
						FireError("Invalid keypad string input into RemoveKeypadByID().  Valid values are from 1 - 500");
						return false;
					}
					this.RemoveKeypad(address);
				}
			}
			catch (Exception e)
			{
				FireError("Invalid keypad string input into RemoveKeypadByID(): " + e.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sends a message to a keypad based on serial number.
		/// </summary>
		/// <param name="serialNumber">Serial number in hexidecimal</param>
		/// <param name="keypadMessage">Message in ASCII.</param>
		public void SendMsgBySerial(string serialNumber, string keypadMessage)
		{
			this.FireDebug("SendMsgBySerial(" + serialNumber + ", " + keypadMessage + ")");
            Communication lComm = this.Communicator;
            if (lComm != null && lComm.Connected)
			{
				// Silently ignored while disconnected. The serial must parse as hex above zero and
				// belong to a listed keypad, whose ID then selects the message record.
				if (int.Parse(serialNumber, System.Globalization.NumberStyles.HexNumber) < 1)
				{
					this.FireError("Invalid serial number.  Serial Number must be greater than zero.");
					return;
				}
				if (this.IsKeypadInList(serialNumber) == false)
				{
					this.FireError("Can not send message!  Keypad: " + serialNumber + " ID: " + this.FoundKeypadIndex.ToString() + " is not active on the system.");
					return;
				}
				if (keypadMessage.Length > 140)
				{
					this.FireError("Messages to keypads may not exceed 140 characters!");
					return;
				}
				// Compared with the stored text, which ends in a carriage return, to decide
				// whether this is a new message.
				string message = keypadMessage + "\r";
				if (this.KeypadMsgs[this.FoundKeypadIndex - 1].KeypadMsg != message)
				{
					// A different text advances the message number modulo 8, so 7 wraps to 0.
					this.KeypadMsgs[this.FoundKeypadIndex - 1].MsgNumber = (byte)((this.KeypadMsgs[this.FoundKeypadIndex - 1].MsgNumber + 1) & 7);
				}
				if (keypadMessage.Length < 12)
				{
					// Short texts are padded to 12 characters before the carriage return is
					// appended.
					keypadMessage = keypadMessage.PadRight(12, ' ');
				}
				this.KeypadMsgs[this.FoundKeypadIndex - 1].KeypadMsg = keypadMessage;
				this.KeypadMsgs[this.FoundKeypadIndex - 1].KeypadMsg = this.KeypadMsgs[this.FoundKeypadIndex - 1].KeypadMsg + "\r";
				// TimeSent at InitTime and Sent at 0 queue the message for the next
				// sendKeypadMessages pass and replace any message still pending for that keypad.
				this.KeypadMsgs[this.FoundKeypadIndex - 1].TimeSent = this.InitTime;
				this.KeypadMsgs[this.FoundKeypadIndex - 1].Sent = 0;
				this.KeypadMsgs[this.FoundKeypadIndex - 1].Global = false;
				// Starts the long-message timer at 80 ms; the method returns before any
				// transmission.
				this.SendLongDataTimer.Change(80, 80);
				return;
			}
		}

		/// <summary>
		/// Sends a message to a keypad based on ID.
		/// </summary>
		/// <param name="keypadID">ID from 1 - 500.</param>
		/// <param name="keypadMessage">Message to be sent in ASCII.</param>
		public void SendMsgByID(int keypadID, string keypadMessage)
		{
			this.FireDebug("SendMsgByID(" + keypadID.ToString() + ", " + keypadMessage + ")");
			try
			{
				if (keypadID < 1)
				{
					this.FireError("Keypad ID must be greater than zero");
				}
				else
				{
					// IDs above 500 make the array read throw, which the catch turns into an error
					// event; a slot holding the zero serial is formatted as 000000 and then
					// refused by SendMsgBySerial.
					if (this.IntKeypadList[keypadID] != NONEXISTANTKEYPAD)
					{
						int originalValue = this.IntKeypadList[keypadID];
						// Formats the stored serial as six-digit hex so SendMsgBySerial can parse
						// it back.
						this.SendMsgBySerial(originalValue.ToString("X").PadLeft(6, '0'), keypadMessage);
					}
					else
					{
						this.FireError("Keypad " + keypadID.ToString().PadLeft(3, '0') + " is not active on the system.");
					}
				}
			}
			catch (Exception e)
			{
				this.FireError("Can not send message! Invalid keypad ID: " + e.Message);
			}
		}

		/// <summary>
		/// Allows segregation and placement of keypads into specific sessions and groups.
		/// </summary>
		/// <param name="sessionName">Name of the session a maximum of 8 characters in length.</param>
		/// <param name="sessionGroup">The group number assigned to the session from 0 - 7.   Group may only be 0 if sessionName is Default or empty.</param>
		public void SetSession(string sessionName, int sessionGroup)
		{
			this.FireDebug("SetSession(" + sessionName + ", " + sessionGroup.ToString() + ")");
            Communication lComm = this.Communicator;
			if (lComm == null || !lComm.Connected)
			{
				return;
			}
			// A null name is ignored, as is the whole call while disconnected.
			if (sessionName != null)
			{
				if (sessionName.Length > 8)
				{
					this.FireError("Session name may not exceed eight characters.");
					return;
				}
				if (sessionGroup < 0 || sessionGroup > 7)
				{
					this.FireError("Invalid session group.  Valid value 0 - 7.");
					return;
				}
				// A non-zero group with an empty name is refused; an empty name with group 0 is
				// sent as an empty session.
				if (sessionName.Length < 1 && sessionGroup > 0)
				{
					this.FireError("Session name required when group is assigned.");
					return;
				}
				for (int i = 0; i < sessionName.Length; i++)
				{
					if (sessionName[i] != ' ')
					{
						break;
					}
				}
				if (sessionName.Length < 1)
				{
					sessionName = String.Empty;
					sessionGroup = 0;
				}
				if(sessionName.Length > 0 && sessionName.Length < 8)
				{
					// Names of 1 to 7 characters are centered in 8 columns: ROOM1 becomes one
					// space, ROOM1 and two spaces.
					sessionName = CenterString(sessionName, 8);
				}
				this.responseType[(int)TResponseType.Acknowledge] = false;
				TMTC15 message = new TMTC15();
				// The session is stored before sending, so it is kept locally and reused on
				// reconnect even if the base does not accept it.
				this.baseSession = sessionName;
				this.baseGroup = sessionGroup;
				message.Session = sessionName;
				message.SessionGroup = (byte)this.baseGroup;
				byte[] arrByte = message.GetSendBytes();
				if(!this.sendToBase(arrByte))
				{
					message.Dispose();
					return;
				}
				message.Dispose();
				// The acknowledge result is not reported to the caller.
				this.checkForResponse(TResponseType.Acknowledge);
			}
		}

		/// <summary>
		/// Validates the API compatibility.
		/// </summary>
		/// <remarks>This method is auto-generated and compared against values that only the vendor can sign/encrypt, therefore 
		/// if you recieve an exception and the data was obtained properly, please contact the vendor for resolution.</remarks>
		/// <param name="userLicenseBytes">Data that the vendor provided in the User.TALRELIA file bundled with the API.</param>
		public void ValidateAPI(byte[] userLicenseBytes)
		{
			// Returns the bytes of the decrypted thisSoftwareLicense.LicenseKey
			string softwareLicenseKeyAsString = decryptStringFromBytes_AES(userLicenseBytes);

			// An empty decrypted string leaves Validated false.
			if(softwareLicenseKeyAsString == String.Empty)
			{
				Validated = false;
			}
			else
			{
				// This turns the Decrpyt string into an byte array 
				Byte[] softwareLicenseKey = new Byte[(softwareLicenseKeyAsString.Length)];

				for(int index = 0; index < softwareLicenseKeyAsString.Length; index++)
				{
					// Each character is cast to a byte, keeping only its low eight bits.
					softwareLicenseKey[index] = (Byte)softwareLicenseKeyAsString[index];
				}

                // This is to prevent wild card application
                bool validLetter = true;
                // Positions 0 to 17 must each be a lowercase letter a to z; both case groups apply
                // the same check, and characters after position 17 are not checked here.
                for (int index = 0; index < softwareLicenseKey.Length; index++)
                {
                    switch (index)
                    {
                        case 0:
                        case 3:
                        case 4:
                        case 5:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                        case 15:
                        case 17:
                            if (!IsValidLetter(softwareLicenseKey[index]))
                            {
                                validLetter = false;
                            }
                            continue;

                        // All of the following are characters and should be valid lower case letters
                        case 1:
                        case 2:
                        case 6:
                        case 7:
                        case 12:
                        case 13:
                        case 14:
                        case 16:
                            if (!IsValidLetter(softwareLicenseKey[index]))
                            {
                                validLetter = false;
                            }
                            break;
                    }
                }
                // Any failed position clears Validated and returns before the comparison with the
                // license key.
                if (validLetter == false)
                {
                    this.Validated = false;
                    return;
                }

				// Now bitwise And the values
				for(int AndIndex = 0; AndIndex < (softwareLicenseKey.Length); AndIndex++)
				{
					// Compares position by position with the key of the License obtained in the
					// constructor.
					char AndedNumber = (char)((license.LicenseKey[AndIndex]) & softwareLicenseKey[AndIndex]);

					// The bitwise and oeration is correct, now check for less than or greater than
					if((char)softwareLicenseKey[AndIndex] < (char)license.LicenseKey[AndIndex])
					{                		
						// Where the decrypted byte is below the license byte, all its set bits
						// must appear in the license byte: for 0x61 against 0x63 the AND is 0x61,
						// so it passes.
						if(AndedNumber != (char)softwareLicenseKey[AndIndex])
						{
							this.Validated = false;
							break;
						}
					}
                    else if (AndedNumber != license.LicenseKey[AndIndex])
					{
						// Otherwise every set bit of the license byte must appear in the decrypted
						// byte; a failure clears Validated and ends the loop.
						this.Validated = false;
						break;
					}

					// Validated becomes true only after the last position passes.
					if(AndIndex == (softwareLicenseKey.Length - 1))
					{
						this.Validated = true;
						break;
					}
				}
			}
		}

        /// <summary>
        /// Initializes the base into the specified training mode.
        /// </summary>
        /// <param name="value">Enumerated training mode.</param>
        /// <param name="powerLevel">Enumerated base power level.  Consult base manual for correct information.  Keypads will retain the same information after communication restored.</param>
        /// <returns>True if response, otherwise False.</returns>
        public bool SetToTraining(TrainMode value, BasePowerLevel powerLevel)
        {
            FireDebug("SetToTraining(" + value.ToString() + ", " + powerLevel.ToString());
            // Sends the mode and power level in one TMTC23 packet; the stored mode changes only
            // after the base acknowledges.
            TMTC23 tempMessage = new TMTC23();
            tempMessage.TrainingMode = (TTrainingMode)value;
            tempMessage.PowerLevel = (TBasePowerLevel)powerLevel;
            byte[] byteArrayOut = tempMessage.GetSendBytes();
            if (this.sendToBase(byteArrayOut))
            {
                if (checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
                {
                    this.FireError("Training mode not set.  No acknowledge from the base!");
                    return false;
                }
                this.trainingMode = (TTrainingMode)value;
                return true;
            }
            this.FireError("Training mode not set.  Unable to send to base!");
            return false;
        }
        #endregion

        #region Private Methods

        private unsafe sbyte* StrToCharPtr(string inString)
        {
            // Marshal.StringToHGlobalAnsi allocates unmanaged memory that is not freed here; the
            // caller owns the pointer and must release it with Marshal.FreeHGlobal.
            void* pByte = (void*)Marshal.StringToHGlobalAnsi(inString);

            return (sbyte*)pByte;
        }


        /// <summary>
        /// Checks for valid multiple SMS responses on a badn ot be used internally by the API
        /// </summary>
        /// <param name="sender">Timer</param>
        private void chkSMSVotes(object sender)
        {
            // Stops its own timer during the scan so ticks cannot overlap, then restarts it at
            // 1000 ms.
            this.SMSVoteTimer.Change(-1, -1);
            List<int> removeList = new List<int>();
            int num = 0;
            foreach (TVotes votes in this.MultiVotes)
            {
                DateTime startTime = votes.Received;
                // Partial votes older than SMSVoteTimeout are reported with the data collected so
                // far, and their index is noted for removal.
                if (DateTime.Now.Subtract(startTime).TotalMilliseconds > this.sMSVoteTimeout)
                {
                    removeList.Add(num);
                    string votesData = votes.Data;
                    int questionNumber = votes.QuestionNumber;
                    string serial = votes.SerialNumber;
                    string id = this.baseSerial;
                    if (this.m_SMSVoteTimeout != null)
                    {
                        this.m_SMSVoteTimeout(id, serial, questionNumber, votesData);
                    }
                }
                num++;
            }
            // Removes from the highest index down so lower indexes stay valid; the count check
            // skips indexes the list no longer has.
            for (int k = removeList.Count - 1; k >= 0; k--)
            {
                if (this.MultiVotes.Count > removeList[k])
                {
                    this.MultiVotes.RemoveAt(removeList[k]);
                }
            }
            this.SMSVoteTimer.Change(1000, 1000);
        }

        /// <summary>
        /// Sends keypad messages to base.
        /// </summary>
        private void sendKeypadMessages(Object sender)
        {
            // Skips the whole pass while another request waits for an acknowledge, leaving the
            // timer running so a later tick retries.
            if (!this.WaitingForAcknowledge)
            {
                // Stops the timer while the pass runs so ticks do not overlap.
                this.SendDataTimer.Change(-1, -1);
                int keypadID;
                for (int currLoc = 0; currLoc < 500; currLoc++)
                {
                    TMessageRecord messageRecord = this.KeypadMsgs[currLoc];
                    // First pass: records in flight, with text and a TimeSent later than InitTime,
                    // are checked for a missing keypad acknowledge.
                    if (!string.IsNullOrEmpty(this.KeypadMsgs[currLoc].KeypadMsg) && (this.KeypadMsgs[currLoc].TimeSent != this.InitTime))
                    {
                        DateTime time = this.KeypadMsgs[currLoc].TimeSent;
                        // After 4000 ms without the keypad acknowledge that makes
                        // processKeypadData clear the record, a message already retried once is
                        // dropped and OnKeypadMsgTimeout is raised; otherwise it is requeued by
                        // resetting TimeSent and counting the retry.
                        if ((DateTime.Now - time).TotalMilliseconds > 4000.0)
                        {
                            messageRecord = this.KeypadMsgs[currLoc];
                            if (messageRecord.Sent > 0)
                            {
                                messageRecord.TimeSent = this.InitTime;
                                this.KeypadMsgs[currLoc].KeypadMsg = string.Empty;
                                this.KeypadMsgs[currLoc].Sent = 0;
                                // Record currLoc belongs to keypad ID currLoc + 1, whose serial
                                // comes from the keypad list.
                                keypadID = currLoc + 1;
                                int keypadSerial = this.IntKeypadList[keypadID];
                                this.raise_OnKeypadMsgTimeout(this.baseSerial, keypadSerial.ToString("X").PadLeft(6, '0'), keypadID);
                            }
                            else
                            {
                                messageRecord.TimeSent = this.InitTime;
                                int sent = this.KeypadMsgs[currLoc].Sent + 1;
                                this.KeypadMsgs[currLoc].Sent = sent;
                            }
                        }
                    }
                }
                TMTC27 messagesString = new TMTC27();
                int messageCount = 0;
                for (int j = 0; j < 500; j++)
                {
                    // Second pass: queued records, TimeSent at or before InitTime, are batched
                    // into one TMTC27 packet, each stamped with the send time.
                    if (!string.IsNullOrEmpty(this.KeypadMsgs[j].KeypadMsg) && (this.KeypadMsgs[j].TimeSent <= this.InitTime))
                    {
                        TMessages message = new TMessages();
                        // Index j maps to group j / 100 and address j % 100 + 1, so index 157 (ID
                        // 158) becomes group 1, address 58.
                        byte group = (byte)(j / 100);
                        message.FGroup = group;
                        message.FAddress = (byte)(j - group * 100 + 1);
                        message.FMessage = this.KeypadMsgs[j].KeypadMsg;
                        messagesString.AddMessage(message);
                        this.KeypadMsgs[j].TimeSent = DateTime.Now;
                        messageCount++;
                        // At most 15 messages go in one batch; the rest wait for a later pass.
                        if (messageCount == 15)
                        {
                            break;
                        }
                    }
                }
                // Nothing queued: check again in 50 ms.
                if (messageCount < 1)
                {
                    this.SendDataTimer.Change(50, 50);
                    IDisposable disposable1 = messagesString as IDisposable;
                    if (disposable1 != null)
                    {
                        disposable1.Dispose();
                    }
                }
                else
                {
                    this.responseType[(int)TResponseType.Acknowledge] = false;
                    byte[] message2 = messagesString.GetSendBytes(messageCount);
                    if (this.sendToBase(message2))
                    {
                        // Without an acknowledge the stamped messages stay in flight, and the
                        // first pass requeues or drops them after 4000 ms.
                        if (this.checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
                        {
                            this.SendDataTimer.Change(0, 50);
                        }
                        else
                        {
                            // The acknowledge reports how many messages the base accepted, and the
                            // messages from that position to the end of the batch are requeued;
                            // with 15 sent and 12 accepted, the last 3 get TimeSent reset.
                            int acceptedMsgs = this.BaseToPC.BaseAcknowledge.acceptedMsgs;
                            while (acceptedMsgs < messageCount)
                            {
                                // Rebuilds the record index from group and address, the inverse of
                                // the mapping above.
                                int index = messagesString.GetRecord(acceptedMsgs).FGroup * 100;
                                index = messagesString.GetRecord(acceptedMsgs).FAddress - 1 + index;
                                this.KeypadMsgs[index].TimeSent = this.InitTime;
                                acceptedMsgs++;
                            }
                            IDisposable disposable = messagesString as IDisposable;
                            if (disposable != null)
                            {
                                disposable.Dispose();
                            }
                            // Due time 0 runs the next pass at once, then every 50 ms.
                            this.SendDataTimer.Change(0, 50);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Process keypad votes for base response loop.
		/// </summary>
		private void processKeypadData(Object sender)
		{
            Byte[] buff = null;
            Exception exception = null;
            
			// Handles every message in the transport queue; while disconnected it returns at once
			// and the timer keeps its 10 ms period.
			if (this.Communicator != null && this.Communicator.Connected)
			{
				int numTransmissions = 0;
				// Stops the timer so a tick cannot run this method in parallel; each return inside
				// re-arms it at 10 ms.
				this.stateTimer.Change(-1, -1);
				while (this.Communicator.GetCount() > 0)
				{
                    this.FireDebug("processKeypadData()");
                    try
                    {
                        // On TCP any incoming message counts as a keep-alive reply and pushes the
                        // next probe back to 5000 ms.
                        if (CommType == TCommType.TCPIP)
                        {
                            ResponseReceived = true;
                            TCPKeepAlive.Change(5000, 5000);
                        }
                        // While an acknowledge is awaited, queued messages are scanned by index;
                        // the first whose second byte is 128 is taken as the acknowledge and
                        // removed, and the rest stay queued for normal handling.
                        if (WaitingForAcknowledge)
                        {
                            FireDebug("Waiting for acknowledge");
                            for (int i = 0; i < Communicator.GetCount(); i++)
                            {
                                buff = Communicator.ReadMessage(i);
                                if (buff == null)
                                {
                                    break;
                                }
                                if (buff[1] == 128u)
                                {
                                    this.WaitingForAcknowledge = false;
                                    this.responseType[2] = true;
                                    // Byte 3 is kept as the acknowledged command and byte 4 as the
                                    // accepted count that sendKeypadMessages reads.
                                    this.BaseToPC.BaseAcknowledge.lastMTC = buff[3];
                                    this.BaseToPC.BaseAcknowledge.acceptedMsgs = buff[4];
                                    this.Communicator.DeleteMessage(i);
                                    this.BaseToPC.BaseAcknowledgement = false;
                                    this.stateTimer.Change(10, 10);
                                    return;
                                }
                                // A second byte of 255 also ends the wait, without setting the
                                // acknowledge slot, and that message stays queued.
                                if (buff[1] == 255u)
                                {
                                    this.WaitingForAcknowledge = false;
                                }
                            }
                            this.stateTimer.Change(10, 10);
                            return;
                        }
                        // Normal path: the next message is parsed into BaseToPC, then the first
                        // queued entry is deleted.
                        buff = this.Communicator.ReadNextMessage();
                        if (buff != null)
                        {
                            this.BaseToPC.FormatData(buff);
                            if (this.Communicator.GetCount() > 0)
                            {
                                this.Communicator.DeleteMessage(0);
                            }
                        }
                        else
                        {
                            this.stateTimer.Change(10, 10);
                            return;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        exception = ex;
                        FireError("ProcessKeypadData() Error: " + exception.Message);
                        this.stateTimer.Change(10, 10);
                        return;
                    }
					// Every parsed message resets the error flag and all three response flags
					// before setting the ones that match it.
					this.BaseErrorMessage = false;
					for (int i = 0; i < 3; i++)
					{
						this.responseType[i] = false;
					}
					// Join and login requests go to processRequest; everything else is checked for
					// votes or base replies.
					if (!this.BaseToPC.JoinRequest && !this.BaseToPC.LoginRequest)
                    {
						TKeypadData kpData = BaseToPC.KeypadData;
						// A battery level of 0 with a real serial raises a low-battery warning
						// whatever KeypadLowBatteryNotification holds.
						if (kpData.BatteryLevel == 0 && kpData.SerialNumber > 0u)
						{
							this.FireDebug("Low battery received.");
                            raise_OnLowBatteryWarning(this.baseSerial, BaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0'), BaseToPC.KeypadData.KeypadAddress);
						}
						// Non-vote messages: training requests and acknowledges become events, and
						// property replies update cached state.
						if (!this.BaseToPC.KeypadResponse && !this.BaseToPC.KeypadLongResponse)
                        {
							if (this.BaseToPC.TrainingRequest)
                            {
								TTrainingData trainData = this.BaseToPC.TrainingData;
                                raise_OnTrainingRequest(this.baseSerial, trainData.SerialNumber, (int)trainData.BatteryLevel, trainData.FirmwareVersion, 
                                    (int)trainData.RequestedBaseID, (int)trainData.CurrentBaseID, (int)trainData.Group, (int)trainData.Address);
							}
							if (this.BaseToPC.KeypadTrainingAck)
                            {
								TTrainingAck trainAck = this.BaseToPC.TrainingAckData;
                                raise_OnTrainingAck(this.baseSerial, trainAck.SerialNumber, (int)trainAck.BatteryLevel, trainAck.FirmwareVersion, 
                                    (int)trainAck.BaseID, (int)trainAck.KeypadID);
							}
							// Saved properties supply productID and baseSerial, which Connect and
							// GetAvailableBases check.
							if (this.BaseToPC.SavedBaseProperties)
                            {
								this.FireDebug("Saved base properties received");
								this.productID = this.BaseToPC.BasePropsSaved.productID;
								this.baseSerial = this.BaseToPC.BasePropsSaved.BaseSerial;
								this.responseType[(int)TResponseType.SavedBaseProperties] = true;
								this.GotBaseProperties = true;
							}
							// Live properties overwrite every cached setting, so getters reflect
							// the base and the next setter resends these values.
							if (this.BaseToPC.BaseProperties)
                            {
								this.FireDebug("Received base properties.");
								this.responseType[(int)TResponseType.BaseProperties] = true;
								TBaseToPC lBaseToPC = this.BaseToPC;
								this.baseChannel = this.BaseToPC.BaseProps.BaseID;
                                this.baseVersion = string.Empty;
                                this.baseVersion = lBaseToPC.BaseProps.FirmwareVersion;
								this.avoidWifi = lBaseToPC.BaseProps.AvoidWifi;
								this.addressMode = lBaseToPC.BaseProps.AddrMode;
								this.keypadLoginEnabled = lBaseToPC.BaseProps.Login;
								this.secureLogin = lBaseToPC.BaseProps.SecureLogin;
								this.keypadBacklight = lBaseToPC.BaseProps.BackLightPower;
								this.keypadBacklightOpMethod = lBaseToPC.BaseProps.BackLightOperation;
								this.keypadBacklightOnTimer = lBaseToPC.BaseProps.BackLightOnTimer;
								this.powerLevel = lBaseToPC.BaseProps.RFPowerLevel;
								this.menuAccess = lBaseToPC.BaseProps.MenuAccessLevel;
								this.keypadHideVote = lBaseToPC.BaseProps.MaskKey;
								this.keypadsOutOfRange = lBaseToPC.BaseProps.KeypadOutOfRange;
								this.keyLockFeedback = lBaseToPC.BaseProps.KeylockFeedBack;
								this.receiveArrowOnAnyBase = lBaseToPC.BaseProps.ReceiveArrowFlash;
								this.showReceived = lBaseToPC.BaseProps.ShowReceived;
								this.showSending = lBaseToPC.BaseProps.ShowSending;
								this.autoConnect = lBaseToPC.BaseProps.AutoConnect;
								this.pingTimer = lBaseToPC.BaseProps.PingTimer;
								this.dynamicAddressTimeout = lBaseToPC.BaseProps.DATimeout;
								this.keypadPowerTimer = lBaseToPC.BaseProps.PadPowerTimer;
							}
							if (this.BaseToPC.ErrorResponse)
							{
								this.FireDebug("Error response received");
								this.BaseErrorMessage = true;
							}
						}
						else
						{
							this.FireDebug("Keypad response");
							TBaseToPC lBaseToPC = BaseToPC;
							TKeypadData lTKeypadData = lBaseToPC.KeypadData;
							// The group and address inside the message map to a keypad ID: group
							// 2, address 17 gives 217.
							int idAddress = lTKeypadData.KeypadGroup * 100 + lTKeypadData.KeypadAddress;
							// Casting to uint turns negative IDs into large values, so one test
							// rejects both ends; IDs above 500 are skipped without an event.
							if ((uint)idAddress <= 500u)
							{
								// With authentication on, a serial missing from the list is logged
								// out at its address and its data dropped; OnKeypadNotAuthorized
								// is raised only if the base acknowledges that logout.
								if (this.authentication)
								{
									this.FireDebug("Authenticating");
                                    if (!IsKeypadInList(BaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0')))
                                    {
                                        TMTC21 logoutMessage = new TMTC21();
                                        logoutMessage.Address = idAddress;
                                        logoutMessage.LoggedIn = false;
                                        byte[] logoutData = logoutMessage.GetSendBytes();
                                        this.responseType[2] = false;
                                        this.sendToBase(logoutData);
                                        if (this.checkForResponse(TResponseType.Acknowledge) != TSendResult.OK)
                                        {
                                            BaseToPC.KeypadData.UserData = String.Empty;
                                            continue;
                                        }
                                        this.raise_OnKeypadNotAuthorized(this.baseSerial, BaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0'));
                                        BaseToPC.KeypadData.UserData = String.Empty;
                                        continue;
                                    }
								}
								else
								{
									// With authentication off the sender is registered on the fly:
									// a free or zero-serial slot gets the serial, while a slot
									// held by another serial raises OnDuplicateID and the vote is
									// still processed.
									int oldValue = this.IntKeypadList[idAddress];
									if (oldValue != lTKeypadData.SerialNumber)
									{
										if (oldValue != NONEXISTANTKEYPAD && oldValue != 0)
                                        {
											string serialNumber = this.BaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0');
											if (this.IsKeypadInList(serialNumber))
                                            {
												int foundIndex = this.FoundKeypadIndex;
												this.FireError("Keypad " + serialNumber + " is already in the list at address: " + foundIndex.ToString() + ".");
											}
											this.raise_OnDuplicateID(this.baseSerial, serialNumber, idAddress);
										}
										else
										{
											// If registration fails, for example because the list
											// is at MaxKeypadsAllowed, the vote is dropped.
											if (!this.AddKeypad(this.BaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0'), idAddress, false))
											{
												this.BaseToPC.KeypadData.UserData = String.Empty;
												continue;
											}
										}
									}
								}
								TBaseToPC lBaseToPC1 = this.BaseToPC;
								TKeypadData lKeypadData = lBaseToPC1.KeypadData;
								// Pings raise OnKeypadPing and carry no vote.
								if (lKeypadData.Ping)
								{
									this.FireDebug("Keypad ping received");
                                    raise_OnKeypadPing(this.baseSerial, this.BaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0'), idAddress);
									this.BaseToPC.KeypadData.UserData = String.Empty;
								}
								else
								{
									// A message acknowledge clears the keypad's message record so
									// sendKeypadMessages stops tracking it, and counts toward
									// numTransmissions.
									if (lKeypadData.MsgAck)
                                    {
										uint tempSN = lBaseToPC1.KeypadData.SerialNumber;
										int tempAddress = idAddress;
										this.FireDebug("Msg ack received: " + tempAddress.ToString() + " : " + tempSN.ToString("X").PadLeft(6, '0'));
                                        int ackloc = idAddress - 1;
										this.KeypadMsgs[ackloc].TimeSent = this.InitTime;
										this.KeypadMsgs[idAddress - 1].Sent = 0;
										this.KeypadMsgs[idAddress - 1].KeypadMsg = String.Empty;
                                        if (this.msgAckEnabled)
                                        {
                                            raise_OnMessageAck(this.baseSerial, this.BaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0'), idAddress);
                                        }
										numTransmissions++;
									}
									// Vote data is classified by its first character: 0x10 is an
									// alert, the characters < = > are soft keys 1 to 3, and
									// anything else is a vote or moment data.
									if (this.BaseToPC.KeypadData.UserData.Length >= 1)
                                    {
										if (this.BaseToPC.KeypadData.UserData[0] == '\u0010')
                                        {
											this.FireDebug("Alert received");
											// Alerts are dropped without an event when
											// KeypadAlertEnabled is false.
											if (this.keypadAlertEnabled)
                                            {
                                                raise_OnKeypadAlert(this.baseSerial, this.BaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0'), idAddress);
											}
											this.BaseToPC.KeypadData.UserData = String.Empty;
										}
										else
										{
											if (this.BaseToPC.KeypadData.UserData[0] == '<')
                                            {
												TBaseToPC lTBaseToPC = this.BaseToPC;
                                                raise_OnSoftKeydataReceived(this.baseSerial, lTBaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0'), idAddress, "1", 
                                                    lTBaseToPC.KeypadData.TimeStamp);
												this.BaseToPC.KeypadData.UserData = String.Empty;
											}
											else
                                            {
												if (this.BaseToPC.KeypadData.UserData[0] == '=')
                                                {
													TBaseToPC lTBaseToPC = this.BaseToPC;
                                                    raise_OnSoftKeydataReceived(this.baseSerial, lTBaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0'), idAddress, "2", 
                                                        lTBaseToPC.KeypadData.TimeStamp);
													this.BaseToPC.KeypadData.UserData = String.Empty;
												}
												else
                                                {
													if (this.BaseToPC.KeypadData.UserData[0] == '>')
                                                    {
														TBaseToPC lTBaseToPC = this.BaseToPC;
                                                        raise_OnSoftKeydataReceived(this.baseSerial, lTBaseToPC.KeypadData.SerialNumber.ToString("X").PadLeft(6, '0'), idAddress, "3", 
                                                            lTBaseToPC.KeypadData.TimeStamp);
														this.BaseToPC.KeypadData.UserData = String.Empty;
													}
													else
                                                    {
														// Ordinary votes need a first character code of 12
														// or higher while the question type is not
														// MomentToMoment; everything else goes to the moment
														// branch.
														if (this.KeypadQuestionOptions.AnswerType != TAnswerType.MomentToMoment && this.BaseToPC.KeypadData.UserData[0] >= '\f')
                                                        {
															bool multiVote = false;
															// Multi-packet votes are reassembled through
															// MultiVotes before queuing.
															if (this.BaseToPC.KeypadLongResponse)
                                                            {
																bool partFound = false;
																TVotes votePart = default(TVotes);
																foreach (TVotes vote in this.MultiVotes)
																{
                                                                    uint sn = this.BaseToPC.KeypadData.SerialNumber;
                                                                    // A stored part matches on serial and question
                                                                    // number and must have a different packet index, so
                                                                    // a packet with the same index as the stored part
                                                                    // does not match it.
                                                                    if (vote.SerialNumber == sn.ToString("X").PadLeft(6, '0') && vote.QuestionNumber == (int)this.BaseToPC.KeypadData.QuestionNumber
                                                                         && ((int)vote.PacketIndex != (int)this.BaseToPC.KeypadData.PacketNumber))
                                                                    {
                                                                        votePart = vote;
                                                                        partFound = true;
                                                                        break;
                                                                    }
                                                                }
                                                                if (partFound)
                                                                {
                                                                    multiVote = true;
                                                                    votePart.Data = votePart.Data + this.BaseToPC.KeypadData.UserData;
                                                                    TBaseToPC lTBaseToPC = this.BaseToPC;
                                                                    TKeypadData lKeypadData2 = lTBaseToPC.KeypadData;
                                                                    // On the last packet the collected data replaces the
                                                                    // current data and the part is removed, provided
                                                                    // packet 0 was seen; without packet 0 the partial
                                                                    // data is reported through OnSMSVoteTimeout and
                                                                    // dropped.
                                                                    if (lKeypadData2.LastTransmission)
                                                                    {
                                                                        if (votePart.PacketZeroReceived)
                                                                        {
                                                                            lKeypadData2.TimeStamp = votePart.TimeStamp;
                                                                            this.BaseToPC.KeypadData.UserData = votePart.Data;
                                                                            this.BaseToPC.KeypadData.KeypadType = votePart.KeypadType;
                                                                        }
                                                                        else
                                                                        {
                                                                            uint seri = this.BaseToPC.KeypadData.SerialNumber;
                                                                            raise_OnSMSVoteTimeout(this.baseSerial, seri.ToString("X").PadLeft(6, '0'), lTBaseToPC.KeypadData.QuestionNumber, 
                                                                                votePart.Data);
                                                                            this.MultiVotes.Remove(votePart);
                                                                            this.clearKeypadVote();
                                                                            this.stateTimer.Change(10, 10);
                                                                            return;
                                                                        }
                                                                        this.MultiVotes.Remove(votePart);
                                                                    }
                                                                    else
                                                                    {
                                                                        // A middle packet for an existing part is consumed
                                                                        // without queuing anything.
                                                                        this.clearKeypadVote();
                                                                        continue;
                                                                    }
                                                                }
                                                                // A first or middle packet with no stored part
                                                                // starts a new entry, noting whether it is packet 0
                                                                // and when it arrived for chkSMSVotes.
                                                                if (!this.BaseToPC.KeypadData.LastTransmission && !multiVote)
                                                                {
																	TVote lVote = new TVote();
																	uint sn = this.BaseToPC.KeypadData.SerialNumber;
																	lVote.FSerialNumber = sn.ToString("X").PadLeft(6, '0');
																	lVote.FAddress = idAddress;
																	lVote.FTimeStamp = this.BaseToPC.KeypadData.TimeStamp;
																	lVote.FFirmwareVersion = this.BaseToPC.KeypadData.FirmwareVersion;
																	lVote.FBatteryLevel = this.BaseToPC.KeypadData.BatteryLevel;
																	lVote.FQuestionNumber = (int)this.BaseToPC.KeypadData.QuestionNumber;
																	lVote.FPacketIndex = this.BaseToPC.KeypadData.PacketNumber;
																	lVote.FData = this.BaseToPC.KeypadData.UserData;
                                                                    lVote.FKeypadType = this.BaseToPC.KeypadData.KeypadType;
																	lVote.FPacketZeroReceived = false;
																	lVote.FReceived = DateTime.Now;
                                                                    if (this.BaseToPC.KeypadData.PacketNumber == 0)
                                                                    {
                                                                        lVote.FPacketZeroReceived = true;
                                                                    }
                                                                    TVotes newVote = new TVotes(lVote);
                                                                    this.MultiVotes.Add(newVote);
                                                                    this.clearKeypadVote();
                                                                    continue;
                                                                }
															}
                                                            try
															{
																// Completed votes, single-packet or reassembled, are
																// copied into a response record and queued for
																// GetNextKeypadVote.
																TKeypadResponse kpResp = new TKeypadResponse();
																uint sn = this.BaseToPC.KeypadData.SerialNumber;
																kpResp.SerialNumber = sn.ToString("X").PadLeft(6, '0');
																kpResp.Address = idAddress;
																kpResp.BatteryLevel = (int)this.BaseToPC.KeypadData.BatteryLevel;
																kpResp.FirmwareVersion = this.BaseToPC.KeypadData.FirmwareVersion;
                                                                kpResp.KeypadType = (int)this.BaseToPC.KeypadData.KeypadType;
																kpResp.QuestionNumber = (int)this.BaseToPC.KeypadData.QuestionNumber;
																kpResp.TimeStamp = this.BaseToPC.KeypadData.TimeStamp;
																kpResp.UserData = this.BaseToPC.KeypadData.UserData;
																this.KeypadResponses.Add(kpResp);
															}
                                                            catch (Exception ex)
                                                            {
                                                                exception = ex;
                                                                FireError("Exception raised on new Keypad Data received: " + exception.Message);
                                                                this.clearKeypadVote();
                                                                continue;
                                                            }
															// Shared data is cleared after queuing so the next
															// message starts clean.
															this.clearKeypadVote();
														}
														else
														{
															// Moment data: each character is a sample offset by
															// 6, and samples from -5 to 5 are spaced 500 time
															// units apart starting at the message timestamp.
															this.FireDebug("Moment data received");
															string moment = String.Empty;
															TKeypadData lKeypadData3 = this.BaseToPC.KeypadData;
															int timestamp = (int)lKeypadData3.TimeStamp;
															int i = 0;
															if (0 < lKeypadData3.UserData.Length)
                                                            {
																do
																{
																	// With timestamp 1000 and character codes 6, 9 and 1
																	// the samples are 0, 3 and -5, giving 1000 0;1500
																	// 3;2000 -5 once the final semicolon is trimmed.
																	int votemm = (int)((byte)this.BaseToPC.KeypadData.UserData[i] - 6);
																	if (votemm >= -5 && votemm <= 5)
                                                                    {
                                                                        moment += timestamp.ToString() + " " + votemm.ToString() + ";";
																		// Out-of-range characters are skipped and do not
																		// advance the timestamp.
																		timestamp += 500;
																	}
																	i++;
																}
																while (i < this.BaseToPC.KeypadData.UserData.Length);
															}
															if (moment.Length > 0)
                                                            {
																moment = moment.TrimEnd(new char[]
																{
																	';'
																});
																TBaseToPC lTBaseToPC = this.BaseToPC;
																uint sn = lTBaseToPC.KeypadData.SerialNumber;
                                                                raise_OnMomentToMoment(this.baseSerial, sn.ToString("X").PadLeft(6, '0'), idAddress, (int)lTBaseToPC.KeypadData.BatteryLevel, moment);
																// Only serial, battery and data are cleared here,
																// not the whole block as clearKeypadVote does.
																this.BaseToPC.KeypadData.SerialNumber = 0u;
																this.BaseToPC.KeypadData.BatteryLevel = 0;
																this.BaseToPC.KeypadData.UserData = String.Empty;
															}
                                                            else if (numTransmissions > 19)	// Most I could once proccess in a votes data buffer sent
                                                            {
																// When nothing decoded and more than 19 message
																// acknowledges were handled in this call, the loop
																// stops and later ticks handle the rest.
																break;
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
                    else
                    {
                        this.FireDebug("Join/Login request");
                        // Flags the join so AddKeypad calls inside processRequest defer the
                        // scanning-range update, which is sent once afterwards.
                        this.FromJoinRequest = true;
                        TKeypadData kpData = this.BaseToPC.KeypadData;
                        int idAddress = kpData.KeypadGroup * 100 + kpData.KeypadAddress;
                        if ((uint)idAddress <= 500u)
                        {
                            this.processRequest(idAddress);
                            this.determineOptimalScanningRange(false);
                            this.FromJoinRequest = false;
                        }
                    }
				}
                // Queue empty: polling resumes in 10 ms.
                this.stateTimer.Change(10, 10);
				return;
			}
            return;
		}

		private void processCommMessages(Object sender)
        {
            // Stops its timer while draining and restarts it at 10 ms at the end, so passes never
            // overlap.
            this.CommTimer.Change(-1, -1);
            Communication comm = this.Communicator;
            if (comm != null)
            {
                // USB errors are read and deleted one at a time until the list is empty; an error
                // text containing Connection lost disconnects the transport and updates the cached
                // flag before the error is reported.
                if (CommType == TCommType.USB)
                {
                    if (comm.USB.ErrorList.Count() > 0)
                    {
                        do
                        {
                            byte[] errorBytes = comm.USB.ErrorList.ReadNext();
                            if (errorBytes != null)
                            {
                                string strError = this.Enc.GetString(errorBytes, 0, errorBytes.Length);
                                if (strError.IndexOf("Connection lost") > -1)
                                {
                                    comm.Disconnect();
                                    this.connected = this.Communicator.Connected;
                                }
                                this.FireError(strError);
                                this.Communicator.USB.ErrorList.Delete(0);
                            }
                        }
                        while (Communicator.USB.ErrorList.Count() > 0);
                    }
                }
                else
                {
                    // TCP errors are counted once; that many are then read and reported, and that
                    // many deleted, each deletion only while the list is non-empty.
                    int errorCount = comm.TCP.ErrorList.Count();
                    if (0 < errorCount)
                    {
                        int i = errorCount;
                        do
                        {
                            byte[] errorBytes = comm.TCP.ErrorList.ReadNext();
                            if (errorBytes != null)
                            {
                                string strError = this.Enc.GetString(errorBytes, 0, errorBytes.Length);
                                this.FireError(strError);                                
                            }
                            i--;
                        }
                        while (i != 0);
                    }
                    if (0 < errorCount)
                    {
                        int j = errorCount;
                        do
                        {
                            if (comm.TCP.ErrorList.Count() > 0)
                            {
                                this.Communicator.TCP.ErrorList.Delete(0);
                            }
                            j--;
                        }
                        while (j != 0);
                    }
                }
            }
            CommTimer.Change(10, 10);
        }

        /// <summary>
        /// Processes the TCP keep alive message to be able to determine lost connections.
        /// </summary>
        /// <param name="sender">Timer state.</param>
        private void processTCPKeepAlive(object sender)
        {
            // Runs every 5000 ms on TCP connections and acts only when TCPKeepAliveEnabled is
            // true.
            if (keepAliveEnabled)
            {
                Communication comm = this.Communicator;
                if (comm != null && comm.Connected)
                {
                    this.FireDebug("TCP keep alive fired.");
                    // Cleared before the probe; processKeypadData sets it when anything arrives,
                    // not only the probe's reply.
                    ResponseReceived = false;
                    bool timedout = false;
                    // Uses TMTC2, the same request requestBaseSettings sends, as the probe.
                    TMTC2 tempMessage = new TMTC2();
                    byte[] tempBytes = tempMessage.GetSendBytes();
                    if (!this.sendToBase(tempBytes))
                    {
                        timedout = true;
                    }

                    IDisposable disposable = tempMessage as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                    DateTime startTime = DateTime.Now;
                    if (!timedout)
                    {
                        // Polls for up to 4000 ms, pumping Windows Forms messages and sleeping 1
                        // ms per pass.
                        do
                        {
                            if (ResponseReceived)
                            {
                                break;
                            }
                            if ((DateTime.Now.Subtract(startTime)).TotalMilliseconds > 4000.0)
                            {
                                timedout = true;
                            }
                            Application.DoEvents();
                            Thread.Sleep(1);
                        }
                        while (timedout == false);
                    }
                    // No reply or a failed send is treated as a lost link: an error is raised and
                    // Disconnect runs.
                    if ((timedout) || (!ResponseReceived))
                    {
                        KeepAliveTries++;
                        this.FireError("TCP Connection lost.");
                        this.Disconnect();
                        KeepAliveTries = 0;
                    }
                    else
                    {
                        KeepAliveTries = 0;
                    }
                }
            }
        }
        #endregion

        #region Additional Methods

        /// <summary>
        /// Processes a request from a keypad to login.
        /// </summary>
        /// <param name="address">Address of keypad where login is generated.</param>
        private void processRequest(int address)
        {
            // Handles a join or login from the keypad at the given ID: it checks or registers the
            // serial, then answers with TMTC22 or raises OnKeypadLogin, clearing the shared data
            // on most paths.
            this.FireDebug("ProcessRequest( " + address.ToString() + ")");
            string loginSN = (BaseToPC.KeypadData.SerialNumber).ToString("X").PadLeft(6, '0');
            // Any data sent with the request is treated as the password.
            string SentKeyID = BaseToPC.KeypadData.UserData;
            // With authentication on, unknown serials are reported and refused; known ones fall
            // through to the login handling without being added again.
            if (this.authentication)
            {
                if (!this.IsKeypadInList(loginSN))
                {
                    string tempBase = this.baseSerial;
                    if (this.m_KeypadNotAuthorized != null)
                    {
                        this.m_KeypadNotAuthorized(tempBase, loginSN);
                    }
                    // This refusal uses group 0 and address 0x81; the refusals below use 130 and
                    // 128.
                    TMTC22 message22 = new TMTC22();
                    message22.Serial = loginSN;
                    message22.Group = 0;
                    message22.Address = 0x81;
                    message22.Login = false;
                    byte[] data1 = message22.GetSendBytes();
                    // On USB, when checkCTS returns false, nothing is sent and only the data is
                    // cleared.
                    if ((this.CommType == TCommType.USB) && !this.checkCTS())
                    {
                        BaseToPC.KeypadData.UserData = String.Empty;
                    }
                    else
                    {
                        this.sendToBase(data1);
                        Thread.Sleep(4);
                        BaseToPC.KeypadData.SerialNumber = 0;
                        BaseToPC.KeypadData.UserData = String.Empty;
                    }
                    return;
                }
            }
            else if (this.addressMode == TAddressMode.Static)
            {
                // Static mode keeps the keypad at the ID its request came from, adding it there
                // when free; a failed add drops the request without a reply.
                if (this.IntKeypadList[address] == int.Parse(loginSN, System.Globalization.NumberStyles.HexNumber))
                {
                    this.FoundKeypadIndex = address;
                }
                else if (!this.AddKeypad(loginSN, address, false))
                {
                    BaseToPC.KeypadData.UserData = String.Empty;
                    return;
                }
            }
            else if (!this.AddKeypad(loginSN))
            {
                // Dynamic mode adds the serial at the next free ID; if that fails the keypad is
                // refused with address 130.
                TMTC22 message2 = new TMTC22();
                message2.Serial = loginSN;
                message2.Group = 0;
                message2.Address = 130;
                message2.Login = false;
                byte[] data2 = message2.GetSendBytes();
                if ((this.CommType == TCommType.USB) && !this.checkCTS())
                {
                    BaseToPC.KeypadData.UserData = String.Empty;
                }
                else
                {
                    this.sendToBase(data2);
                    Thread.Sleep(4);
                    BaseToPC.KeypadData.SerialNumber = 0U;
                    BaseToPC.KeypadData.UserData = String.Empty;
                }
                return;
            }

            // With logins enabled, an empty password gets a refusal at address 128 and a password
            // is passed to OnKeypadLogin, to be answered through KeypadLoginResult.
            if (keypadLoginEnabled)
            {
                if (SentKeyID.Length < 1)
                {
                    TMTC22 message1 = new TMTC22();
                    message1.Serial = loginSN;
                    message1.Group = 0;
                    message1.Address = 128;
                    message1.Login = false;
                    byte[] data3 = message1.GetSendBytes();
                    if ((this.CommType != TCommType.USB) || this.checkCTS())
                    {
                        this.sendToBase(data3);
                        Thread.Sleep(4);
                    }
                }
                else
                {
                    this.raise_OnKeypadLogin(this.baseSerial, loginSN, SentKeyID);
                    BaseToPC.KeypadData.UserData = String.Empty;
                    BaseToPC.KeypadData.SerialNumber = 0U;
                    return;
                }
            }
            else
            {
                // With logins disabled the keypad gets a TMTC22 with its assigned group and
                // address and Login false; ID 101 becomes group 1, address 1.
                TMTC22 message = new TMTC22();
                message.Serial = loginSN;
                Byte groupT = (byte)((this.FoundKeypadIndex - 1) / 100);	// Zero based
                message.Group = groupT;
                message.Address = (Byte)(this.FoundKeypadIndex - (groupT * 100));	// Zero based
                message.Login = false;
                byte[] data = message.GetSendBytes();
                if ((this.CommType != TCommType.USB) || this.checkCTS())
                {
                    this.sendToBase(data);
                    Thread.Sleep(4);
                    BaseToPC.KeypadData.SerialNumber = 0u;
                    BaseToPC.KeypadData.UserData = String.Empty;
                }
            }
        }
        
		/// <summary>
		/// Configures keypad add response packet to use optimal scan range depending on number of registered keypads.
		/// </summary>
		/// <param name="power">True to change keypad power options, otherwise defaulted to false.</param>
		/// <returns>True if successful, otherwise false.</returns>
        private bool determineOptimalScanningRange(bool power)
        {
            // Builds TMTC12 from the power and display options plus a scanning range chosen by how
            // many keypads are listed, then waits for an acknowledge; returns false while
            // disconnected.
            this.FireDebug("DetermineOptimalScanningRange()");
            if(this.Communicator != null && this.Communicator.Connected)
            {
                using(TMTC12 addPacket = new TMTC12())
                {
                    addPacket.KeypadsOutOfRange = this.keypadsOutOfRange;
                    addPacket.ScrollFaster = this.scrollFaster;
                    // Each option setter is called with an explicit true or false, so turning an
                    // option off is sent as well.
                    if(this.powerKeyDisabled)
                    {
                        addPacket.SetAtLeastTwoSecondPowerButtonOption(true);
                    }
                    else
                    {
                        addPacket.SetAtLeastTwoSecondPowerButtonOption(false);
                    }
                    if(this.keypadsPowerDown)
                    {
                        addPacket.SetKeypadsPowerDownOption(true);
                    }
                    else
                    {
                        addPacket.SetKeypadsPowerDownOption(false);
                    }

                    // Collects every element that is neither 0 nor -1; only the count is used
                    // below.
                    int[] keylist = new int[501];
                    int numKeypads = 0;
                    foreach(int keypad in this.IntKeypadList)
                    {
                        if(keypad != 0 && keypad != -1)
                        {
                            keylist[numKeypads] = keypad;
                            numKeypads++;
                        }                        
                    }
                    // More than 8 keypads on USB or 13 on TCP selects the regional range; fewer,
                    // or interface type None, selects the generic one.
                    if((this.CommType == TCommType.USB && numKeypads > 8) || (this.CommType == TCommType.TCPIP && numKeypads > 13))
                    {
                        addPacket.SelectedScanningRange = TProducts.IR_REGIONAL_PAD_OR_INFOTOUCH;
                    }
                    else
                    {
                        addPacket.SelectedScanningRange = TProducts.GENERIC;
                    }

                    byte[] byteArrayOut = addPacket.GetSendBytes();
                    this.responseType[(int)TResponseType.Acknowledge] = false;
                    if(this.sendToBase(byteArrayOut))
                    {
                        if(this.checkForResponse(TResponseType.Acknowledge) == TSendResult.OK)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
       
        /// <summary>
        /// Determines if the character input is between a-z
        /// </summary>
        private bool IsValidLetter(Byte input)
        {
            // Accepts bytes from a to z inclusive only.
            if (((byte)input < 'a' || (byte)input > 'z'))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requests the base settings.
        /// </summary>
        /// <param name="serial">Serial number to request from.</param>
        /// <returns>Base settings information.</returns>
        private string requestBaseSettings(string serial)
        {
            this.FireDebug("requestBaseSettings(" + serial + ")");
            // Clears the saved-properties flag and waits for processKeypadData to set it from the
            // TMTC2 reply, which also fills BaseToPC.BasePropsSaved.
            this.responseType[(int)TResponseType.SavedBaseProperties] = false;
            string tempReturn = String.Empty;
            TMTC2 message = new TMTC2();
            byte[] byteMessage = message.GetSendBytes();
            if (!this.sendToBase(byteMessage))
            {
                return String.Empty;
            }
            TSendResult baseResponse = this.checkForResponse(TResponseType.SavedBaseProperties);
            if (baseResponse == TSendResult.OK)
            {
                // The result is serial-name with a trailing comma for GetAvailableBases to
                // concatenate; Connect passes an empty serial and only tests whether the result is
                // empty.
                tempReturn = tempReturn + serial + "-" + this.BaseToPC.BasePropsSaved.BaseName + ",";
            }
            else if (baseResponse == TSendResult.TimedOut)
            {
                // A timeout returns an empty string; a base error also does, through the untouched
                // empty result.
                this.FireError("Request for base settings timed out.  No response from base.");
                return String.Empty;
            }
            return tempReturn;
        }
		#endregion

        #region Nested Types
        /// <summary>
        /// Outgoing message state for one keypad ID, shared by SendMsgBySerial, sendKeypadMessages
        /// and processKeypadData.
        /// </summary>
        private class TMessageRecord
        {
            /// <summary>
            /// InitTime means queued or idle; any later value is when the batch containing the
            /// message was sent.
            /// </summary>
            public DateTime TimeSent;
            public string KeypadMsg;
            /// <summary>
            /// Number of 4000 ms timeouts already retried; a second timeout drops the message.
            /// </summary>
            public int Sent;
            /// <summary>
            /// Cycles from 0 to 7 as new texts replace old ones.
            /// </summary>
            public byte MsgNumber;
            public bool Global;
        }
        #endregion

        #region Enumerations
        /// <summary>
        /// The public enums here are converted to internal enums by numeric cast in the property
        /// accessors, so each value is passed on as its number.
        /// </summary>
        public enum AddrMode
        {
            Dynamic = 1,
            Static = 0
        }
        /// <summary>
        /// BeginQuestion accepts only values from SingleAlpha to CustomSoftKeys, and MomentToMoment
        /// switches processKeypadData to its moment decoding.
        /// </summary>
        public enum AnswerType
        {
            SingleAlpha,
            SingleDigit,
            YesNo,
            YesAbstainNo,
            NegativePlus,
            AgreeDisagree,
            LowMedHigh,
            TrueFalse,
            MomentToMoment,
            MultiAlphaNumeric,
            CustomSoftKeys
        }
        public enum Band
        {
            None,
            LowMid,
            LowHigh,
            MidHigh,
            Low,
            Mid,
            High,
            Auto
        }
        /// <summary>
        /// Values are not contiguous; the number itself is what goes into TMTC6 and TMTC23.
        /// </summary>
        public enum BasePowerLevel
        {
            Low = 0,
            Mid = 1,
            High = 2,
            EuroMax = 3,
            USMax = 6
        }
        public enum DAddressTimeout
        {
            Two,
            Eight,
            Twelve,
            Off
        }
        /// <summary>
        /// QuestionNumber makes BeginQuestion cap the question number at 255.
        /// </summary>
        public enum LineOnePrompt
        {
            Blank,
            Welcome,
            Hello,
            PleaseVote,
            VoteNow,
            ChooseAgain,
            VoteEnded,
            TimeIsUp,
            BreakTime,
            Questions,
            ManyThanks,
            ThankYou,
            SystemIdle,
            QuestionNumber,
            RespondNow,
            ReturnKeypad,
            CustomPrompt
        }
        public enum MnuAccess
        {
            Disabled = 0,
            mnuContrast = 1,
            mnuBaseAddress = 2,
            mnuBaseID = 3,
            mnuKeyBeep = 4,
            mnuOpMode = 5
        }
        public enum OnTimer
        {
            TwoSeconds,
            ThreeSeconds,
            FourSeconds,
            FiveSeconds
        }
        public enum OpMethod
        {
            Normal,
            OnKeypress,
            OnAcknowledged
        }
        public enum PngTimer
        {
            Off,
            Five,
            Ten,
            Fifteen
        }
        public enum PowerTimer
        {
            Ten,
            Twenty,
            Thirty,
            Forty
        }
        public enum Symbol
        {
            ssPeriod,
            ssAsterisk,
            ssQuestionMark,
            ssExclamation,
            ssAt,
            ssUnderscore,
            ssColon,
            ssSemicolon,
            ssComma,
            ssApostrophe,
            ssPercent,
            ssPlus,
            ssMinus,
            ssForwardSlash,
            ssLeftParentheses,
            ssRightParentheses,
            ssX,
            ssY,
            ssEqual,
            ssPound,
            ssDollar,
            ssAmpersand,
            ssLessThan,
            ssGreaterThan
        }
        /// <summary>
        /// Returned by TrainingMode from the stored mode by numeric cast.
        /// </summary>
        public enum TrainMode
        {
            tmNormal,
            tmTrainingPending,
            tmTraining
        }
        #endregion
	}
}
