/*
 * Collects short keypad messages, each with a group and an address, and packs them into a payload
 * for command 0x27. TMessages is a plain holder whose F-prefixed properties wrap public fields.
 * TMTC27 keeps an ordered list that AddMessage appends to and GetRecord reads by position.
 * GetSendBytes sizes the buffer from the count the caller passes: one count byte, then 14 bytes
 * per message.
 */
using System;
using System.Collections.Generic;

namespace VelleRa.Packets.MTC27
{
    class TMessages
    {
        public string _Message;
        public byte _Group;
        public byte _Address;

        public string FMessage
        {
            get
            {
                return _Message;
            }

            set
            {
                _Message = value;
            }
        }

        public byte FGroup
        {
            get
            {
                return _Group;
            }

            set
            {
                _Group = value;
            }
        }

        public byte FAddress
        {
            get
            {
                return _Address;
            }

            set
            {
                _Address = value;
            }
        }
    }

    class TMTC27
    {
        private List<TMessages> FPadMessages = new List<TMessages>();

        public void AddMessage(TMessages newMessage)
        {
            FPadMessages.Add(newMessage);
        }

        /// <summary>
        /// Returns null instead of throwing when index is at or beyond the number of stored
        /// messages.
        /// </summary>
        public TMessages GetRecord(int index)
        {
            TMessages result = null;
            if (index < FPadMessages.Count)
            {
                result = FPadMessages[index];
            }
            return result;
        }

        public byte[] GetSendBytes(int numbOfMessages)
        {
            using (TClick token = new TClick())
            {
                List<TMessages>.Enumerator messages = FPadMessages.GetEnumerator();
                byte[] fTMTC27;
                TMessages msg;
                int count;
                int charIndex;
                int addressIndex;
                // Each record holds a group, an address and 12 text bytes; for example, 3 messages
                // give 43 bytes, with records starting at bytes 1, 15 and 29.
                count = numbOfMessages*14 + 1;

              fTMTC27 = new byte[count];

              fTMTC27[0] = (byte)numbOfMessages;

              // With an empty list, only the count byte is written and the rest stays zero.
              if (messages.MoveNext())
              {
                addressIndex = 2;
                do
                {
                  msg = messages.Current;
                  fTMTC27[addressIndex - 1] = msg.FGroup;
                  fTMTC27[addressIndex] = msg.FAddress;
                  for (charIndex = 0; charIndex < msg.FMessage.Length && charIndex < 12; charIndex++)
                  {
                    // Characters are copied as their low 8 bits, without the '@' substitution used
                    // by the other message packets. Unused text bytes stay zero from the array
                    // allocation.
                    fTMTC27[addressIndex + 1 + charIndex] = (byte)msg.FMessage[charIndex];
                  }
                  addressIndex += 14;
                } while (messages.MoveNext());
              }
              return token.FormatSend(0x27, fTMTC27, count);
            }
        }   
    }
}
