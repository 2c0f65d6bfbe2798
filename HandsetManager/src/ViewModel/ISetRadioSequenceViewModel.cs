/*
 * View model for setting a radio sequence, exposing its paired view as read-only.
 */
using Talrelia.SystemManager.HandsetManager.View;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    public interface ISetRadioSequenceViewModel
    {
        ISetRadioSequenceView View { get; }
    }
}
