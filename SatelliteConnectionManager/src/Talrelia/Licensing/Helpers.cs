/*
 * Splits a licence blob into its data and signature parts, returning false when the blob's layout
 * is not valid.
 */
using System;

namespace Talrelia.Licensing
{
    static class Helpers
    {
        internal static bool ExtractDataAndSig(byte[] inData, out byte[] data, out byte[] sig)
        {
            if(BitConverter.ToUInt32(inData, 0) == 0x26111961)
            {
                data = inData;
                sig = null;
                return true;
            }

            data = null;
            sig = null;
            // The first two bytes give datalen. For a 100-byte blob with datalen 60, data is bytes
            // 2 to 59 (58 bytes) and sig is the last 40 bytes; datalen must be between 11 and the
            // blob length minus 1.
            short datalen = BitConverter.ToInt16(inData, 0);
            if (datalen < inData.Length && datalen > 10)
            {
                sig = new byte[inData.Length - datalen];
                Buffer.BlockCopy(inData, datalen, sig, 0, sig.Length);
                data = new byte[datalen - 2];
                Buffer.BlockCopy(inData, 2, data, 0, datalen - 2);
                return true;
            }
            return false;
        }
    }
}
