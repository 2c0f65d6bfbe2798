/*
 * Defines the WCF operations a client calls to control numeric voting: reading service status, the
 * current vote action, the question and its status flags, starting a real or simulated vote,
 * stopping or cancelling it, renaming the action, and submitting or reading questions and their
 * value bands. Request-reply operations return their results directly, while the one-way start,
 * stop, cancel and rename calls return nothing to the caller.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;
using APIInterfaces;

namespace Talrelia.Services
{
    [ServiceContract(Namespace = "http://www.vendor.example/2010/07")]
    public interface INumericVoteActionService
    {
        [OperationContract(IsOneWay = false)]
        NumericVoteActionServiceStatus GetServiceStatus();

        [OperationContract(IsOneWay = false)]
        VoteAction GetCurrentNumericVoteAction();

        [OperationContract(IsOneWay = false)]
        Question GetCurrentNumericVoteQuestion();

        [OperationContract(IsOneWay = false)]
        VoteActionStatusFlags GetCurrentNumericVoteQuestionStatus();

        /// <summary>
        /// Both currentPollRoundId and the per-vote overrides are passed in; currentPollRoundId may
        /// be null, and perDeviceOverrideFlags maps string keys to NumericVoteDeviceOptionFlags.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartNumericVote(string voteActionName,
            int questionId, int? currentPollRoundId, 
            OptionalIdentityType authType,
            Dictionary<string,NumericVoteDeviceOptionFlags> perDeviceOverrideFlags);

        [OperationContract(IsOneWay = true)]
        void StartSimulatedNumericVote(uint handle, uint respondTimeWait, uint respondTimeMax, int questionId);

        [OperationContract(IsOneWay = true)]
        void StopNumericVote();

        [OperationContract(IsOneWay = true)]
        void CancelNumericVote();

        [OperationContract(IsOneWay = true)]
        void UpdateNumericVoteActionName(string actionName);

        [OperationContract(IsOneWay = false)]
        int SubmitQuestion(Question question);

        [OperationContract(IsOneWay = false)]
        Question GetQuestion(int questionId);

        [OperationContract(IsOneWay = false)]
        List<ValueBand> GetValueBandsForQuestion(int questionId);
    }
}
