using System;

namespace TALRELIAConnectorSatellite
{
    /// <summary>CRC-32 (IEEE 802.3) of the radio packets between hub and satellite.</summary>
    public class Crc32
    {
        private readonly uint[] _table = new uint[256];

        public Crc32()
        {
            for (uint i = 0; i < 256; i++)
            {
                uint entry = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    entry = (entry & 1) != 0 ? (entry >> 1) ^ 0xEDB88320 : entry >> 1;
                }
                _table[i] = entry;
            }
        }

        /// <summary>The checksum of the bytes from offset to the end, least significant byte first.</summary>
        public byte[] ComputeChecksumBytes(byte[] bytes, int offset)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < bytes.Length; i++)
            {
                crc = (crc >> 8) ^ _table[(crc ^ bytes[i]) & 0xFF];
            }
            return BitConverter.GetBytes(~crc);
        }
    }
}
