/*
 * Prism aggregator event whose subscribers receive a MeetingInfo payload when it is published.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class MeetingListItemCheckedEvent : CompositePresentationEvent<MeetingInfo>
    {
        
    }
}
