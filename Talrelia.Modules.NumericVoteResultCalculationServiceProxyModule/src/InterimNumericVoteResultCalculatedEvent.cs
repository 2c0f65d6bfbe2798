/*
 * Declares the aggregator event that carries response summaries while a numeric vote result is
 * still interim.
 */
using System.Collections.Generic;
using Talrelia.Data;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
	public class InterimNumericVoteResultCalculatedEvent : CompositePresentationEvent<List<ResponseSummary>>
	{
	}
}
