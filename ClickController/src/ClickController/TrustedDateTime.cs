/*
 * Asks NTP servers in turn over UDP and returns the first non-zero transmit time as a UTC
 * DateTime. If every server fails, the result is default(DateTime), i.e. DateTime.MinValue, which
 * callers must check for.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ClickController
{
    public class TrustedDateTime
    {
        public static DateTime GetCurrentDateTimeFromNtpServer()
        {
            DateTime result = new DateTime();

            // The order matters: the second server is asked only if the first throws or returns
            // zero.
            List<String> ntpServers = new List<string>();
            ntpServers.Add("pool.ntp.org");
            ntpServers.Add("time.windows.com");

            //NTP message size (RFC 2030)
            byte[] ntpData = new byte[48];

            //Setting the Leap Indicator, Version Number and Mode values //
            ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

            foreach (String ntpServer in ntpServers)
            {
                try
                {
                    IPAddress[] addressList = Dns.GetHostEntry(ntpServer).AddressList;
                    // Only the first resolved address is used, on port 123 over an IPv4 socket.
                    IPEndPoint ipEndPoint = new IPEndPoint(addressList[0], 123);

                    //Connect the Server//
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    socket.Connect(ipEndPoint);

                    //Set Receive Time Out as 1000 milliseconds.
                    socket.ReceiveTimeout = 1000;
                    // The reply overwrites the request buffer. A receive that outlasts the 1000 ms
                    // timeout throws and is swallowed, so the loop moves to the next server.
                    socket.Send(ntpData);
                    socket.Receive(ntpData);
                    socket.Close();

                    //Offset to get to the Transmit Timestamp (T3) field
                    //The time at which the reply departed the server for the client, in 64-bit timestamp format.
                    ulong intPart = (UInt64)BitConverter.ToUInt32(ntpData, 40);
                    // Bytes 40–43 hold whole seconds and 44–47 the fraction. The field is
                    // big-endian on the wire but BitConverter reads in machine order, hence the
                    // swaps below.
                    ulong fractPart = (UInt64)BitConverter.ToUInt32(ntpData, 44);

                    //Swap Endianness.  (Little-Endian to Big-Endian and Vice Versa)

                    var milliseconds = ((ulong)SwapEndianness(fractPart) * 1000) / 0x100000000UL;

                    // Seconds become milliseconds before the fraction is added; 3,900,000,000 s
                    // plus that fraction gives 3,900,000,000,500 ms.
                    var valueMs = ((ulong)SwapEndianness(intPart) * 1000) + milliseconds;

                    if (valueMs > 0)
                    {
                        //**UTC** time//
                        result = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)valueMs);
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Reverses the four bytes of the low 32 bits, e.g. 0x11223344 becomes 0x44332211; higher
        /// bits are dropped.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) + ((x & 0x0000ff00) << 8) + ((x & 0x00ff0000) >> 8) + ((x & 0xff000000) >> 24));
        }
    }
}
