/*
 * Splits a received buffer into payload and signature, accepting either a bare LicenseData image,
 * recognised by its magic number, or a two-byte length prefix followed by data and then signature.
 */
using System;

namespace Talrelia.Licensing
{
    /************************
     * Internal Helper Functions
     * *********************/
    static internal class Helpers
    {
        static internal bool ExtractDataAndSig(byte[] inData, out byte[] data, out byte[] sig)
        {
            if (BitConverter.ToUInt32(inData, 0) == LicenseData.LicenseDataMagicNumber)
            {
                data = inData;
                sig = null;
                return true;
            }
            else
            {
                data = null;
                sig = null;
                // The prefix counts itself: with a 100-byte buffer and a prefix of 60, data is
                // bytes 2–59 (58 bytes) and sig is bytes 60–99 (40 bytes); a prefix of 10 or less,
                // or not below the buffer length, returns false with both outputs null.
                short sizeOfDataMemberMayBe = BitConverter.ToInt16(inData, 0);
                if (sizeOfDataMemberMayBe < inData.Length && sizeOfDataMemberMayBe > 10)
                {
                    sig = new byte[inData.Length - sizeOfDataMemberMayBe];
                    System.Buffer.BlockCopy(inData, sizeOfDataMemberMayBe, sig, 0, sig.Length);
                    data = new byte[(int)(sizeOfDataMemberMayBe-2)];
                    System.Buffer.BlockCopy(inData, 2, data, 0, sizeOfDataMemberMayBe-2);
                    return true;
                }
            }
            return false;
        }
    }
}
