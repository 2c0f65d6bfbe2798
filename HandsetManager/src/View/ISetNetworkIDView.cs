/*
 * View contract for setting a network ID, linked to its own view model.
 */
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    public interface ISetNetworkIDView
    {
        ISetNetworkIDViewModel ViewModel { get; set; }
    }
}
