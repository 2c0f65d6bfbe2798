/*
 * Lets a view expose the view model it is bound to.
 */
using MicrophoneManager.ViewModel;

namespace MicrophoneManager.View
{    
    public interface IMicrophoneManagerView
    {
        IMicrophoneManagerViewModel ViewModel { get; set; }
    }
}
