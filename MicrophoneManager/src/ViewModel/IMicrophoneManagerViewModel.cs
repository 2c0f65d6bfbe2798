/*
 * Lets a view model hand out the view it drives.
 */
using MicrophoneManager.View;

namespace MicrophoneManager.ViewModel
{
    public interface IMicrophoneManagerViewModel
    {
        IMicrophoneManagerView View { get; }
    }
}
