/*
 * Unity bootstrapper for the Click add-in. It registers the shell and the hub connection, lists
 * the two modules to load from DLLs next to this assembly, and resolves the shell as the root
 * element, which Plugin hands out as the add-in UI. Disposing it disposes the container.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using HubConnectionManager;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.Unity;

namespace ClickSystemManagerPlugin
{
    internal class Bootstrapper : UnityBootstrapper, IDisposable
    {
        public UserControl Shell { get; set; }

        public void Dispose()
        {
            Container.Dispose();
        }

        protected override void ConfigureContainer()
        {
            Container.RegisterType<Shell, Shell>();
            // Without a lifetime manager, Unity builds a new HubConnection on each Resolve.
            Container.RegisterType<HubConnection, HubConnection>();
            base.ConfigureContainer();
        }

        protected override IModuleCatalog GetModuleCatalog()
        {
            var catalog = new ModuleCatalog();
            catalog.AddModule(new ModuleInfo("LicensedReceivers", "LicensedReceivers.LicensedReceiversModule, LicensedReceivers")
                                  { Ref = GetFileAbsoluteUri("LicensedReceivers.dll") });
            catalog.AddModule(new ModuleInfo("ClickStatusManager", "ClickStatusManager.ClickStatusManagerModule, ClickStatusManager")
                                  { Ref = GetFileAbsoluteUri("ClickStatusManager.dll") });
            return catalog;
        }

        static string GetFileAbsoluteUri(string filename)
        {
            // The folder of this assembly's file, not the process's current directory, so the
            // module DLLs are found next to the add-in.
            string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            return new UriBuilder { Host = string.Empty, Scheme = Uri.UriSchemeFile, Path = path + "/" + filename }.Uri.ToString();
        }

        protected override DependencyObject CreateShell()
        {
            Shell = Container.Resolve<Shell>();
            return Shell;
        }
    }
}
