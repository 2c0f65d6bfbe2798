using System;
using System.Collections.Generic;

namespace VelleRa
{	
	/// <summary>
	/// Encapsulation of MTC1B -
	/// Command to transmit locked keys from peripheral.
	/// </summary>
	public class TMTC1B : IDisposable
	{
		private List<ThreadSafeKeypadLockQueue> m_FLockedKeys = new List<ThreadSafeKeypadLockQueue>();

		public void Dispose()
		{
		}

		public void AddLockedKey(ThreadSafeKeypadLockQueue nKeypad)
		{
			this.m_FLockedKeys.Add(nKeypad);
		}

		public Byte[] GetSendBytes()
		{
			int keyCount = Math.Min(m_FLockedKeys.Count, (byte.MaxValue - 2) / 4);	// Data length must fit in one byte
			byte numberOfChars = (byte)(keyCount * 4);

			byte[] arrByte = new byte[5 + numberOfChars + 1];	// # chars + # blocks + overhead
			arrByte[0] = (byte)TPeripheralToBase.MTC1B; 
			arrByte[1] = (byte)(numberOfChars + 2);	// Data length
			arrByte[2] = 0;	// Key feedback
			arrByte[3] = (byte)keyCount;
			int messageOffset = 4;

			for(int i = 0; i < keyCount; i++)
			{
                ThreadSafeKeypadLockQueue currentItem = this.m_FLockedKeys[i];
                arrByte[messageOffset + 0] = (byte) (currentItem.Serial >> 16);
                arrByte[messageOffset + 1] = (byte) (currentItem.Serial >> 8);
				arrByte[messageOffset + 2] = (byte)(currentItem.Serial & 0xFF);
				if(currentItem.UnLockKeys == false)
                    arrByte[messageOffset + 3] = (byte) (currentItem.Group * 100 + currentItem.Address);
				else
                    arrByte[messageOffset + 3] = (byte)((currentItem.Group * 100 + currentItem.Address) + 0x80);
				messageOffset += 4;
			}

			arrByte[arrByte.Length - 1] = 1; // enables key lock
			return arrByte;
		}
	}	// End of class MTC1B
}	// End of namespace VelleRa
