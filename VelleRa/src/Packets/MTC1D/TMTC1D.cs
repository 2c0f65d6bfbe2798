/*
 * Packs the keypad text messages in KeypadMessages into one payload for command 29 and returns the
 * TClick.FormatSend result. The caller passes the message count, which sizes the buffer at 23
 * bytes per message plus a 2-byte header. The loop writes every list entry, so numbOfMessages must
 * not be smaller than KeypadMessages.Count for all records to fit.
 */
using System.Collections.Generic;

namespace VelleRa.Packets.MTC1D
{
    class TMTC1D
    {
        public string Message;
        public byte NumberOfMessages;
        public List<TLongMessages> KeypadMessages;

        public TMTC1D()
        {
            Message = "";
            NumberOfMessages = 0;
            KeypadMessages = new List<TLongMessages>();
        }

        public byte[] GetSendBytes(int numbOfMessages)
        {
            using (TClick token = new TClick())
            {
                int index;
                byte[] fTMTC1D;
                TLongMessages msg;
                int charIndex;
                int count;

                // Each record holds a group, an address, a 19-byte text field, a counter and a
                // flags byte, 23 bytes in all; for example, 2 messages give a 48-byte payload.
                count = (numbOfMessages*23) + 2;

                fTMTC1D = new byte[count];

                for (int i = 0; i < count; i++)
                {
                    fTMTC1D[i] = 0;
                }

                fTMTC1D[0] = (byte)numbOfMessages;
                fTMTC1D[1] = 0;

                index = 2;

                foreach (TLongMessages tempLoopVar_msg in KeypadMessages)
                {
                    msg = tempLoopVar_msg;
                    fTMTC1D[index] = msg.KeypadGroup;
                    index++;

                    fTMTC1D[index] = msg.KeypadAddress;
                    index++;

                    // An '@' becomes zero and a carriage return (char 13) becomes 143; other
                    // characters keep their low 8 bits.
                    for (charIndex = 0; charIndex < msg.Message.Length; charIndex++)
                    {
                        if (msg.Message[charIndex] == '@')
                            fTMTC1D[index] = 0;
                        else
                            fTMTC1D[index] = (byte)msg.Message[charIndex];

                        if (msg.Message[charIndex] == (char)13)
                        {
                            fTMTC1D[index] = 143;
                        }

                        index++;
                    }

                    // Shorter text is padded by skipping ahead to the end of the 19-byte text
                    // field, so the counter always lands 21 bytes after the record's group byte;
                    // for example, a 5-character message skips 14 bytes.
                    if (msg.Message.Length < 19)
                    {
                        charIndex = msg.Message.Length;
                        index = 19 - msg.Message.Length + index;
                    }

                    fTMTC1D[index] = msg.MessageCounter; // message counter
                    index++;

                    // The low 5 bits hold the packet number, 0x40 is added when MorePackets is
                    // set, and 0x80 is added when CodePacketNumber is set; for example, packet 3
                    // with more packets to follow gives 0x43.
                    fTMTC1D[index] = (byte)(msg.PacketNumber & 0x1F); // flags and packet number: msgcodeflag + more bit + packetnumber
                    if (msg.MorePackets == true)
                    {
                        fTMTC1D[index] = (byte)(fTMTC1D[index] + 0x40);
                    }
                    if (msg.CodePacketNumber == true)
                    {
                        fTMTC1D[index] = (byte)(fTMTC1D[index] + 0x80);
                    }

                    index++;

                }

                return token.FormatSend(29, fTMTC1D, count);
            }
        }
    }
}
