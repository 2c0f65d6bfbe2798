/*
 * ClickBase members beside ClickBase.cs: the USB clear-to-send check, the licence decryption and
 * the sender of queued keypad messages (MTC 28).
 */
using System;
using VelleRa.Packets.MTC28;

namespace VelleRa
{
	public partial class ClickBase
	{
		/// <summary>
		/// True when the USB receiver is clear to take an unacknowledged packet.
		/// </summary>
		private bool checkCTS()
		{
			return this.Communicator.USB.ClearToSend();
		}

		/// <summary>
		/// The vendor's AES key and IV for the user licence bytes are not part of this code, so no
		/// licence key can be recovered: String.Empty, and ValidateAPI leaves the API unvalidated.
		/// </summary>
		private string decryptStringFromBytes_AES(byte[] userLicenseBytes)
		{
			return String.Empty;
		}

		/// <summary>
		/// SendLongDataTimer: sends the queued keypad messages in MTC 28 pages of up to 10 packets of
		/// 19 characters. A message not acknowledged by its keypad within 4 s is sent once more, then
		/// given up with OnKeypadMsgTimeout.
		/// </summary>
		private void sendKeypadLongMessages(object sender)
		{
			Communication lComm = this.Communicator;
			if (this.WaitingForAcknowledge || lComm == null || !lComm.Connected)
			{
				return;
			}
			this.SendLongDataTimer.Change(-1, -1);
			TMTC28 page = new TMTC28();
			for (int j = 0; j < 500; j++)
			{
				TMessageRecord record = this.KeypadMsgs[j];
				if (String.IsNullOrEmpty(record.KeypadMsg))
				{
					continue;
				}
				bool resend = record.TimeSent != this.InitTime;
				if (resend)
				{
					if ((DateTime.Now - record.TimeSent).TotalMilliseconds <= 4000.0)
					{
						continue;
					}
					if (record.Sent > 0)
					{
						record.KeypadMsg = String.Empty;
						record.Sent = 0;
						record.TimeSent = this.InitTime;
						this.raise_OnKeypadMsgTimeout(this.baseSerial, this.IntKeypadList[j + 1].ToString("X").PadLeft(6, '0'), j + 1);
						continue;
					}
				}
				int packets = (record.KeypadMsg.Length + 18) / 19;
				if (page.KeypadMessages.Count + packets > 10)
				{
					break;
				}
				byte group = (byte)(j / 100);
				for (int p = 0; p < packets; p++)
				{
					TLongMessages packet = new TLongMessages();
					packet.KeypadGroup = group;
					packet.KeypadAddress = (byte)(j - group * 100 + 1);
					packet.MessageCounter = record.MsgNumber;
					packet.PacketNumber = (byte)p;
					packet.MorePackets = p < packets - 1;
					packet.Message = record.KeypadMsg.Substring(p * 19, Math.Min(19, record.KeypadMsg.Length - p * 19));
					page.KeypadMessages.Add(packet);
				}
				if (resend)
				{
					record.Sent++;
				}
				record.TimeSent = DateTime.Now;
			}
			if (page.KeypadMessages.Count > 0 && this.sendToBase(page.GetSendBytes(page.KeypadMessages.Count, 0)))
			{
				this.checkForResponse(TResponseType.Acknowledge);
			}
			this.SendLongDataTimer.Change(80, 80);
		}
	}
}
