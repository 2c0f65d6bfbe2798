/*
 * Prism module that registers the licensing view and view model types in the Unity container and
 * shows the view in "LicensingRegion". Initialize builds one view and binds it to the container's
 * single LicensedReceiversViewModel.
 */
using Talrelia.Xaml;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace LicensedReceivers
{
    public class LicensedReceiversModule : IModule
    {
        public LicensedReceiversModule(IUnityContainer container, IRegionManager regionManager)
        {
            _container            = container;
            _regionManager        = regionManager;
        }

        #region IModule Members

        public void Initialize()
        {
            _container.RegisterType<LicencedReceiversView, LicencedReceiversView>();
            // Container-controlled lifetime makes every resolve of this view model return the same
            // instance, including when it is injected into an AddLicenseKeyViewModel built by the
            // container.
            _container.RegisterType<LicensedReceiversViewModel>(new ContainerControlledLifetimeManager());
            _container.RegisterType<AddLicenseKeyViewModel>();


            // Resolved first so this shared instance can become the view's DataContext.
            var viewmodel = _container.Resolve<LicensedReceiversViewModel>();
            LicencedReceiversView view = _container.Resolve<LicencedReceiversView>();

            view.DataContext = viewmodel;


            // The lambda returns the view already built above, so the region always gets this
            // bound instance.
            _regionManager.RegisterViewWithRegion("LicensingRegion", () => view);
        }

        #endregion

        #region Private Fields

        Talrelia.Xaml.Properties.Resources _dummyRef;

        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        #endregion
    }
}
