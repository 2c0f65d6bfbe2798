/*
 * Plain records of the messages from the base (filled by TBaseToPC) and of the keypad packets the
 * PC builds, with the enums the packets are coded in. Enum values are the bytes the packets carry.
 */
using System;

namespace VelleRa
{
    /// <summary>
    /// TBaseToPC fills BaseSerial and BaseName from an 81H payload: one product byte, three serial
    /// bytes, then the name.
    /// </summary>
    class TBasePropertiesSaved      // 81H
    {
        public byte productID;
        /// <summary>
        /// Six upper-case hex digits, zero-padded, built from three payload bytes.
        /// </summary>
        public string BaseSerial;
        /// <summary>
        /// ASCII text filling the rest of the payload after the product byte and the three serial
        /// bytes.
        /// </summary>
        public string BaseName;
    }

    class TBaseProperties           // 82H
    {
        public byte BaseID;
        public byte BaseAddress;
        /// <summary>
        /// Major and minor in decimal, with the minor part padded to two digits: 1 and 5 give
        /// "1.05". The keypad and training records use the same format.
        /// </summary>
        public string FirmwareVersion;
        /// <summary>
        /// Five flags, one for each of bits 0 to 4 of a single payload byte. A fresh array is made
        /// on each 82H.
        /// </summary>
        public bool[] PollingGroup;
        public TBand AvoidWifi;
        public TAddressMode AddrMode;
        public bool Login;
        public TBasePowerLevel RFPowerLevel;
        public TMenuAccess MenuAccessLevel;
        /// <summary>
        /// Two bits, 0 to 3, taken from the same byte as MenuAccessLevel.
        /// </summary>
        public TDynamicAddressTimeout DATimeout;
        public bool BackLightPower;
        public TOpMethod BackLightOperation;
        /// <summary>
        /// TBaseToPC casts two bits (0 to 3) here, so a 0 gives a value with no name in TOnTimer.
        /// </summary>
        public TOnTimer BackLightOnTimer;
        public bool MaskKey;
        public bool SecureLogin;
        public bool KeypadOutOfRange;
        public bool KeylockFeedBack;
        public TPowerTimer PadPowerTimer;
        public bool ReceiveArrowFlash;
        public bool ShowReceived;
        public bool ShowSending;
        public bool AutoConnect;
        public TPingTimer PingTimer;
        /// <summary>
        /// Set only when the 82H payload is longer than 20 bytes; otherwise this and BaseSession
        /// keep their earlier values.
        /// </summary>
        public byte BaseGroup;
        public string BaseSession;
    }

    class TKeypadData               // 90H, 91H
    {
        /// <summary>
        /// Payload kind. Values 1 and 2 make TBaseToPC report a join or a login request.
        /// </summary>
        public byte PacketType;
        /// <summary>
        /// Numeric, unlike the hex strings of the serial fields in the other records: 0x01, 0x02,
        /// 0x0A give 66058.
        /// </summary>
        public uint SerialNumber;
        public byte KeypadGroup;
        public byte KeypadAddress;
        /// <summary>
        /// A two-byte count times 50: 0x01, 0x02 give 258 × 50 = 12900.
        /// </summary>
        public int TimeStamp;
        public byte BatteryLevel;
        public string FirmwareVersion;
        /// <summary>
        /// Status byte 2 sets Ping and 3 sets MsgAck; any other status leaves both false.
        /// </summary>
        public bool Ping;
        public bool MsgAck;
        /// <summary>
        /// QuestionNumber, PacketNumber, LastTransmission and KeypadType are written only for 91H,
        /// so after a 90H they hold the last long response's values.
        /// </summary>
        public byte QuestionNumber;
        /// <summary>
        /// The low seven bits of the packet byte; its top bit gives LastTransmission.
        /// </summary>
        public byte PacketNumber;
        public bool LastTransmission;
        public byte KeypadType;
        /// <summary>
        /// ASCII text after the packet header, up to a zero byte or the end of the payload.
        /// </summary>
        public string UserData;
    }

    class TBaseAcknowledge          // 80H
    {
        /// <summary>
        /// The command code the base is answering.
        /// </summary>
        public byte lastMTC;
        public byte acceptedMsgs;
    }

    class TTrainingData             // 92H
    {
        public string SerialNumber;
        public byte BatteryLevel;
        public string FirmwareVersion;
        public byte RequestedBaseID;
        public byte CurrentBaseID;
        public byte Group;
        public byte Address;
    }

    class TTrainingAck              // 93H
    {
        public string SerialNumber;
        public byte BatteryLevel;
        public string FirmwareVersion;
        public byte BaseID;
        /// <summary>
        /// Two bytes joined as first × 100 + second: 2 and 5 give 205.
        /// </summary>
        public int KeypadID;
    }

