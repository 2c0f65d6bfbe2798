/*
 * Sets up the Unity-based composite application for this plugin. It registers the shell and hub
 * connection types, adds region adapters for Menu and TabControl, and builds a catalog of five
 * modules loaded from DLLs beside this plugin's own assembly. The base bootstrapper calls these
 * overrides, and CreateShell stores the resolved shell in Shell so the host can embed it. Dispose
 * releases the Unity container.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using HubConnectionManager;
using Talrelia.CALExtensions;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.Unity;

namespace ConnectorSystemManagerPlugin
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
            // Registering a type to itself with no lifetime manager means Unity builds a new
            // instance on every Resolve.
            Container.RegisterType<Shell, Shell>();
            Container.RegisterType<HubConnection, HubConnection>();
            // The base call comes after the custom registrations, so its own default registrations
            // are added last.
            base.ConfigureContainer();
        }

        #region Region Adapter custumizations

        protected override RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            RegionAdapterMappings mappings = base.ConfigureRegionAdapterMappings();
            // Resolving the adapters through the container injects their dependencies. With these
            // mappings, Menu and TabControl elements can host regions that modules fill.
            mappings.RegisterMapping(typeof (Menu), Container.Resolve<MenuRegionAdapter>());
            mappings.RegisterMapping(typeof (TabControl), Container.Resolve<TabRegionAdapter>());
            return mappings;
        }

        #endregion

        protected override IModuleCatalog GetModuleCatalog()
        {
            var catalog = new ModuleCatalog();

            // Each entry names the module type as "type, assembly" and points Ref at its DLL. The
            // third argument lists modules that must initialize first, which gives the chain
            // HandsetManager, then AudioTabPanelDock, then ScreenManager. AudioManager and
            // MicrophoneManager state no dependency.
            catalog.AddModule(new ModuleInfo("HandsetManager", "Talrelia.SystemManager.HandsetManager.HandsetManagerModule, HandsetManager")
                                  {Ref = GetFileAbsoluteUri("HandsetManager.dll")});
            catalog.AddModule(new ModuleInfo("AudioManager", "Talrelia.SystemManager.AudioManager.AudioManagerModule, AudioManager")
                                  {Ref = GetFileAbsoluteUri("AudioManager.dll")});
            catalog.AddModule(new ModuleInfo("MicrophoneManager", "MicrophoneManager.MicrophoneManagerModule, MicrophoneManager")
                                  {Ref = GetFileAbsoluteUri("MicrophoneManager.dll")});
            catalog.AddModule(new ModuleInfo("AudioTabPanelDock", "AudioTabPanelDock.AudioTabPanelDockModule, AudioTabPanelDock", new []{"HandsetManager"})
                                  {Ref = GetFileAbsoluteUri("AudioTabPanelDock.dll")});
            catalog.AddModule(new ModuleInfo("ScreenManager", "ScreenManager.ScreenManagerModule, ScreenManager", new[] { "AudioTabPanelDock" })
                                  { Ref = GetFileAbsoluteUri("ScreenManager.dll") });

            return catalog;
        }

        static string GetFileAbsoluteUri(string filename)
        {
            // Builds a file URI for a DLL in the folder holding this plugin's assembly, taken from
            // its CodeBase, rather than the process's working folder.
            var u = new UriBuilder();
            u.Host = string.Empty;
            u.Scheme = Uri.UriSchemeFile;
            string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            u.Path = path + "/" + filename;
            Uri uri = u.Uri;
            return uri.ToString();
        }

        #region SM integration overrides

        protected override DependencyObject CreateShell()
        {
            // Kept in the Shell property as well as returned, so code outside the bootstrapper can
            // reach the created view.
            Shell = Container.Resolve<Shell>();
            return Shell;
        }

        protected override void InitializeModules()
        {
            // Adds nothing to the base module initialization.
            base.InitializeModules();
        }

        #endregion
    }
}
