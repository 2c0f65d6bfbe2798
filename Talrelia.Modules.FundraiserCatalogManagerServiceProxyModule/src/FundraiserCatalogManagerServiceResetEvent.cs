/*
 * Prism event carrying the item list sent by the service when the catalog resets.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System.Collections.Generic;
using Talrelia.Data;

namespace Talrelia.Modules
{
    public class FundraiserCatalogManagerServiceResetEvent : CompositePresentationEvent<List<FundraiserItem>>
    {

    }
}
