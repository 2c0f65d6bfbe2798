/*
 * Describes a list page that is reused for the join, open-existing and delete steps, chosen by
 * MeetingListMode.
 */
using System.Collections.Generic;

namespace Talrelia.Modules
{
    public interface IMeetingListViewModel
    {
        IMeetingListView View { get; }

        MeetingListMode Mode { get; set; }

        bool CanGoBack { get; set; }

        /// <summary>
        /// Holds the meetings the user has ticked, for the chosen action to work on.
        /// </summary>
        List<MeetingInfo> CheckedItems { get; }

        string ServerName { set; }
    }

    public enum MeetingListMode { None, Join, OpenExisting, Delete, Hidden = None };
}
