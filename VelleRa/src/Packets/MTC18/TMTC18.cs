/*
 * Returns the TClick.FormatSend result for command 24 with no payload.
 */
namespace VelleRa.Packets.MTC18
{
    class TMTC18
    {
        public byte[] GetSendBytes()
        {
            using (TClick fTClick = new TClick())
            {
                return fTClick.FormatSend(24, null, 0);
            }
        }
    }
}
