/*
 * Packs a trial period (version, start and end times, product ID, major and minor version) into a
 * fixed 36-byte buffer and reads it back from the same offsets, with no magic number or signature
 * of its own.
 */
using System;
using System.Text;

namespace Talrelia.Licensing
{
    internal class TrialLicenseData
    {
        internal TrialLicenseData()
        {
            // Deserialise overwrites this with whatever value is stored, without checking it.
            Version = 1;
        }
        internal UInt32 Version { get; set; }
        internal DateTime StartValidTime { get; set; }
        internal DateTime EndValidTime { get; set; }
        internal UInt32 ProductId { get; set; }
        internal int MajorVer { get; set; }
        internal int MinorVer { get; set; }

        /// <summary>
        /// Reads offsets 0–31 only, so the buffer needs at least 32 bytes; times come back from raw
        /// ticks with Unspecified kind.
        /// </summary>
        internal void Deserialise(byte[] buf)
        {
            Version = BitConverter.ToUInt32(buf, 0);
            StartValidTime = new DateTime(BitConverter.ToInt64(buf, 4));
            EndValidTime = new DateTime(BitConverter.ToInt64(buf, 12));
            ProductId = BitConverter.ToUInt32(buf, 20);
            MajorVer = BitConverter.ToInt32(buf, 24);
            MinorVer = BitConverter.ToInt32(buf, 28);
        }

        internal byte[] Serialise()
        {
            // Fields fill bytes 0–31; bytes 32–35 stay zero.
            byte[] buf = new byte[36];
            System.Buffer.BlockCopy(BitConverter.GetBytes(Version), 0, buf, 0, 4);
            System.Buffer.BlockCopy(BitConverter.GetBytes(StartValidTime.Ticks), 0, buf, 4, 8);
            System.Buffer.BlockCopy(BitConverter.GetBytes(EndValidTime.Ticks), 0, buf, 12, 8);
            System.Buffer.BlockCopy(BitConverter.GetBytes(ProductId), 0, buf, 20, 4);
            System.Buffer.BlockCopy(BitConverter.GetBytes(MajorVer), 0, buf, 24, 4);
            System.Buffer.BlockCopy(BitConverter.GetBytes(MinorVer), 0, buf, 28, 4);

            return buf;
        }
    }
}
