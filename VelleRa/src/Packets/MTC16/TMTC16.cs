/*
 * Sends command 22 with a one-byte payload that is 1 when ForceMenu is set and 0 otherwise, and
 * returns the TClick.FormatSend result.
 */
namespace VelleRa.Packets.MTC16
{
    class TMTC16
    {
        public bool ForceMenu;

        public TMTC16()
        {
            ForceMenu = false;
        }

        public byte[] GetSendBytes()
        {
            using (TClick fTClick = new TClick())
            {
                byte[] fMTC16 = new byte[1];

                fMTC16[0] = 0;
                if (ForceMenu)
                {
                    fMTC16[0] = 1;
                }

                return fTClick.FormatSend(22, fMTC16, 1);
            }
        }
    }
}
