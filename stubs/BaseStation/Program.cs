// Stand-in for the keypad radio base station (a device): runs one alone. Usage: BaseStation.exe <port> [serial hex]
using System;
using System.Globalization;

namespace BaseStation
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            int serial = args.Length > 1 ? int.Parse(args[1], NumberStyles.HexNumber) : 0x001000;
            using (KeypadBaseStation station = new KeypadBaseStation(port, serial, 3, 10, "Base " + serial.ToString("X6")))
            {
                Console.WriteLine("Base station {0:X6} on 127.0.0.1:{1}; Enter stops it.", serial, station.Port);
                Console.ReadLine();
            }
        }
    }
}
