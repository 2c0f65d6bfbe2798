/*
 * Handset list view sharing the manager view model, able to clear its selection and restore
 * default sorting.
 */
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    public interface IHandsetsView
    {
        IHandsetManagerViewModel ViewModel { get; set; }
        void DeselectAll();
        void SetDefaultSort();
    }
}
