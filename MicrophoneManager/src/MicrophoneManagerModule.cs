/*
 * Plugs the microphone manager into a composite application: Initialize registers the view and
 * view model with the Unity container, resolves the view model once and places its view in the
 * "BottomDock" region. The container and region manager arrive through the constructor, so
 * Initialize can only run after construction.
 */
using System.Diagnostics.CodeAnalysis;
using MicrophoneManager.View;
using MicrophoneManager.ViewModel;
using Talrelia.Xaml.Properties;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace MicrophoneManager
{
    public class MicrophoneManagerModule : IModule
    {
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Need this to compile Resources.dll")]
        // ReSharper disable InconsistentNaming
        private Resources _dummyRef;
        // ReSharper restore InconsistentNaming

        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public MicrophoneManagerModule( IUnityContainer container, IRegionManager regionManager ) 
        {
            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            _container.RegisterType<IMicrophoneManagerView, MicrophoneManagerView>();
            // The view model is a container-held singleton, so every later resolve shares the one
            // instance that owns the service proxy and hub subscription.
            _container.RegisterType<IMicrophoneManagerViewModel, MicrophoneManagerViewModel>( new ContainerControlledLifetimeManager() );
            IMicrophoneManagerView microphoneManagerView = _container.Resolve<IMicrophoneManagerViewModel>().View;
            _regionManager.RegisterViewWithRegion( "BottomDock", () => microphoneManagerView );
        }
    }
}
