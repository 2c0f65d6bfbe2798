/*
 * Declares the WCF contracts for numeric vote results, shaped like the multiple choice ones: a
 * query by action, a query by question with an optional action, and one-way interim and final
 * events carrying ResponseSummary lists. The subscription contract adds ISubscriptionService and
 * IServiceStatus, names the events as callbacks, and takes one topic per event.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract]
    public interface INumericVoteResultCalculationService
    {
        [OperationContract]
        List<ResponseSummary> GetNumericVoteResult(int actionId);

        /// <summary>
        /// Same signature as the multiple choice contract's method of this name.
        /// </summary>
        [OperationContract]
        List<ResponseSummary> GetResponseSummariesForQuestion(int questionId, int? actionId);
    }

    [ServiceContract]
    public interface INumericVoteResultCalculationServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void InterimNumericVoteResultCalculated(int actionId, List<ResponseSummary> responseSummaries);

        [OperationContract(IsOneWay = true)]
        void FinalNumericVoteResultCalculated(int actionId, List<ResponseSummary> responseSummaries);
    }

    [ServiceContract(CallbackContract = typeof(INumericVoteResultCalculationServiceEvents))]
    public interface INumericVoteResultCalculationSubscriptionService : INumericVoteResultCalculationService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(NumericVoteResultCalculationServiceSubscriptionTopics topic, string subscriberName);
    }

    public enum NumericVoteResultCalculationServiceSubscriptionTopics
    {
        InterimNumericVoteResultCalculated,
        FinalNumericVoteResultCalculated
    }
}
