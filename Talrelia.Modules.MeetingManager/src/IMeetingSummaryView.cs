/*
 * Pairs a meeting summary view with its view model through a settable property.
 */
namespace Talrelia.Modules
{
    public interface IMeetingSummaryView
    {
        IMeetingSummaryViewModel ViewModel { get; set; }
    }
}
