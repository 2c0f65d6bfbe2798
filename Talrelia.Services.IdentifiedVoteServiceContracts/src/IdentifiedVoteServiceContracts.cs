/*
 * The duplex side of the identified-vote service: clients subscribe by topic and receive pushed
 * updates through a callback contract. Each callback is one-way, so the service never waits for a
 * client reply.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using Talrelia.Data;

namespace Talrelia.Services {
    [ServiceContract(Namespace = "http://www.votingvendor.example/2015/11")]
    public interface IIdentifiedVoteServiceEvents : IServiceStatusEvents {
        [OperationContract(IsOneWay = true)]
        void IdentifiedVoteServiceReset();
        [OperationContract(IsOneWay = true)]
        void VoteActionStatusChanged(VoteAction voteAction, VoteActionStatusFlags voteActionStatus);
        [OperationContract(IsOneWay = true)]
        void IdentifiedVotesUpdated(List<IdentifiedVote> identifiedVotes);
    }

    /// <summary>
    /// CallbackContract binds this contract to IIdentifiedVoteServiceEvents, so subscribers must
    /// implement those callbacks and connect over a duplex-capable binding.
    /// </summary>
    [ServiceContract(Namespace = "http://www.votingvendor.example/2015/11", CallbackContract = typeof(IIdentifiedVoteServiceEvents))]
    	public interface IIdentifiedVoteSubscriptionService : IIdentifiedVoteService, ISubscriptionService, IServiceStatus	{
        /// <summary>
        /// One-way, so the caller gets no reply or fault if the subscription fails.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Subscribe(IdentifiedVoteServiceSubscriptionTopics topic, string subscriberName);
	}
    
    public enum IdentifiedVoteServiceSubscriptionTopics {
        ServiceStatusChanged ,
        VoteActionStatusChanged ,
        IdentifiedVotesUpdated ,
        IdentifiedVoteServiceReset ,
        ServiceInitialisationStatusChanged
    }
}
