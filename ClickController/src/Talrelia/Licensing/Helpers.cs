/*
 * Splits a licence buffer into its data part and its signature part.
 */
using System;

namespace Talrelia.Licensing
{
    internal static class Helpers
    {
        internal static bool ExtractDataAndSig(byte[] inData, out byte[] data, out byte[] sig)
        {
            // A buffer whose first four bytes match the marker is returned whole as data, with a
            // null signature.
            if (BitConverter.ToUInt32(inData, 0) == 0x26111961)
            {
                data = inData;
                sig = null;
                return true;
            }

            data = null;
            sig = null;

            // Otherwise the first two bytes give the data length. For a 100-byte buffer with
            // length 50, data is bytes 2–49 (48 bytes) and the signature is bytes 50–99. The
            // method returns false unless the length is above 10 and below the buffer size.
            short length = (short)BitConverter.ToInt16(inData, 0);
            if (length < inData.Length && length > 10)
            {
                sig = new byte[inData.Length - length];
                Buffer.BlockCopy(inData, length, sig, 0, sig.Length);
                data = new byte[length - 2];
                Buffer.BlockCopy(inData, 2, data, 0, length - 2);

                return true;
            }
            return false;
        }
    }
}
