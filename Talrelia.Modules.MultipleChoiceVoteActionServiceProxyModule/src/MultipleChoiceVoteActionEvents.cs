/*
 * Declares the composite events and payload classes that carry multiple-choice vote service
 * notifications through the event aggregator.
 */
using System.Collections.Generic;
using Talrelia.Data;
using Talrelia.Modules;
using Talrelia.Services;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
	public class MultipleChoiceVoteActionNameUpdatedEvent : CompositePresentationEvent<string>
	{
	}
	
	public class MultipleChoiceVoteActionServiceEnabledChangedEvent : CompositePresentationEvent<MultipleChoiceVoteActionServiceStatus>
	{
	}

	/// <summary>
	/// Payload is the id of the cancelled vote action, passed on unchanged from the service
	/// callback.
	/// </summary>
	public class MultipleChoiceVoteCancelledEvent : CompositePresentationEvent<int>
	{
	}

	/// <summary>
	/// Groups the action id with the failure reason, because a composite event carries only one
	/// payload object.
	/// </summary>
	public class MultipleChoiceVoteFailedEventPayload
	{
		public int ActionId { get; set; }
		public MultipleChoiceVoteFailedReason Reason { get; set; }
	}
	
	public class MultipleChoiceVoteFailedEvent : CompositePresentationEvent<MultipleChoiceVoteFailedEventPayload>
	{
	}

	public class MultipleChoiceVoteQuestionStatusChangedEvent : CompositePresentationEvent<MultipleChoiceVoteQuestionStatusFlags>
	{
	}

	public class MultipleChoiceVoteQuestionSubmittedEvent : CompositePresentationEvent<Question>
	{
	}

	public class MultipleChoiceVoteResponseReceivedEvent : CompositePresentationEvent<MultipleChoiceVoteResponseReceivedPayload>
	{
	}

	/// <summary>
	/// Holds public fields rather than properties; ActionID ties the response list to the vote
	/// action it came from.
	/// </summary>
	public class MultipleChoiceVoteResponseReceivedPayload
	{
		public int ActionID;
		public List<VoteResponse> Responses;
	}

	public class MultipleChoiceVoteStartedEvent : CompositePresentationEvent<VoteAction>
	{
	}
	
	/// <summary>
	/// Payload is the id of the stopped vote action.
	/// </summary>
	public class MultipleChoiceVoteStoppedEvent : CompositePresentationEvent<int>
	{
	}
}
