/*
 * Prism aggregator event; the summary view model publishes it with an empty string.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class MeetingMgrBackButtonPressedEvent : CompositePresentationEvent<string>
    {
        
    }
}
