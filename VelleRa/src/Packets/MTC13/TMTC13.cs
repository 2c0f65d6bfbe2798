/*
 * Returns the TClick.FormatSend result for command 0x13 with no payload (null data, length 0); the
 * class holds no state.
 */
using System;

namespace VelleRa.Packets.MTC13
{
    class TMTC13
    {
        /// <summary>
        /// Get the send bytes for the packet
        /// </summary>
        /// <returns>Byte array</returns>
        public byte[] GetSendBytes()
        {
            using (TClick token = new TClick())
            {
                return token.FormatSend(0x13, null, 0);
            }
        }
    }
}
