/*
 * View model for setting a network ID, exposing its paired view as read-only.
 */
using Talrelia.SystemManager.HandsetManager.View;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    public interface ISetNetworkIDViewModel
    {
        ISetNetworkIDView View { get; }
    }
}
