/*
 * Base-station list view that shares the manager view model and can clear its selection.
 */
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    public interface IBaseStationsView
    {
        IHandsetManagerViewModel ViewModel { get; set; }
        void DeselectAll();
    }
}
