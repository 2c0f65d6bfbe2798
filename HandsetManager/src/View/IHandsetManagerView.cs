/*
 * View contract holding a settable reference to the handset manager view model.
 */
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    public interface IHandsetManagerView
    {
        IHandsetManagerViewModel ViewModel { get; set; }
    }
}
