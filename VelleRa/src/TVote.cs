/*
 * A plain record of one received vote packet: keypad identity, time stamp, firmware, battery,
 * question, packet index, keypad type, data text and the time it was received.
 */
using System;

namespace VelleRa
{
    class TVote
    {
        public string FSerialNumber;
        public Int32 FAddress;
        public Int32 FTimeStamp;
        public string FFirmwareVersion;
        public byte FBatteryLevel;
        public Int32 FQuestionNumber;
        public Int32 FPacketIndex;
        public byte FKeypadType;
        public string FData;
        public DateTime FReceived;
        public Boolean FPacketZeroReceived;  //does this packet contain packet 0 (packet count?)
    }
}
