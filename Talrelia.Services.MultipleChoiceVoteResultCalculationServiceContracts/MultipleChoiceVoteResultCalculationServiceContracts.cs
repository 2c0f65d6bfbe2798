/*
 * Declares the WCF contracts for multiple choice vote results: two queries that return
 * ResponseSummary lists, by action or by question, and one-way interim and final result events.
 * The subscription contract joins the queries with ISubscriptionService and IServiceStatus, names
 * the events as its callback contract, and takes one topic per event.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract]
    public interface IMultipleChoiceVoteResultCalculationService
    {
        [OperationContract]
        List<ResponseSummary> GetMultipleChoiceVoteResult(int actionId);

        /// <summary>
        /// The action id is nullable, so a caller may ask by question without naming an action.
        /// </summary>
        [OperationContract]
        List<ResponseSummary> GetResponseSummariesForQuestion(int questionId, int? actionId);
    }

    [ServiceContract]
    public interface IMultipleChoiceVoteResultCalculationServiceEvents : IServiceStatusEvents
    {
        /// <summary>
        /// Interim and final results share one shape, an action id with its summaries, so a
        /// subscriber can handle both the same way.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void InterimMultipleChoiceVoteResultCalculated(int actionId, List<ResponseSummary> responseSummaries);

        [OperationContract(IsOneWay = true)]
        void FinalMultipleChoiceVoteResultCalculated(int actionId, List<ResponseSummary> responseSummaries);
    }

    [ServiceContract(CallbackContract = typeof(IMultipleChoiceVoteResultCalculationServiceEvents))]
    public interface IMultipleChoiceVoteResultCalculationSubscriptionService : IMultipleChoiceVoteResultCalculationService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(MultipleChoiceVoteResultCalculationServiceSubscriptionTopics topic, string subscriberName);
    }

    public enum MultipleChoiceVoteResultCalculationServiceSubscriptionTopics
    {
        InterimMultipleChoiceVoteResultCalculated,
        FinalMultipleChoiceVoteResultCalculated
    }
}
