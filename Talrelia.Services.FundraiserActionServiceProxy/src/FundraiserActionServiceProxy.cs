/*
 * Client-side proxy for the fundraiser action service: each public method forwards a call through
 * the base class's Invoke, naming the target operation by its own method name and passing along
 * any argument. Methods with a result use Invoke<T> with the expected return type, while void
 * operations use plain Invoke. The constructors hand a callback object for
 * IFundraiserActionServiceEvents and an endpoint configuration name to
 * SubscriptionServiceProxyBase. Subscribe passes a topic and a subscriber name through to the base
 * subscription logic.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Talrelia.Data;

namespace Talrelia.Services
{
    public class FundraiserActionServiceProxy : SubscriptionServiceProxyBase<IFundraiserActionSubscriptionService, IFundraiserActionServiceEvents>,
        IFundraiserActionServiceProxy
    {
        public void StartSimulateBids()
        {
            // MethodBase.GetCurrentMethod().Name yields this method's own name, so the operation
            // name sent to Invoke follows the method name and changes if the method is renamed.
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void StopSimulateBids()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Leaves base setup to a later Initialize call, as FundraiserActionServiceSendOnlyProxy
        /// does.
        /// </summary>
        public FundraiserActionServiceProxy()
        {
        }

        public FundraiserActionServiceProxy(IFundraiserActionServiceEvents callbackInstance, string endpointConfigurationName)
        : base(callbackInstance, endpointConfigurationName)
        {
        }

        /// <summary>
        /// The service path is appended by plain string concatenation. A remoteAddress of A becomes
        /// A/FundraiserActionService, a trailing slash in A gives a double slash, and a null
        /// remoteAddress gives just /FundraiserActionService.
        /// </summary>
        public FundraiserActionServiceProxy(IFundraiserActionServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress + "/FundraiserActionService")
        {
        }

        /// <summary>
        /// Takes the typed FundraiserActionServiceSubscriptionTopics value and hands it, with the
        /// subscriber name, to the base class subscription.
        /// </summary>
        public void Subscribe(FundraiserActionServiceSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe(topic, subscriberName);
        }

        public void StartFundraiserAction()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void StartFundraiserCatalog()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void StopFundraiserAction()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void StopFundraiserCatalog()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public FundraiserAction GetCurrentFundraiserAction()
        {
            // Invoke<T> carries the expected result type, and the value it returns goes back to
            // the caller unchanged.
            return Invoke<FundraiserAction>(MethodBase.GetCurrentMethod().Name);
        }

        public void UpdateCurrentFundraiserAction(FundraiserAction action)
        {
            // The action is passed as the single argument after the operation name.
            Invoke(MethodBase.GetCurrentMethod().Name, action);
        }

        public List<FundraiserItem> GetItems()
        {
            return Invoke<List<FundraiserItem>>(MethodBase.GetCurrentMethod().Name);
        }

        public List<Payment> GetPayments()
        {
            return Invoke<List<Payment>>(MethodBase.GetCurrentMethod().Name);
        }

        public FundraiserSessionSummary GetSessionSummary()
        {
            return Invoke<FundraiserSessionSummary>(MethodBase.GetCurrentMethod().Name);
        }

        public void UpdatePayments(List<Payment> payments)
        {
            Invoke(MethodBase.GetCurrentMethod().Name, payments);
        }

        public bool IsAccumulatePledgesSupported()
        {
            return Invoke<bool>(MethodBase.GetCurrentMethod().Name);
        }

        public FundraiserActionServiceStatus GetServiceStatus()
        {
            return Invoke<FundraiserActionServiceStatus>(MethodBase.GetCurrentMethod().Name);
        }

        public FundraiserActionStatus GetFundraiserActionStatus()
        {
            return Invoke<FundraiserActionStatus>(MethodBase.GetCurrentMethod().Name);
        }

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

        public void OpenService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void UnsubscribeAll()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void CloseService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public void CreatePersonRegistrationActions()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }
    }
}
