using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SystemManager.AddIn.HostView;

namespace SystemManagerHost
{
    // Does the System Manager's part: finds the Connectors and Click add-ins in the pipeline, activates each and shows its UI in a tab.
    // Arguments: the hub address (ending in "/"; the README's hub is the default), then optionally the pipeline root.
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:8731/TalreliaHub/";
            string root = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pipeline");

            AddInStore.Update(root);
            var tabs = new TabControl();
            var window = new Window { Title = "System Manager", Content = tabs };
            var addIns = new List<ISystemManagerHostView>();
            foreach (string name in new[] { "Connectors", "Click" })
            {
                AddInToken token = AddInStore.FindAddIns(typeof(ISystemManagerHostView), root).First(t => t.Name == name);
                var addIn = token.Activate<ISystemManagerHostView>(AddInSecurityLevel.FullTrust);
                addIns.Add(addIn);

                addIn.Initialize();
                addIn.SetEndpointAddress(address);

                double width, height;
                bool controlResizes;
                addIn.GetSizeHint(out width, out height, out controlResizes);
                window.Width = Math.Max(window.Width > 0 ? window.Width : 0, width);
                window.Height = Math.Max(window.Height > 0 ? window.Height : 0, height);
                tabs.Items.Add(new TabItem { Header = token.Name, Content = addIn.GetAddInUI() });
            }
            new Application().Run(window);
            foreach (ISystemManagerHostView addIn in addIns)
                ((IDisposable)addIn).Dispose();
        }
    }
}
