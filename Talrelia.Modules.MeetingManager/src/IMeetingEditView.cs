/*
 * Pairs a meeting edit view with its view model through a settable property, so either side can be
 * attached after construction.
 */
namespace Talrelia.Modules
{

    public interface IMeetingEditView
    {
        IMeetingEditViewModel ViewModel { get; set; }
    }
}
