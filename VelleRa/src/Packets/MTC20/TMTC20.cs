/*
 * Returns the TClick.FormatSend result for command 32 with no payload.
 */
namespace VelleRa.Packets.MTC20
{
    class TMTC20
    {
        public byte[] GetSendBytes()
        {
            using (TClick fTClick = new TClick())
            {
                return fTClick.FormatSend(32, null, 0);
            }
        }
    }
}
