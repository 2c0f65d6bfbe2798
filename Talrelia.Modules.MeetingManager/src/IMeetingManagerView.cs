/*
 * Pairs the main meeting manager view with its view model through a settable property.
 */
namespace Talrelia.Modules
{
    public interface IMeetingManagerView
    {
        IMeetingManagerViewModel ViewModel { get; set; }
    }
}
