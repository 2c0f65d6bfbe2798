/*
 * Converts a trial license's version, validity window, product ID and version numbers to and from
 * a fixed 36-byte layout with no magic number or signature. Serialise writes offsets 0 to 31 and
 * leaves bytes 32-35 zero. Deserialise reads the same offsets back, so it needs at least 32 bytes
 * and throws on a shorter buffer.
 */
using System;
using System.Text;

namespace Talrelia.Licensing
{
	internal class TrialLicenseData
	{		
		internal TrialLicenseData()
		{
			this.Version = 1;
		}
		internal UInt32 Version { get; set; }
		internal DateTime StartValidTime { get; set; }
		internal DateTime EndValidTime { get; set; }
		internal UInt32 ProductId { get; set; }
		internal Int32 MajorVer { get; set; }
		internal Int32 MinorVer { get; set; }

		internal void Deserialise(byte[] buf)
		{
			this.Version = BitConverter.ToUInt32(buf, 0);
			this.StartValidTime = new DateTime(BitConverter.ToInt64(buf, 4));
			this.EndValidTime = new DateTime(BitConverter.ToInt64(buf, 12));
			this.ProductId = BitConverter.ToUInt32(buf, 20);
			this.MajorVer = BitConverter.ToInt32(buf, 24);
			this.MinorVer = BitConverter.ToInt32(buf, 28);
		}

		/// <summary>
		/// Dates are stored as raw Ticks, so DateTime.Kind is not kept and reads back as
		/// Unspecified.
		/// </summary>
		internal Byte[] Serialise()
		{
			Byte[] buf = new Byte[36];

			Buffer.BlockCopy(BitConverter.GetBytes(this.Version), 0, buf, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(this.StartValidTime.Ticks), 0, buf, 4, 8);
			Buffer.BlockCopy(BitConverter.GetBytes(this.EndValidTime.Ticks), 0, buf, 12, 8);
			Buffer.BlockCopy(BitConverter.GetBytes(this.ProductId), 0, buf, 20, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(this.MajorVer), 0, buf, 24, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(this.MinorVer), 0, buf, 28, 4);

			return buf;
		}
	}
}
