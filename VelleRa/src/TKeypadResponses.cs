/*
 * Copies a TKeypadResponse and turns it into one line of pipe-delimited text.
 */
using System;

namespace VelleRa
{
    class TKeypadResponses
    {
        private string SerialNumber;
        private Int32 Address;
        private Int32 TimeStamp;
        private string FirmwareVersion;
        private Int32 BatteryLevel;
        private string UserData;
        private Int32 QuestionNumber;
        private Int32 KeypadType;

        //constructor
        public TKeypadResponses(TKeypadResponse response)
        {
            SerialNumber = response.SerialNumber;
            Address = response.Address;
            TimeStamp = response.TimeStamp;
            FirmwareVersion = response.FirmwareVersion;
            BatteryLevel = response.BatteryLevel;
            UserData = response.UserData;
            QuestionNumber = response.QuestionNumber;
            KeypadType = response.KeypadType;
        }

        /// <summary>
        /// Fields come out in the order serial, address, time stamp, firmware, battery, user data,
        /// question and keypad type, with no trailing delimiter. For example, serial "a3f" with
        /// address 5 starts the line with "000A3F|5|". A null FirmwareVersion or UserData appears
        /// as empty text, because string concatenation treats null as empty.
        /// </summary>
        public string GetData()
        {
            // The serial is left-padded with zeros to six characters and upper-cased in place, so
            // repeated calls give the same text. A null serial throws here.
            SerialNumber = SerialNumber.PadLeft(6, '0').ToUpper();
            string fSerialNumberDelimter = "|";
            string x = SerialNumber + fSerialNumberDelimter + Address + fSerialNumberDelimter;
            x += TimeStamp + fSerialNumberDelimter + FirmwareVersion + fSerialNumberDelimter;
            x += BatteryLevel + fSerialNumberDelimter + UserData + fSerialNumberDelimter;
            x += QuestionNumber + fSerialNumberDelimter + KeypadType;
            return x;
        }
    }
}
