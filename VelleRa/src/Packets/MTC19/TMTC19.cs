/*
 * Builds a 13-byte payload for command 25 in which byte 0 is always zero and bytes 1 to 12 hold up
 * to twelve SoftKeys characters, each as its low 8 bits.
 */
namespace VelleRa.Packets.MTC19
{
    class TMTC19
    {
        public string SoftKeys;

        public byte[] GetSendBytes()
        {
            using (TClick fTClick = new TClick())
            {
                int fIndex;
                int fLength;
                byte[] fMTC19 = new byte[13];

                fMTC19[0] = 0;

                // SoftKeys has no default value, so it must be set before this call; reading
                // Length on a null string throws NullReferenceException.
                fLength = SoftKeys.Length;
                if (fLength > 12)
                {
                    fLength = 12;
                }
                for (int index = 0; index < fLength; index++)
                {
                    fIndex = index + 1;
                    fMTC19[fIndex] = (byte)SoftKeys[index];
                }

                return fTClick.FormatSend(25, fMTC19, 13);
            }
        }
    }
}
