using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;

namespace AudioTabPanelDock
{
    // Puts into the shell the view that holds the regions the other modules fill.
    public class AudioTabPanelDockModule : IModule
    {
        private readonly IRegionManager _regionManager;

        public AudioTabPanelDockModule(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            _regionManager.RegisterViewWithRegion("MainRegion", () => new AudioTabPanelDockView());
        }
    }
}
