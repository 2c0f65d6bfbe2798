/*
 * WCF contract for controlling a text vote: callers query the service status and the current vote
 * action, start, stop or cancel a vote, rename it and submit questions. The one-way operations
 * return nothing to the caller.
 */
using System.Collections.Generic;
using System.ServiceModel;
using APIInterfaces;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract(Namespace = "http://www.contracts.example/2010/07")]
    public interface ITextVoteActionService
    {
        [OperationContract(IsOneWay = false)]
        TextVoteActionServiceStatus GetServiceStatus();

        [OperationContract(IsOneWay = false)]
        VoteAction GetCurrentTextVoteAction();

        /// <summary>
        /// Because this is one-way, the client does not wait for the service to process the start,
        /// and no reply or fault comes back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartTextVote(string voteActionName, string captionText, OptionalIdentityType identityType, Dictionary<string, TextVoteDeviceOptionFlags> perDeviceOverrideFlags);

        [OperationContract(IsOneWay = true)]
        void StopTextVote();

        [OperationContract(IsOneWay = true)]
        void CancelTextVote();

        [OperationContract(IsOneWay = true)]
        void UpdateTextVoteActionName(string actionName);

        /// <summary>
        /// IsOneWay defaults to false here, so the caller waits for the returned int.
        /// </summary>
        [OperationContract]
        int SubmitQuestion(Question q);
    }
}
