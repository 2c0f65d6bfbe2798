/*
 * Splits a license blob into payload and signature. A buffer that starts with LicenseData's magic
 * number is returned whole with a null signature; otherwise the first two bytes give the offset
 * where the signature begins.
 */
using System;

namespace Talrelia.Licensing
{
	internal static class Helpers
	{
		internal static bool ExtractDataAndSig(byte[] inData, out byte[] data, out byte[] sig)
		{
			if(BitConverter.ToUInt32(inData, 0) == LicenseData.LicenseDataMagicNumber)
			{
				data = inData;
				sig = null;
				return true;
			}

			data = null;
			sig = null;

			Int16 dataLen = BitConverter.ToInt16(inData, 0);

			if (dataLen < inData.Length && dataLen > 10)
			{
				sig = new byte[inData.Length - dataLen];
				Buffer.BlockCopy(inData, dataLen, sig, 0, sig.Length);
				data = new byte[dataLen-2];
				Buffer.BlockCopy(inData, 2, data, 0, (dataLen-2));
				return true;
			}

			return false;
		}
	}
}
