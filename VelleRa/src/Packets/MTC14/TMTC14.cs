/*
 * Builds a 24-byte payload for command 20 that sends a custom text message to one keypad, and
 * returns what TClick.FormatSend makes of it. Byte 0 is the group, byte 1 is the address, and
 * bytes 2 to 23 hold up to 22 message characters; longer text is cut at 22.
 */
using System;

namespace VelleRa.Packets.MTC14
{
    class TMTC14 : IDisposable
    {
        public string CustomMessage;
        public byte Group;
        public byte Address;

        public TMTC14()
        {
            Group = 0;
            Address = 0;
            CustomMessage = "";
        }

        private void DisposePriv()
        {

        }

        public byte[] GetSendBytes()
        {
            using (TClick fTClick = new TClick())
            {
                byte[] fTMTC14 = new byte[24];

                for (int i = 0; i < 24; i++)
                {
                    fTMTC14[i] = 0;
                }

                int Length = CustomMessage.Length;
                if (Length > 22)
                {
                    Length = 22;
                }

                fTMTC14[0] = Group;
                fTMTC14[1] = Address;

                // Each '@' is written as a zero byte, and other characters keep their low 8 bits.
                // Unused trailing bytes stay zero, so a 5-character message fills bytes 2 to 6 and
                // leaves bytes 7 to 23 zero.
                for (int i = 0; i < Length; i++)
                {
                    if (CustomMessage[i] == '@')
                        fTMTC14[i + 2] = 0;
                    else
                        fTMTC14[i + 2] = (byte)CustomMessage[i];
                }

                return fTClick.FormatSend(20, fTMTC14, 24);
            }
        }
        #region IDisposable Members

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
                DisposePriv();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
