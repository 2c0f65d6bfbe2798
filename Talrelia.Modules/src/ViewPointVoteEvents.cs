/*
 * Declares the Prism events, each with its payload type, that the numeric and text vote proxies
 * publish from service callbacks and that the hub endpoint list raises. Events whose callback has
 * more than one value carry a small payload class. The others carry the action id, the action or
 * the status directly.
 */
using System.Collections.Generic;
using Talrelia.Data;
using Talrelia.Services;
using SubscriptionServices;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    // Events of the numeric and text vote services and of the hub list, as the ViewPoint adapters subscribe to them

    public class HubEndpointListChangedEvent : CompositePresentationEvent<List<SubscriptionEndpoint>>
    {
    }

    /// <summary>
    /// Published from each service status callback of the numeric service.
    /// </summary>
    public class NumericVoteActionServiceEnabledChangedEvent : CompositePresentationEvent<NumericVoteActionServiceStatus>
    {
    }

    public class NumericVoteStartedEvent : CompositePresentationEvent<VoteAction>
    {
    }

    /// <summary>
    /// The payload is the id of the stopped action.
    /// </summary>
    public class NumericVoteStoppedEvent : CompositePresentationEvent<int>
    {
    }

    public class NumericVoteCancelledEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// Pairs the failed action's id with the reason the service gave.
    /// </summary>
    public class NumericVoteFailedEventPayload
    {
        public int ActionId { get; set; }
        public NumericVoteFailedReason Reason { get; set; }
    }

    public class NumericVoteFailedEvent : CompositePresentationEvent<NumericVoteFailedEventPayload>
    {
    }

    /// <summary>
    /// Uses public fields rather than properties, and names its id ActionID, unlike the failure
    /// payload's ActionId.
    /// </summary>
    public class NumericVoteResponseReceivedPayload
    {
        public int ActionID;
        public List<VoteResponse> Responses;
    }

    public class NumericVoteResponseReceivedEvent : CompositePresentationEvent<NumericVoteResponseReceivedPayload>
    {
    }

    public class TextVoteStartedEvent : CompositePresentationEvent<VoteAction>
    {
    }

    public class TextVoteStoppedEvent : CompositePresentationEvent<int>
    {
    }

    public class TextVoteCancelledEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// Carries only the action id, because the text service's failure callback gives no reason.
    /// </summary>
    public class TextVoteFailedEvent : CompositePresentationEvent<int>
    {
    }

    public class TextVoteResponseReceivedPayload
    {
        public int ActionID;
        public List<VoteResponse> Responses;
    }

    public class TextVoteResponseReceivedEvent : CompositePresentationEvent<TextVoteResponseReceivedPayload>
    {
    }
}
