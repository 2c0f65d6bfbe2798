/*
 * Packs one page of long keypad messages from KeypadMessages into a payload for command 0x28 and
 * returns the TClick.FormatSend result. msgIndex chooses the page, which starts at entry msgIndex
 * times 10. numbOfMessages sets how many 23-byte records the buffer holds after the 2-byte header.
 * Each record has the same layout as in the command 29 packet: group, address, a 19-byte text
 * field, a counter and a flags byte.
 */
using System;
using System.Collections.Generic;

namespace VelleRa.Packets.MTC28
{
    class TMTC28
    {
        public byte NumberOfMessages;
        public readonly List<TLongMessages> KeypadMessages = new List<TLongMessages>();

        public TMTC28()
        {
            this.NumberOfMessages = 0;
        }

        public byte[] GetSendBytes(int numbOfMessages, int msgIndex)
        {
            using (TClick token = new TClick())
            {
                int fIndex;
                byte[] fTMTC28;
                int msgcnt;
                int charIndex;
                int count;

                count = (numbOfMessages * 23) + 2;

                fTMTC28 = new byte[count];

                for (int i = 0; i < count; i++)
                {
                    fTMTC28[i] = 0;
                }

                fTMTC28[0] = (byte)numbOfMessages;
                fTMTC28[1] = 0;

                fIndex = 2;

                // Page 0 starts at entry 0 and page 2 at entry 20. If the start entry is past the
                // end of the list, the payload keeps only its header followed by zeros.
                msgcnt = msgIndex*10;

                if (msgcnt < KeypadMessages.Count)
                {
                    // The loop stops when the buffer is full or the list runs out, so the last
                    // page can carry fewer records than numbOfMessages and leave zero bytes after
                    // them.
                    while (fIndex < count)
                    {
                        fTMTC28[fIndex] = KeypadMessages[msgcnt].KeypadGroup;
                        fIndex++;

                        fTMTC28[fIndex] = KeypadMessages[msgcnt].KeypadAddress;
                        fIndex++;

                        for (charIndex = 0; charIndex < KeypadMessages[msgcnt].Message.Length; charIndex++)
                        {
                            if (KeypadMessages[msgcnt].Message[charIndex] == '@')
                            {
                                fTMTC28[fIndex] = 0;
                                fIndex++;
                            }
                            else
                            {
                                fTMTC28[fIndex] = (byte)KeypadMessages[msgcnt].Message[charIndex];
                                fIndex++;
                            }

                            // A carriage return overwrites the byte just written with 143; fIndex
                            // has already moved past it, hence the minus one.
                            if (KeypadMessages[msgcnt].Message[charIndex] == (char)13)
                            {
                                fTMTC28[fIndex - 1] = 143;
                            }
                        }

                        // Skipping to the end of the 19-byte text field puts the counter 21 bytes
                        // after the record start, whatever the text length up to 19.
                        if (KeypadMessages[msgcnt].Message.Length < 19)
                        {
                            fIndex = 19 - KeypadMessages[msgcnt].Message.Length + fIndex;
                        }

                        fTMTC28[fIndex] = KeypadMessages[msgcnt].MessageCounter; // message counter
                        fIndex++;

                        // The packet number keeps its low 5 bits, plus 0x40 for MorePackets and
                        // 0x80 for CodePacketNumber; for example, packet 1 with both flags gives
                        // 0xC1.
                        fTMTC28[fIndex] = (byte)(KeypadMessages[msgcnt].PacketNumber & 0x1F); // flags and packet number: msgcodeflag + more bit + packetnumber
                        if (KeypadMessages[msgcnt].MorePackets == true)
                        {
                            fTMTC28[fIndex] = (byte)(fTMTC28[fIndex] + 0x40);
                        }
                        if (KeypadMessages[msgcnt].CodePacketNumber == true)
                        {
                            fTMTC28[fIndex] = (byte)(fTMTC28[fIndex] + 0x80);
                        }

                        fIndex++;

                        msgcnt++;
                        if (msgcnt >= KeypadMessages.Count)
                        {
                            break;
                        }
                    }
                }
                return token.FormatSend(0x28, fTMTC28, count);
            }
        }
    }
}