    class TError                    // FFH
    {
        public byte LastMTC;
        public byte ErrorCode;
        /// <summary>
        /// Empty for error codes that TBaseToPC has no text for.
        /// </summary>
        public string ErrorDescription;
    }

    /// <summary>
    /// One packet (up to 19 characters) of a text message to a keypad, for MTC 1D and MTC 28.
    /// </summary>
    class TLongMessages
    {
        public byte KeypadGroup;
        public byte KeypadAddress;
        public string Message;
        public byte MessageCounter;
        public byte PacketNumber;
        public bool MorePackets;
        public bool CodePacketNumber;
    }

    /// <summary>
    /// A keypad whose keys MTC 1B locks or unlocks.
    /// </summary>
    public class ThreadSafeKeypadLockQueue
    {
        public string LockKeys;
        public bool Allowed;
        public byte Group;
        public byte Address;
        public int EnableTime;
        public DateTime QueueTime;
        public bool UnLockKeys;
        public int Serial;
    }

    #region Enumerations

    enum TMTC
    {
        MTC1_GET_LOGIN_INFO = 0x01,
        MTC2_GET_BASE_PROPERTIES_IMMEDIATE = 0x02,
        MTC3_SET_BASE_OPTIONS = 0x03,
        MTC4_SET_BASE_NAME = 0x04,
        MTC5_GET_BASE_PROPERTIES_SAVED = 0x05,
        MTC6_SET_BASE_PROPERTIES_SAVED = 0x06,
        MTC7_BASE_FORCE_RESET = 0x07,
        MTC0F_MESH_NETWORK_PACKET_PARAMETERS = 0x0F,
        MTC10_ACQUISITION_AND_PWER_MODES = 0x10
    }

    enum TPeripheralToBase
    {
        MTC1B = 0x1B,
        MTC29 = 0x29
    }

    enum TCommType
    {
        None,
        TCPIP,
        USB
    }

    // Indexes ClickBase.responseType
    enum TResponseType
    {
        BaseProperties,
        SavedBaseProperties,
        Acknowledge
    }

    enum TSendResult
    {
        OK,
        TimedOut,
        Error
    }

    enum TOpMethod
    {
        KEYSTROKE,
        LIGHT_SENSOR,
        EITHER
    }

    enum TOnTimer
    {
        SEC_15 = 1,
        SEC_30 = 2,
        SEC_00 = 3
    }

    enum TPowerTimer
    {
        SEC_10,
        SEC_20,
        SEC_30,
        SEC_00
    }

    enum TBasePowerLevel
    {
        /// <summary>
        /// TBaseToPC casts a whole byte here, so any value other than 0 has no name.
        /// </summary>
        DBM_03
    }

    // Base byte: 1 = dynamic addressing
    enum TAddressMode
    {
        /// <summary>
        /// STATIC and Static share 0, so either name compares equal to the value TBaseToPC sets for
        /// any addressing byte other than 1.
        /// </summary>
        STATIC = 0,
        Static = 0,
        DYNAMIC_STATIC = 1
    }

    /// <summary>
    /// TBaseToPC chooses one of these by matching four payload bytes against fixed patterns; no
    /// match leaves NONE.
    /// </summary>
    enum TBand
    {
        NONE,
        AVOID_1,
        AVOID_6,
        AVOID_11,
        AVOID_1_AND_6,
        AVOID_1_AND_11,
        AVOID_6_AND_11,
        AVOID_1_6_AND_11
    }

    enum TMenuAccess
    {
        /// <summary>
        /// Filled from a four-bit field (0 to 15), of which only 1 has a name.
        /// </summary>
        MENU_1 = 1
    }

    enum TPingTimer
    {
        SEC_10,
        SEC_15,
        SEC_20,
        SEC_00
    }

    enum TDynamicAddressTimeout
    {
        SEC_5,
        SEC_15,
        SEC_30,
        SEC_00
    }

    // In step with ClickBase.TrainMode
    enum TTrainingMode
    {
        /// <summary>
        /// Normal and methostOff share the value 0.
        /// </summary>
        Normal = 0,
        methostOff = 0,
        Standard = 1,
        Pulsed = 2
    }

    // In step with ClickBase.AnswerType
    enum TAnswerType
    {
        MomentToMoment = 8
    }

    // In step with ClickBase.LineOnePrompt
    enum TLineOnePrompt
    {
    }

    enum TProducts
    {
        GENERIC,
        IR_REGIONAL_PAD_OR_INFOTOUCH
    }

    #endregion
}
