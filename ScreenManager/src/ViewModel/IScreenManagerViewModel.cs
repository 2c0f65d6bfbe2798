/*
 * Contract exposing the view that a screen manager view model drives.
 */
using ScreenManager.View;

namespace ScreenManager.ViewModel
{
    public interface IScreenManagerViewModel
    {
        IScreenManagerView View { get; }
    }
}
