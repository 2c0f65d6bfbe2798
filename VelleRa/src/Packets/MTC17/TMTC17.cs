/*
 * Sends command 23 with a one-byte payload that is 1 when KeypadsBeep is set and 0 otherwise. The
 * flag starts false, so a new instance sends 0.
 */
namespace VelleRa.Packets.MTC17
{
    class TMTC17
    {
        public bool KeypadsBeep;

        public TMTC17()
        {
            KeypadsBeep = false;
        }

        public byte[] GetSendBytes()
        {
            using (TClick fTClick = new TClick())
            {
                byte[] fMTC17 = new byte[1];

                fMTC17[0] = 0;
                if (KeypadsBeep)
                {
                    fMTC17[0] = 1;
                }

                return fTClick.FormatSend(23, fMTC17, 1);
            }
        }
    }
}
