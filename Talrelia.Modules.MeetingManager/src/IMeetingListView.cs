/*
 * Pairs a meeting list view with its view model through a settable property, so either side can be
 * attached later.
 */
namespace Talrelia.Modules
{
    public interface IMeetingListView
    {
        IMeetingListViewModel ViewModel { get; set; }
    }
}
