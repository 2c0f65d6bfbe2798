/*
 * Satellites view contract holding a settable reference to the shared manager view model.
 */
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    public interface ISatellitesView
    {
        IHandsetManagerViewModel ViewModel { get; set; }
    }
}
