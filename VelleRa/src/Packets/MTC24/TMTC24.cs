/*
 * Builds the 6-byte payload for command 36 from a hexadecimal serial, a group, an address and a
 * base identifier byte, and returns the TClick.FormatSend result.
 */
using System;
using System.Globalization;

namespace VelleRa.Packets.MTC24
{
    class TMTC24
    {
        public string Serial;
        public Byte Group;
        public Byte Address;
        public Byte BaseID; // && FID_BASE2FRONT  // Station or ElectrickFence class keypad
                            // && FID_BASE2BACK   // Back of e-fence clicker

        public TMTC24()
        {
            Serial = string.Empty;
            Group = 0;
            Address = 0;
            BaseID = 0;
        }

        public byte[] GetSendBytes()
        {
            byte[] fMTC24;

            using (TClick fTClick = new TClick())
            {
              fMTC24 = new byte[6];

              // Only the low 24 bits of the parsed serial are sent, most significant byte first,
              // so an 8-digit serial such as "ABCDEF01" loses its top byte. Text that is not hex
              // makes int.Parse throw.
              int val = int.Parse(Serial, NumberStyles.HexNumber);

              fMTC24[0] = (byte)((val & 0xFF0000) >> 16);
              fMTC24[1] = (byte)((val & 0xFF00) >> 8);
              fMTC24[2] = (byte)(val & 0xFF);

              fMTC24[3] = Group;
              fMTC24[4] = Address;
            
              // BaseID is written unchanged as the last byte.
              fMTC24[5] = BaseID;

              return fTClick.FormatSend(36, fMTC24, 6);
            }
        }

    }
}
