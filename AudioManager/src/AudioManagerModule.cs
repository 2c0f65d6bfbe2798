/*
 * Registers the audio manager view and view model with the Unity container when the module
 * initializes. It then resolves the view model at once, so that object's constructor runs here,
 * and hands its view to the "TopDock" region.
 */
using Talrelia.SystemManager.AudioManager.View;
using Talrelia.SystemManager.AudioManager.ViewModel;
using Talrelia.Xaml;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace Talrelia.SystemManager.AudioManager
{
	public class AudioManagerModule : IModule
    {
        private Talrelia.Xaml.Properties.Resources _dummyRef;
		private readonly IUnityContainer _container;
		private readonly IRegionManager _regionManager;

		public AudioManagerModule(IUnityContainer container, IRegionManager regionManager)
		{
			_container = container;
			_regionManager = regionManager;
		}

		public void Initialize()
		{
			_container.RegisterType<IAudioManagerView, AudioManagerView>();
		    // The container-controlled lifetime makes every resolve of this interface return the
		    // same view model instance.
		    _container.RegisterType<IAudioManagerViewModel, AudioManagerViewModel>(new ContainerControlledLifetimeManager());

		    var vm = _container.Resolve<IAudioManagerViewModel>();

		    _regionManager.RegisterViewWithRegion("TopDock", () => vm.View);
		}
	}
}
