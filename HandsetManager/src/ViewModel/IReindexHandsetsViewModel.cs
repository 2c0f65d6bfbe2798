/*
 * View model for reindexing handsets, exposing its paired view as read-only.
 */
using Talrelia.SystemManager.HandsetManager.View;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    public interface IReindexHandsetsViewModel
    {
        IReindexHandsetsView View { get; }
    }
}
