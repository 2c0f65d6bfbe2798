/*
 * WCF data contracts for a snapshot of per-person votes on one vote action, plus a request-reply
 * contract that returns that snapshot. IdentifiedVotesOfQuestion bundles the VoteAction, its
 * status flags and the list of IdentifiedVote entries in one message.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    /// <summary>
    /// IsReference = true makes the data contract serializer keep object identity, so an instance
    /// reached twice in one graph is written once and referenced afterwards; the KnownType entries
    /// register the nested types with the serializer.
    /// </summary>
    [System.Serializable]
    [DataContract(IsReference = true)]
    [KnownType(typeof(VoteAction))]
    [KnownType(typeof(IdentifiedVote))]
    public class IdentifiedVotesOfQuestion
    {
        [DataMember] public VoteAction VoteAction { get; set; }
        [DataMember] public VoteActionStatusFlags VoteActionStatus { get; set; }
        /// <summary>
        /// No initialiser, so this stays null unless the sender assigns a list.
        /// </summary>
        [DataMember] public List<IdentifiedVote> IdentifiedVotes { get; set; }

    }

    [System.Serializable]
    [DataContract(IsReference = true)]
    public class IdentifiedVote
    {
        [DataMember] public int PersonId { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public string Response { get; set; }
        [DataMember] public string ResponseText { get; set; }
        [DataMember] public uint SmartcardUid { get; set; }
        [DataMember] public int HandsetIndexId { get; set; }
        [DataMember] public int IdentityId { get; set; }
        [DataMember] public bool IsCheckedIn { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
   }

    [ServiceKnownType(typeof(IdentifiedVotesOfQuestion))]
    [ServiceKnownType(typeof(IdentifiedVote))]
    [ServiceContract(Namespace = "http://www.votingvendor.example/2015/11")]
    public interface IIdentifiedVoteService
    {
        /// <summary>
        /// IsOneWay = false makes this request-reply: the caller waits until the snapshot comes
        /// back, unlike the one-way event callbacks.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        IdentifiedVotesOfQuestion GetAllCurrentIdentifiedVotes( );
    }

}
