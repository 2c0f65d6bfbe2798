/*
 * Aggregator event that carries a vote action together with its new status flags.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class IdentifiedVoteActionStatusChangedEvent : CompositePresentationEvent<IdentifiedVoteActionStatusChangedEventPayload>
    {
    }
}
