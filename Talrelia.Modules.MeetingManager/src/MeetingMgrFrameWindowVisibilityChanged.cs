/*
 * Prism aggregator event whose subscribers receive a bool payload when it is published.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class MeetingMgrFrameWindowVisibilityChanged : CompositePresentationEvent<bool>
    {
        
    }
}
