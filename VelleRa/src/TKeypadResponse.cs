/*
 * A plain record of one keypad answer as received, with identity, timing, firmware, battery, user
 * data, question and keypad type.
 */
using System;

namespace VelleRa
{
    class TKeypadResponse
    {
        public string SerialNumber;
        public Int32 Address;
        public Int32 TimeStamp;
        public string FirmwareVersion;
        public Int32 BatteryLevel;
        public string UserData;
        public Int32 QuestionNumber;
        public Int32 KeypadType;
    }
}
