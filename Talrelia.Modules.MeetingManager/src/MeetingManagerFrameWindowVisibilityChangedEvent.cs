/*
 * Prism aggregator event with an untyped payload; the summary view model publishes null.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class MeetingManagerFrameWindowVisibilityChangedEvent : CompositePresentationEvent<object>
    {
    }
}
