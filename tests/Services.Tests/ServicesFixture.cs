using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel.Configuration;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using BaseStation;
using Programs;

namespace Services.Tests
{
    /// <summary>
    /// As the README starts them, each in a process of its own on free ports: the hub (on the stand-in base station, licensed by test
    /// code in LicensedHub) and the services program (the stand-ins and the services at one address). The base station, a device,
    /// runs here and sends the keypads' votes.
    /// </summary>
    public class ServicesFixture : IDisposable
    {
        public readonly KeypadBaseStation Station = new KeypadBaseStation(0, 0x123456, 3, 10, "Hall");
        public readonly string HubAddress = "net.tcp://127.0.0.1:" + ProgramProcess.FreePort() + "/TalreliaHub/";
        /// <summary>The server name the client and ViewPoint are given: net.tcp://Server/&lt;Name&gt;Service</summary>
        public readonly string Server = "localhost:" + ProgramProcess.FreePort();
        public ProgramProcess Hub;
        public readonly ProgramProcess Services;

        public ServicesFixture()
        {
            // Mono looks a configured contract up by name through the loaded assemblies, in load order, and fails at one whose types need
            // WPF (the meeting manager's): the contracts come first
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*Contract*.dll"))
            {
                Assembly.LoadFrom(file);
            }
            // the configuration's client endpoints point at the one address
            foreach (ChannelEndpointElement endpoint in ((ClientSection)ConfigurationManager.GetSection("system.serviceModel/client")).Endpoints)
            {
                endpoint.Address = new Uri("net.tcp://" + Server + endpoint.Address.AbsolutePath);
            }
            try
            {
                StartHub();
                Services = new ProgramProcess("stubs/TalreliaServices/bin/Debug/TalreliaServicesStandIn.exe",
                    new Dictionary<string, string> { { "BaseAddress", "net.tcp://" + Server }, { "HubEndpoints", HubAddress } });
                Services.WaitFor("Talrelia services at");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Starts the hub's program at its address, on the base station, and waits until it is ready.</summary>
        public void StartHub()
        {
            Hub = new ProgramProcess("tests/LicensedHub/bin/Debug/LicensedHub.exe", null, HubAddress, "127.0.0.1:" + Station.Port);
            Hub.WaitFor("ready");
        }

        /// <summary>Runs the test thread's dispatcher, which the modules relay their callbacks on, while the work runs on another thread.</summary>
        public static void Pump(Action work)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            var frame = new DispatcherFrame();
            Task task = Task.Run(work);
            task.ContinueWith(t => dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false)));
            Dispatcher.PushFrame(frame);
            task.GetAwaiter().GetResult();
        }

        /// <summary>Waits up to 20 seconds (or those given) for a condition.</summary>
        public static void Until(Func<bool> done, int seconds = 20, [CallerLineNumber] int line = 0)
        {
            for (int i = 0; !done(); i++)
            {
                if (i == seconds * 20) throw new TimeoutException("waited at line " + line);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Services?.Dispose();
            Hub?.Dispose();
            Station.Dispose();
        }
    }
}
