/*
 * View contract for reindexing handsets, linked to its own reindex view model.
 */
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    public interface IReindexHandsetsView
    {
        IReindexHandsetsViewModel ViewModel { get; set; }
    }
}
