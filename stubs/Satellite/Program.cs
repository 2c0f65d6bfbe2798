// Stand-in for a Connector satellite: runs one on 127.0.0.1 until Enter is pressed.
using System;
using System.Collections.Generic;

namespace Satellite
{
    class Program
    {
        static void Main(string[] args)
        {
            var basestations = new List<uint>();
            for (int i = 2; i < args.Length; i++) basestations.Add(Convert.ToUInt32(args[i], 16));
            using (var satellite = new ConnectorSatellite(int.Parse(args[0]), args.Length > 1 ? args[1] : "Satellite", basestations))
            {
                Console.WriteLine("Satellite at " + ConnectorSatellite.Address(int.Parse(args[0])) + ", data port " + satellite.DataPort);
                Console.ReadLine();
            }
        }
    }
}
