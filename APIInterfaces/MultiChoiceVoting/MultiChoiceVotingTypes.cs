/*
 * Contracts for modal multiple-choice votes. A client opens a vote with
 * RequestOpenModalMultiChoiceVote and gets back a result whose Handle names the vote. The hub then
 * sends MultiChoiceResultsEvent batches, each carrying that handle and a sequence number, with one
 * MultiChoiceResults per device. CloseModalMultiChoiceVote ends the vote for a given handle, and
 * MultiChoiceVotingCapabilitiesEvent reports the hub's limits.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using SubscriptionServices;

namespace APIInterfaces.MultiChoiceVoting
{
    [DataContract]
    public class MultiChoiceVotingCapabilitiesEvent : EventBase
    {
        /// <summary>
        /// All three limits are stored as given, with no check between them.
        /// </summary>
        public MultiChoiceVotingCapabilitiesEvent(string hubUid, uint maxChoices, uint maxResponses, uint options) : base(hubUid)
        {
            MaxChoices = maxChoices;
            MaxResponses = maxResponses;
            Options = options;
        }

        [DataMember] public uint MaxChoices { get; private set; }
        [DataMember] public uint MaxResponses { get; private set; }
        [DataMember] public uint Options { get; private set; }
    }

    /// <summary>
    /// Only RankedVote sets a bit, so NoFlags | RankedVote equals RankedVote.
    /// </summary>
    [Flags]
    [DataContract]
    public enum MultiChoiceVotingFlags
    {
        [EnumMember] NoFlags = 0,
        [EnumMember] RankedVote = 1
    }

    /// <summary>
    /// Wraps the close outcome in a class, whereas the numeric vote's close returns a plain bool.
    /// </summary>
    [DataContract]
    public class CloseModalMultiChoiceReturnValue
    {
        [DataMember] public bool IsClosedSuccessfully { get; set; }
    }

    /// <summary>The responses of one device.</summary>
    [DataContract]
    public class MultiChoiceResults
    {
        /// <summary>
        /// Identities is created here, so it is never null after construction; Responses is not,
        /// and stays null until it is assigned.
        /// </summary>
        public MultiChoiceResults()
        {
            Identities = new List<IIdentity>();
        }

        [DataMember] public string UID { get; set; }
        /// <summary>
        /// NumResponses is set separately from Responses and is not kept equal to Responses.Count.
        /// </summary>
        [DataMember] public byte NumResponses { get; set; }
        [DataMember] public List<byte> Responses { get; set; }
        [DataMember] public uint VoteTimer { get; set; }
        [DataMember] public uint CustomerId { get; set; }
        /// <summary>
        /// The setter is private, so callers add to this list rather than replace it.
        /// </summary>
        [DataMember] public List<IIdentity> Identities { get; private set; }
    }

    [DataContract]
    public class MultiChoiceResultsEvent : EventBase
    {
        /// <summary>
        /// The results list is kept by reference.
        /// </summary>
        public MultiChoiceResultsEvent(string hubUid, uint sequence, uint handle, List<MultiChoiceResults> results) : base(hubUid)
        {
            Sequence = sequence;
            Handle = handle;
            Results = results;
        }

        [DataMember] public uint Sequence { get; private set; }
        /// <summary>The mode handle of the vote the responses belong to.</summary>
        [DataMember] public uint Handle { get; private set; }
        [DataMember] public List<MultiChoiceResults> Results { get; private set; }
    }

    [DataContract]
    public class MultiChoiceVoteRefresh
    {
    }

    /// <summary>Served at &lt;hub&gt;multichoicevoting.</summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface IMultiChoiceVotingSubscriptionService : ISubscriptionService
    {
        /// <summary>
        /// The minimum and maximum response counts are bytes, so each lies between 0 and 255.
        /// </summary>
        [OperationContract]
        APIMethodInvocationResult RequestOpenModalMultiChoiceVote(List<string> choices, byte minNumResponses, byte maxNumResponses,
                                                                  MultiChoiceVotingFlags flags, OptionalIdentityType requiredIdentityOption, string shortCaption);

        /// <summary>
        /// The handle is the one from the open call's result.
        /// </summary>
        [OperationContract]
        CloseModalMultiChoiceReturnValue CloseModalMultiChoiceVote(uint handle);
    }
}
