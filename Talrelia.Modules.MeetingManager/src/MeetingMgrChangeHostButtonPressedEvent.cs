/*
 * Prism aggregator event that delivers a string payload to each subscriber.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class MeetingMgrChangeHostButtonPressedEvent : CompositePresentationEvent<string>
    {
        
    }
}
