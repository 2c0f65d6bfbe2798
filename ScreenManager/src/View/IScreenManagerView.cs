/*
 * Contract a view model uses to attach itself to the screen manager view.
 */
namespace ScreenManager.View
{
    public interface IScreenManagerView
    {
        ViewModel.IScreenManagerViewModel ViewModel { get; set; }
    }
}
