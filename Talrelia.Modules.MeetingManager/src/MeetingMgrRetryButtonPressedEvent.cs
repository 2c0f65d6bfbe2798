/*
 * Prism aggregator event that hands a string payload to every subscriber.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class MeetingMgrRetryButtonPressedEvent : CompositePresentationEvent<string>
    {
        
    }
}
