// Stand-in program: hosts the in-memory stand-ins of the servers the repo holds only as contracts and proxies.
using System;
using System.Configuration;
using System.Threading;

namespace TalreliaServicesStandIn
{
    class Program
    {
        static void Main()
        {
            string baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            using (new StandInHost(baseAddress))
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("Service stand-ins at " + baseAddress + " (Ctrl+C stops)");
                stop.WaitOne();
            }
        }
    }
}
