using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Xunit;

// The tests share the subscription services' known types and the hub's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemManager.Tests
{
    internal static class Loopback
    {
        /// <summary>Every event type the tests receive: the subscription contracts read them once, at the first event.</summary>
        public static void RegisterKnownTypes()
        {
            APIInterfaces.KnownTypesRegistration.RegisterTypes();
            ClickManagementAPI.ClickManagementService.RegisterKnownTypes();
            ConnectorManagementAPI.ConnectorManagementService.RegisterKnownTypes();
            AudioAPI.AudioService.RegisterKnownTypes();
            ConnectorScreenManagementAPI.ConnectorScreenManagementTypes.RegisterKnownTypes();
        }

        /// <summary>A net.tcp base address on 127.0.0.1 with a free port, ending in '/' as hub addresses do.</summary>
        public static string FreeAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "net.tcp://127.0.0.1:" + port + "/";
        }

        /// <summary>Runs this thread's dispatcher, where the view models handle their events, until the condition holds.</summary>
        public static void PumpUntil(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < deadline)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }
    }
}
