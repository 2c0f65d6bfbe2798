/*
 * Holds the summary panel's visibility and title, plus a write-only server name.
 */
namespace Talrelia.Modules
{
    public interface IMeetingSummaryViewModel
    {
        IMeetingSummaryView View { get; }

        bool IsShowingSummary { get; set; }

        string Title { get; set; }

        string ServerName { set; }
    }
}
