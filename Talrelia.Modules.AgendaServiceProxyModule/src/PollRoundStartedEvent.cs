/*
 * Aggregator event carrying the id of a poll round that started.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
  public class PollRoundStartedEvent : CompositePresentationEvent<int>
  {
  }
}
