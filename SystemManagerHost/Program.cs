using System;
using System.AddIn.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using SystemManager.AddIn.HostView;

namespace SystemManagerHost
{
    // Does the System Manager's part: finds the Connectors add-in in the pipeline, activates it and shows its UI.
    // Arguments: the hub address (ending in "/"), then optionally the pipeline root.
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:8000/";
            string root = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pipeline");

            AddInStore.Update(root);
            AddInToken token = AddInStore.FindAddIns(typeof(ISystemManagerHostView), root).First(t => t.Name == "Connectors");
            var addIn = token.Activate<ISystemManagerHostView>(AddInSecurityLevel.FullTrust);

            addIn.Initialize();
            addIn.SetEndpointAddress(address);

            double width, height;
            bool controlResizes;
            addIn.GetSizeHint(out width, out height, out controlResizes);
            var window = new Window
            {
                Title = token.Name,
                Width = width,
                Height = height,
                ResizeMode = controlResizes ? ResizeMode.CanResize : ResizeMode.NoResize,
                Content = addIn.GetAddInUI()
            };
            new Application().Run(window);
            ((IDisposable)addIn).Dispose();
        }
    }
}
