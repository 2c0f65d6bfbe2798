// Stand-in for Prism v2 CAL (Composite Application Library): the Unity bootstrapper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Composite.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; private set; }

        public void Run()
        {
            Container = new UnityContainer();
            ConfigureContainer();
            ConfigureRegionAdapterMappings();
            DependencyObject shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
            }
            InitializeModules();
        }

        /// <summary>
        /// This stub registers only these four types, while Prism's bootstrapper also registers its
        /// logger, service locator, module manager and region view registry.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<IModuleCatalog>(GetModuleCatalog());
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<RegionAdapterMappings>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
        }

        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            var mappings = Container.Resolve<RegionAdapterMappings>();
            mappings.RegisterMapping(typeof(ContentControl), new ContentControlRegionAdapter());
            mappings.RegisterMapping(typeof(ItemsControl), new ItemsControlRegionAdapter());
            return mappings;
        }

        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected abstract DependencyObject CreateShell();

        // Creates each module through the container and initializes it, every module after those it depends on.
        protected virtual void InitializeModules()
        {
            var pending = Container.Resolve<IModuleCatalog>().Modules.ToList();
            var done = new HashSet<string>();
            while (pending.Count > 0)
            {
                // Prism reports a dependency cycle or an unknown dependency through its own
                // modularity exceptions when it checks the catalog; here both end in one
                // InvalidOperationException naming the modules left.
                ModuleInfo next = pending.FirstOrDefault(m => m.DependsOn.All(done.Contains));
                if (next == null)
                    throw new InvalidOperationException("Module dependencies cannot be met: " + string.Join(", ", pending.Select(m => m.ModuleName)));

                Type type;
                if (string.IsNullOrEmpty(next.Ref))
                    type = Type.GetType(next.ModuleType, true);
                else
                    type = Assembly.LoadFrom(new Uri(next.Ref).LocalPath).GetType(next.ModuleType.Split(',')[0].Trim(), true);
                ((IModule)Container.Resolve(type)).Initialize();

                done.Add(next.ModuleName);
                pending.Remove(next);
            }
        }
    }

    public static class UnityContainerHelper
    {
        public static bool IsTypeRegistered(this IUnityContainer container, Type type)
        {
            return container.IsRegistered(type);
        }
    }
}
