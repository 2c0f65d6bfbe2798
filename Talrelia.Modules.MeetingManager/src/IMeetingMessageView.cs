/*
 * Pairs a meeting message view with its view model through a settable property.
 */
namespace Talrelia.Modules
{

    public interface IMeetingMessageView
    {
        IMeetingMessageViewModel ViewModel { get; set; }
    }
}
