using System.Collections.Generic;
using System.Text;

namespace ConnectorMessaging
{
    /// <summary>
    /// Radio message layout: [0-3] handset or basestation address (big-endian), [4-5] payload length (big-endian),
    /// [6] feature, [7] sub-feature, [8] sequence number, [9...] payload.
    /// </summary>
    public static class MessageHelpers
    {
        public const int HeaderLength = 9;

        public static byte ExtractMessageSubFeature(byte[] message)
        {
            return message[7];
        }

        public static uint ExtractMessageAddress(byte[] message)
        {
            return ((uint)message[0] << 24) | ((uint)message[1] << 16) | ((uint)message[2] << 8) | message[3];
        }

        public static byte[] BuildMessage(uint address, BasestationFeature feature, BasestationSubFeature subFeature, byte sequence, List<byte> payload)
        {
            var message = new List<byte>
            {
                (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address,
                (byte)(payload.Count >> 8), (byte)payload.Count,
                (byte)feature, (byte)subFeature, sequence
            };
            message.AddRange(payload);
            return message.ToArray();
        }

        /// <summary>Replaces characters the handset cannot show with spaces and cuts the text to maxLength characters.</summary>
        public static string SanitizeStringForHandset(string text, int maxLength)
        {
            var sanitized = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                sanitized.Append(char.IsControl(c) ? ' ' : c);
            }
            return sanitized.Length > maxLength ? sanitized.ToString(0, maxLength) : sanitized.ToString();
        }
    }
}
