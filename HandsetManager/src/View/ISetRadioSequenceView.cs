/*
 * View contract for setting a radio sequence, linked to its own view model.
 */
using Talrelia.SystemManager.HandsetManager.ViewModel;

namespace Talrelia.SystemManager.HandsetManager.View
{
    public interface ISetRadioSequenceView
    {
        ISetRadioSequenceViewModel ViewModel { get; set; }
    }
}
