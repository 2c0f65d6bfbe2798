/*
 * Holds a copy of one TVote's fields behind get/set properties. The constructor copies every field
 * from the given vote, so later changes to that TVote's fields do not appear here. Strings are
 * immutable, so sharing the string references cannot let one object change the other's text.
 * Passing a null vote makes the constructor throw NullReferenceException.
 */
using System;

namespace VelleRa
{
    class TVotes
    {
        private String FSerialNumber;
        private Int32 FAddress;
        private Int32 FTimeStamp;
        private String FFirmwareVersion;
        private byte FBatteryLevel;
        private Int32 FQuestionNumber;
        private Int32 FPacketIndex;
        private byte FKeypadType;
        private String FData;
        private DateTime FReceived;
        private Boolean FPacketZeroReceived;  //does this packet contain packet 0 (packet count?)

        /// <summary>
        /// The copy is field by field; a field added to TVote must also be added here to be carried
        /// over.
        /// </summary>
        public TVotes(TVote vote)
        {
            FSerialNumber =  vote.FSerialNumber;
            FAddress = vote.FAddress;
            FTimeStamp = vote.FTimeStamp;
            FFirmwareVersion = vote.FFirmwareVersion;
            FBatteryLevel = vote.FBatteryLevel;
            FQuestionNumber = vote.FQuestionNumber;
            FPacketIndex = vote.FPacketIndex;
            FKeypadType = vote.FKeypadType;
            FData = vote.FData;
            FReceived = vote.FReceived;
            FPacketZeroReceived = vote.FPacketZeroReceived;  //does this packet contain packet 0 (packet count?)
        }
        /// <summary>
        /// The properties read and write only the private copies and never write back to the source
        /// TVote.
        /// </summary>
        public String SerialNumber
        {
            get { return FSerialNumber; }
            set { FSerialNumber = value; }
        }

        public Int32 Address
        {
            get { return FAddress; }
            set { FAddress = value; }
        }

        public Int32 TimeStamp
        {
            get { return FTimeStamp; }
            set { FTimeStamp = value; }
        }

        public String FirmwareVersion
        {
            get { return FFirmwareVersion; }
            set { FFirmwareVersion = value; }
        }

        public byte BatteryLevel
        {
            get { return FBatteryLevel; }
            set { FBatteryLevel = value; }
        }

        public Int32 QuestionNumber
        {
            get { return FQuestionNumber; }
            set { FQuestionNumber = value; }
        }

        public Int32 PacketIndex
        {
            get { return FPacketIndex; }
            set { FPacketIndex = value; }
        }

        public byte KeypadType
        {
            get { return FKeypadType; }
            set { FKeypadType = value; }
        }

        public String Data
        {
            get { return FData; }
            set { FData = value; }
        }

        public DateTime Received
        {
            get { return FReceived; }
            set { FReceived = value; }
        }

        public Boolean PacketZeroReceived
        {
            get { return FPacketZeroReceived; }
            set { FPacketZeroReceived = value; }
        }

        };
}
