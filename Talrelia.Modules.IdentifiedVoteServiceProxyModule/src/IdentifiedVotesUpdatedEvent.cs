/*
 * Event that publishes the identified vote list received from the service's update callback.
 */
using System.Collections.Generic;

using Talrelia.Services;

using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class IdentifiedVotesUpdatedEvent : CompositePresentationEvent<List<IdentifiedVote>>
    {
    }
}
