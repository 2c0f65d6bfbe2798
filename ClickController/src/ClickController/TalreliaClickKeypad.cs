/*
 * Holds one keypad's reported state as plain properties. SerialNumber and Channel are
 * auto-properties. The other properties read and write private auto-properties through setters
 * that assign only when the value differs. Nothing else happens on a change, so the result is the
 * same as a plain assignment.
 */
using System;

namespace ClickController
{
    public class TalreliaClickKeypad
    {
        public string SerialNumber { get; set; }
        /// <summary>
        /// No change check here, so assigning the same value again is a plain store.
        /// </summary>
        public int Channel { get; set; }

        public uint KeypadId
        {
            get
            {
                return _keypadId;
            }

            set
            {
                if (_keypadId != value)
                {
                    _keypadId = value;
                }
            }
        }

        public string Response
        {
            get
            {
                return _response;
            }

            set
            {
                // String != compares contents, so equal text from a different string instance
                // counts as unchanged.
                if (_response != value)
                {
                    _response = value;
                }
            }
        }

        public int BatteryLevel
        {
            get
            {
                return _batteryLevel;
            }

            set
            {
                if (_batteryLevel != value)
                {
                    _batteryLevel = value;
                }
            }
        }

        /// <summary>
        /// Stored as an int, and this class does not define its unit.
        /// </summary>
        public int TimeStamp
        {
            get
            {
                return _timeStamp;
            }

            set
            {
                if (_timeStamp != value)
                {
                    _timeStamp = value;
                }
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }

            set
            {
                if (_version != value)
                {
                    _version = value;
                }
            }
        }

        public bool Alert
        {
            get
            {
                return _alert;
            }

            set
            {
                if (_alert != value)
                {
                    _alert = value;
                }
            }
        }

        /// <summary>
        /// Stored as a byte, so the range is 0 to 255, and an unchecked cast such as (byte)256
        /// gives 0.
        /// </summary>
        public byte QuestionNumber
        {
            get
            {
                return _questionNumer;
            }

            set
            {
                if (_questionNumer != value)
                {
                    _questionNumer = value;
                }
            }
        }

        public string KeypadType
        {
            get
            {
                return _keypadType;
            }

            set
            {
                if (_keypadType != value)
                {
                    _keypadType = value;
                }
            }
        }

        /// <summary>
        /// These backing stores are private auto-properties, not fields. They start at their type
        /// defaults: 0, false or null.
        /// </summary>
        private uint _keypadId { get; set; }
        private int _batteryLevel { get; set; }
        private int _timeStamp { get; set; }
        private string _serialNumber { get; set; }
        private string _response { get; set; }
        private string _version { get; set; }
        private bool _alert { get; set; }
        private string _keypadType { get; set; }
        private byte _questionNumer { get; set; }

        public void Dump()
        {
        }
    }
}
