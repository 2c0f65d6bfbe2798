/*
 * Builds the payload for command 0x11 from key enable flags, an answer type, a prompt setting, a
 * question number and an answer string, and returns the result of TClick.FormatSend on that
 * 18-byte payload. The constructor enables every key, so a new instance sends zero in both key
 * bytes unless a caller clears some flags before calling GetSendBytes. Dispose does no work beyond
 * suppressing finalization.
 */
using System;

namespace VelleRa.Packets.MTC11
{
    class TMTC11 :IDisposable
    {
        /// <summary>
        /// Each key flag that is false sets one bit in payload bytes 0 and 1, and a true flag
        /// leaves its bit clear.
        /// </summary>
        public TKeys Keys;
        public TAnswerType AnswerType;
        public TLineOnePrompt LineOne;
        public byte QuestionNumber;
        public string Answer;
        /// <summary>
        /// When true, bit 0 of payload byte 2 is set.
        /// </summary>
        public bool SMSEntry;

        public TMTC11()
        {
            Keys = new TKeys();
            Keys.Key1 = true;
            Keys.Key2 = true;
            Keys.Key3 = true;
            Keys.Key4 = true;
            Keys.Key5 = true;
            Keys.Key6 = true;
            Keys.Key7 = true;
            Keys.Key8 = true;
            Keys.Key9 = true;
            Keys.Key0 = true;
            Keys.Sym = true;
            Keys.Alert = true;
            Keys.SoftLeft = true;
            Keys.SoftMid = true;
            Keys.SoftRight = true;
            Keys.Scan = true;
            Keys.Link = true;
            Answer = "";
            SMSEntry = false;
        }

        public byte[] GetSendBytes()
        {
            using (TClick buffer = new TClick())
            {
                byte[] sendBytes = new byte[18];

                for (int index = 0; index < 18; index++)
                {
                    sendBytes[index] = 0;
                }

                // Bits are added to a zeroed byte, so each flag counts at most once; for example,
                // Key0 and Key3 both false give byte 0 = 1 + 8 = 9.
                if (!Keys.Key0) sendBytes[0] += (1);
                if (!Keys.Key1) sendBytes[0] += (2);
                if (!Keys.Key2) sendBytes[0] += (4);
                if (!Keys.Key3) sendBytes[0] += (8);
                if (!Keys.Key4) sendBytes[0] += (16);
                if (!Keys.Key5) sendBytes[0] += (32);
                if (!Keys.Key6) sendBytes[0] += (64);
                if (!Keys.Key7) sendBytes[0] += (128);
                if (!Keys.Key8) sendBytes[1] += (1);
                if (!Keys.Key9) sendBytes[1] += (2);

                if (!Keys.Sym) sendBytes[1] += (4);
                if (!Keys.Alert) sendBytes[1] += (8);
                if (!Keys.SoftLeft) sendBytes[1] += (16);
                if (!Keys.SoftMid) sendBytes[1] += (32);
                if (!Keys.SoftRight) sendBytes[1] += (64);
                // Scan and Link share bit 0x80 of byte 1, which is set when either of them is
                // false.
                if (!Keys.Scan || !Keys.Link) sendBytes[1] += (128);

                if (SMSEntry == true) sendBytes[2] += 1;

                // Bytes 3 to 5 take the two enum values cast to byte, followed by the question
                // number.
                sendBytes[3] = (byte)AnswerType;
                sendBytes[4] = (byte)LineOne;
                sendBytes[5] = QuestionNumber;

                int len = Answer.Length;

                // At most 12 answer characters fit into bytes 6 to 17. Longer answers are cut, and
                // shorter ones leave the remaining bytes zero.
                if (len > 12) len = 12;

                if (len > 0)
                {
                    for (int index = 6; index < len + 6; index++)
                    {
                        // Six characters map to fixed byte values. Any other character keeps only
                        // the low 8 bits of its UTF-16 code, so 'A' becomes 0x41.
                        switch (Answer[index - 6])
                        {
                            case '$':
                                sendBytes[index] = 0x02;
                                break;
                            case '@':
                                sendBytes[index] = 0x00;
                                break;
                            case '[':
                                sendBytes[index] = 0x0a;
                                break;
                            case ']':
                                sendBytes[index] = 0xd4;
                                break;
                            case '_':
                                sendBytes[index] = 0xda;
                                break;
                            case '|':
                                sendBytes[index] = 0xd5;
                                break;
                            default:
                                sendBytes[index] = (byte)Answer[index - 6];
                                break;
                        }
                    }
                }

                // The payload length is always 18, whatever the answer length.
                return buffer.FormatSend(0x11, sendBytes, 18);
            }
        }

        #region IDisposable Members

        private void DisposePriv()
        {

        }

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
