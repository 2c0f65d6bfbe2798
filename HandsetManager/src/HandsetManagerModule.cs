/*
 * Registers the handset manager's views and its view model with the Unity container, then places
 * those views into named regions. Initialize registers each view interface, with two named
 * implementations (simple and advanced) for the handsets and base stations views. It registers the
 * view model as a single shared instance and resolves it once. Each region registration is a
 * lambda that reads its view from that one instance, so every region shows views owned by the same
 * view model. The registrations must come before the Resolve call.
 */
using System.Windows;
using Talrelia.SystemManager.HandsetManager.View;
using Talrelia.SystemManager.HandsetManager.ViewModel;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;


namespace Talrelia.SystemManager.HandsetManager
{
    /// <summary>
    /// Register the Satellite Connection (Handset Manager) module in the Unity container.
    /// </summary>
    public class HandsetManagerModule : IModule
    {
        private Talrelia.Xaml.Properties.Resources _dummyRef;
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public HandsetManagerModule(IUnityContainer container, IRegionManager regionManager)
        {
            this._container = container;
            this._regionManager = regionManager;
        }

        /// <summary>
        /// Initialize the module.
        /// </summary>
        public void Initialize()
        {
            this._container.RegisterType<IHandsetManagerView, HandsetManagerView>();
            this._container.RegisterType<IHandsetsView, HandsetsViewAdvanced>("AdvancedHandsetView");
            this._container.RegisterType<IBaseStationsView, BaseStationsViewSimple>("SimpleBSView");
            this._container.RegisterType<IHandsetsView, HandsetsViewSimple>("SimpleHandsetView");
            this._container.RegisterType<IBaseStationsView, BaseStationsViewAdvanced>("AdvancedBSView");
            this._container.RegisterType<ISatellitesView, SatellitesView>();
            // ContainerControlledLifetimeManager makes the container hand out this same instance
            // on every later Resolve, so the vm below is shared with any other resolver.
            this._container.RegisterType<IHandsetManagerViewModel, HandsetManagerViewModel>(
                new ContainerControlledLifetimeManager());
            // Resolving here builds the singleton once. Every region lambda below captures this
            // variable rather than resolving again.
            IHandsetManagerViewModel vm = this._container.Resolve<IHandsetManagerViewModel>();
            // The region manager calls each lambda when it fills the region, so the view is read
            // from vm at that time, not now.
            this._regionManager.RegisterViewWithRegion("TabbedRegion", () => vm.View);
            this._regionManager.RegisterViewWithRegion("MenuRegion", () => vm.MenuItems);
            // Both the simple and the advanced handsets views go into the same region, and the
            // base stations views below do the same.
            this._regionManager.RegisterViewWithRegion("HandsetsRegion", () => vm.HandsetsViewSimple);
            this._regionManager.RegisterViewWithRegion("HandsetsRegion", () => vm.HandsetsViewAdvanced);
            this._regionManager.RegisterViewWithRegion("BaseStationsRegion", () => vm.BaseStationsViewSimple);
            this._regionManager.RegisterViewWithRegion("BaseStationsRegion", () => vm.BaseStationsViewAdvanced);
            this._regionManager.RegisterViewWithRegion("SatellitesRegion", () => vm.SatellitesView);
        }
    }
}
