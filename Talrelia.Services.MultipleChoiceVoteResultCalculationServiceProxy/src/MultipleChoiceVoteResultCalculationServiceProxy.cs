using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    public class MultipleChoiceVoteResultCalculationServiceProxy : SubscriptionServiceProxyBase<IMultipleChoiceVoteResultCalculationSubscriptionService, IMultipleChoiceVoteResultCalculationServiceEvents>,
        IMultipleChoiceVoteResultCalculationServiceProxy
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="MultipleChoiceVoteResultCalculationServiceProxy"/> class.
        /// </summary>
        public MultipleChoiceVoteResultCalculationServiceProxy() { }

        /// <summary>
        /// Initialises a new instance of the <see cref="MultipleChoiceVoteResultCalculationServiceProxy"/> class.
        /// </summary>
        /// <param name="callbackInstance">The callback instance.</param>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
        public MultipleChoiceVoteResultCalculationServiceProxy(IMultipleChoiceVoteResultCalculationServiceEvents callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName) { }

        /// <summary>
        /// Initialises a new instance of the <see cref="MultipleChoiceVoteResultCalculationServiceProxy"/> class.
        /// </summary>
        /// <param name="callbackInstance">The callback instance.</param>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public MultipleChoiceVoteResultCalculationServiceProxy(IMultipleChoiceVoteResultCalculationServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress + "/MultipleChoiceVoteResultCalculationService") { }

        /// <summary>
        /// Gets the multiple choice vote result.
        /// </summary>
        /// <param name="actionId">The action id.</param>
        /// <returns>
        /// The response summaries of the vote.
        /// </returns>
        public List<ResponseSummary> GetMultipleChoiceVoteResult(int actionId)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            return base.Invoke<List<ResponseSummary>>(methodName, actionId);
        }

        /// <summary>
        /// Gets the service initialisation status.
        /// </summary>
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return Invoke<ServiceInitialisationStatus>(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Gets the services version.
        /// </summary>
        public Version GetServiceVersion()
        {
            return Invoke<Version>(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Subscribes to other services.
        /// </summary>
        public void SubscribeToOtherServices()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Opens the service.
        /// </summary>
        public void OpenService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Unsubscribes this instance from all events.
        /// </summary>
        public void UnsubscribeAll()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Closes the service
        /// </summary>
        public void CloseService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Gets the response summaries of an action/question combination.
        /// </summary>
        /// <param name="questionId">The question id.</param>
        /// <param name="actionId">The action id.</param>
        public List<ResponseSummary> GetResponseSummariesForQuestion(int questionId, int? actionId)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            return base.Invoke<List<ResponseSummary>>(methodName, questionId, actionId);
        }

        /// <summary>
        /// Subscribes the specified service to the use of the topic.
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <param name="subscriberName">Name of the subscriber.</param>
        public void Subscribe(MultipleChoiceVoteResultCalculationServiceSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe(topic, subscriberName);
        }
    }

    public class MultipleChoiceVoteResultCalculationServiceSendOnlyProxy : MultipleChoiceVoteResultCalculationServiceProxy, IMultipleChoiceVoteResultCalculationServiceEvents, IServiceStatusEvents
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleChoiceVoteResultCalculationServiceSendOnlyProxy"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration.</param>
        public MultipleChoiceVoteResultCalculationServiceSendOnlyProxy(string endpointConfigurationName)
        {
            Initialize(this, endpointConfigurationName);
        }

        #region Implementation of IMultipleChoiceVoteResultCalculationServiceEvents

        /// <summary>
        /// Action method: Called to send an interim (open) vote to all battery users.
        /// </summary>
        /// <param name="actionId">The action id.</param>
        /// <param name="responseSummaries">The response summaries.</param>
        public void InterimMultipleChoiceVoteResultCalculated(int actionId, List<ResponseSummary> responseSummaries)
        {
        }

        /// <summary>
        /// Action method: Called when the final (closed), result of the vote is available to send to all battery clients
        /// </summary>
        /// <param name="actionId">The action id.</param>
        /// <param name="responseSummaries">The response summaries.</param>
        public void FinalMultipleChoiceVoteResultCalculated(int actionId, List<ResponseSummary> responseSummaries)
        {
        }

        #endregion

        #region Implementation of IServiceStatusEvents

        /// <summary>
        /// Service action method. Notifies other services and clients that the service initialisation status has updated.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="serviceName">Name of the service.</param>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
        }

        #endregion
    }
}
