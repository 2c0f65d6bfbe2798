using System;

namespace VelleRa
{	
	/// <summary>
	/// Encapsulation of MTC29 - Reset the base to default
    /// </summary>
    public class TMTC29 : IDisposable
	{
		public void Dispose()
		{
		}

		public Byte[] GetSendBytes()
		{
			byte[] arrByte = new byte[5];	
			arrByte[0] = (byte) TPeripheralToBase.MTC29;
			arrByte[1] = 2;	
			arrByte[2] = 0;	
			arrByte[3] = 0;	
            arrByte[4] = 0;
			return arrByte;
		}
	}	// End of class MTC29
}	// End of namespace VelleRa
