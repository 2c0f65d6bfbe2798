/*
 * Builds the 6-byte payload for command 34 from a hexadecimal serial string, a group, an address
 * and a login flag, and returns the TClick.FormatSend result.
 */
using System;
using System.Globalization;

namespace VelleRa.Packets.MTC22
{
    class TMTC22
    {
        public string Serial;
        public Byte Group;
        public Byte Address;
        public bool Login;

        public TMTC22()
        {
            Serial = "";
            Group = 0;
            Address = 0;
            Login = false;
        }

        public byte[] GetSendBytes()
        {
            Boolean TempBool;
            byte[] fMTC22;
            int val;
            using (TClick fTClick = new TClick())
            {
              fMTC22 = new byte[6];

              // The serial is parsed as hex and only its low 24 bits are sent, high byte first, so
              // "1A2B3C" gives bytes 0x1A, 0x2B, 0x3C. A serial that is not valid hex makes
              // int.Parse throw a FormatException.
              val = int.Parse(Serial, NumberStyles.HexNumber);

              fMTC22[0] = (byte)((val & 0xFF0000) >> 16);
              fMTC22[1] = (byte)((val & 0xFF00) >> 8);
              fMTC22[2] = (byte)(val & 0xFF);
              fMTC22[3] = Group;
              fMTC22[4] = Address;

              TempBool = Login;

              fMTC22[5] = (byte)(TempBool ? 1 : 0);

              return fTClick.FormatSend(34, fMTC22, 6);
            }
        }
    }
}
