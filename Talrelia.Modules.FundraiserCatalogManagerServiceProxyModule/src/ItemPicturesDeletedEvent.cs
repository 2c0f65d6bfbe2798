/*
 * Prism event whose payload is the item pictures the service reports as deleted.
 */
using System.Collections.Generic;
using Microsoft.Practices.Composite.Presentation.Events;
using Talrelia.Data;
namespace Talrelia.Modules
{
    public class ItemPicturesDeletedEvent : CompositePresentationEvent<List<ItemPicture>>
    {
    }
}
