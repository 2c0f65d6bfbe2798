/*
 * Registers the screen manager view and view model with the Unity container, builds the view model
 * right away and places its view in the region named TabbedRegion. The view model is a container
 * singleton, so the instance resolved here is the one whose View the region factory returns.
 */
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using ScreenManager.View;
using ScreenManager.ViewModel;

namespace ScreenManager
{
    public class ScreenManagerModule : IModule
    {
        // Reference this to bring the Talrelia.Xaml dll into the WPF library
        private Talrelia.Xaml.Properties.Resources _dummyRef;
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public ScreenManagerModule(IUnityContainer container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;
        }

        #region IModule Members
        public void Initialize()
        {
            // This must be registered before the view model is resolved, because the view model
            // constructor takes an IScreenManagerView.
            _container.RegisterType<IScreenManagerView, ScreenManagerView>();
            _container.RegisterType<IScreenManagerViewModel, ScreenManagerViewModel>(new ContainerControlledLifetimeManager());

            // Force creation of view model
            IScreenManagerViewModel vm = _container.Resolve<IScreenManagerViewModel>();
            _regionManager.RegisterViewWithRegion("TabbedRegion", () => vm.View);
        }

        #endregion
    }
}
