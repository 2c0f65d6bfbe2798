/*
 * Declares the numeric vote result proxy interface and a client proxy that implements it over
 * SubscriptionServiceProxyBase. Each operation passes its own method name, taken at run time from
 * MethodBase.GetCurrentMethod, and its arguments to the base class's Invoke, typed by the expected
 * result. The constructor appends the service path to the remote address, and Subscribe hands the
 * topic and subscriber name to the base class.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Talrelia.Data;
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    public interface INumericVoteResultCalculationServiceProxy : INumericVoteResultCalculationSubscriptionService, ISubscriptionServiceProxy
    {
    }

    /// <summary>
    /// Client proxy of the NumericVoteResultCalculationService (after the multiple choice one).
    /// </summary>
    public class NumericVoteResultCalculationServiceProxy : SubscriptionServiceProxyBase<INumericVoteResultCalculationSubscriptionService, INumericVoteResultCalculationServiceEvents>,
        INumericVoteResultCalculationServiceProxy
    {
        /// <summary>
        /// The path is appended directly: remoteAddress "X" becomes
        /// "X/NumericVoteResultCalculationService", so a trailing slash on remoteAddress gives a
        /// double slash.
        /// </summary>
        public NumericVoteResultCalculationServiceProxy(INumericVoteResultCalculationServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress + "/NumericVoteResultCalculationService") { }

        public List<ResponseSummary> GetNumericVoteResult(int actionId)
        {
            // The name sent is taken from this method at run time, so renaming the method changes
            // what Invoke receives.
            return Invoke<List<ResponseSummary>>(MethodBase.GetCurrentMethod().Name, actionId);
        }

        public List<ResponseSummary> GetResponseSummariesForQuestion(int questionId, int? actionId)
        {
            // The nullable actionId is passed through as is, null included.
            return Invoke<List<ResponseSummary>>(MethodBase.GetCurrentMethod().Name, questionId, actionId);
        }

        /// <summary>
        /// Comes from IServiceStatus, forwarded like the contract's own operations.
        /// </summary>
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return Invoke<ServiceInitialisationStatus>(MethodBase.GetCurrentMethod().Name);
        }

        public Version GetServiceVersion()
        {
            return Invoke<Version>(MethodBase.GetCurrentMethod().Name);
        }

        public void SubscribeToOtherServices()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void UnsubscribeAll()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void OpenService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void CloseService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void Subscribe(NumericVoteResultCalculationServiceSubscriptionTopics topic, string subscriberName)
        {
            // Forwards to the base class's Subscribe with the enum topic unchanged.
            base.Subscribe(topic, subscriberName);
        }
    }
}
