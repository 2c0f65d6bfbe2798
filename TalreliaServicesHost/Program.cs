/*
 * Reads BaseAddress and HubEndpoints from the app settings, hosts the services at that address,
 * starts the hub connection in the background, and blocks until Ctrl+C.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;

namespace TalreliaServicesHost
{
    class Program
    {
        static void Main()
        {
            string baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            using (var services = new ServicesHost(baseAddress))
            {
                services.ConnectToHubs(ConfigurationManager.AppSettings["HubEndpoints"].Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList());
                var stop = new ManualResetEvent(false);
                // Cancelling the event keeps the process alive, so Main returns through the using
                // block and the services are disposed.
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("Talrelia services at " + baseAddress + " (Ctrl+C stops)");
                stop.WaitOne();
            }
        }
    }
}
