/*
 * Prism event whose payload is the ids of items the service deactivated.
 */
using System.Collections.Generic;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class ItemsDeactivatedEvent : CompositePresentationEvent<List<int>>
    {
    }
}
