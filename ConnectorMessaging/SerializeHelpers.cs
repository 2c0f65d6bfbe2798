/*
 * Encodes strings as one length byte followed by UTF-8 bytes. WriteString first trims the text so
 * its encoding fits in 255 bytes, and ReadString reverses the format at a given offset.
 */
using System.Collections.Generic;
using System.Text;

namespace ConnectorMessaging
{
    /// <summary>Strings travel as a length byte followed by their UTF-8 bytes.</summary>
    public static class SerializeHelpers
    {
        /// <summary>Returns the longest start of the text whose UTF-8 form fits in maxLength bytes.</summary>
        public static string TrimToSerializedLen(string text, int maxLength)
        {
            int length = 0;
            int bytes = 0;
            while (length < text.Length)
            {
                // A high surrogate with a following char is measured together with it, so a 4-byte
                // character is never split in half.
                int charLength = char.IsHighSurrogate(text[length]) && length + 1 < text.Length ? 2 : 1;
                int charBytes = Encoding.UTF8.GetByteCount(text.Substring(length, charLength));
                // Stops at the first character that would overflow. For example, with maxLength 5
                // and "aé€": a adds 1, é adds 2 (total 3), € would add 3 to make 6, so "aé" is
                // returned.
                if (bytes + charBytes > maxLength)
                {
                    break;
                }
                bytes += charBytes;
                length += charLength;
            }
            return text.Substring(0, length);
        }

        public static void WriteString(List<byte> payload, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(TrimToSerializedLen(text ?? string.Empty, byte.MaxValue));
            // The trim limit of byte.MaxValue keeps the count at most 255, so this cast never
            // loses bits.
            payload.Add((byte)bytes.Length);
            payload.AddRange(bytes);
        }

        public static string ReadString(byte[] message, int offset)
        {
            // Decodes exactly message[offset] bytes starting one past the length byte. A length of
            // 0 gives an empty string.
            return Encoding.UTF8.GetString(message, offset + 1, message[offset]);
        }
    }
}
