/*
 * Prism aggregator event that publishes a string payload through the event aggregator.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class MeetingMgrNextButtonPressedEvent : CompositePresentationEvent<string>
    {
        
    }
}
