/*
 * Loads the licensing assembly, starts a Hub from the BaseAddress and BaseStationAddress app
 * settings, and runs until Ctrl+C, disposing the hub on the way out.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Threading;

namespace Talrelia.TalreliaHub
{
    class Program
    {
        static void Main()
        {
            // The licence checks look for the dongle library among the loaded assemblies
            Assembly.Load("DongleLicensing");

            string baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            using (new Hub(baseAddress, ConfigurationManager.AppSettings["BaseStationAddress"]))
            {
                var stop = new ManualResetEvent(false);
                // Cancelling the event keeps the process alive, so the using block still disposes
                // the hub.
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("Talrelia hub " + ProductVersion.TalreliaHub + " at " + baseAddress + " (Ctrl+C stops)");
                stop.WaitOne();
            }
        }
    }
}
