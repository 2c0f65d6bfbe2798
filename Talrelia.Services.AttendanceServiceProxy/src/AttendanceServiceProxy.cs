namespace Talrelia.Services
{
    using System.Collections.Generic;
    using System.Reflection;
    using System.ServiceModel;

    using Talrelia.Data;
    using Talrelia.ServiceModel;

    using ISubscriptionServiceProxy = Talrelia.ServiceModel.ISubscriptionServiceProxy;

    /// <summary>
    /// The attendance service proxy.
    /// </summary>
    public class AttendanceServiceProxy : SubscriptionServiceProxyBase<IAttendanceSubscriptionService, IAttendanceServiceEvents>, IAttendanceServiceProxy, IAttendanceSubscriptionService, IAttendanceService, IServiceStatus, ISubscriptionServiceProxy, ISubscriptionService, ICommunicationObject, System.IDisposable
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AttendanceServiceProxy"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">
        /// The endpoint configuration name.
        /// </param>
        public AttendanceServiceProxy(IAttendanceServiceEvents callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
        }

        public AttendanceServiceProxy()
        {
        }

        #endregion

        /// <summary>
        /// Gets the attendances for a specified attendance session.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <returns>The attendances for a specified attendance session.</returns>
        public List<Attendance> GetAttendance(int sessionId)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            object[] args = new object[] { sessionId };
            return Invoke<List<Attendance>>(methodName, args);
        }

        /// <summary>
        ///     Subscribes to the attendance service.
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <param name="subscriberName">Name of the subscriber.</param>
        public void Subscribe(AttendanceServiceSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe(topic, subscriberName);
        }

        #region IServiceStatus Members

        public void OpenService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Unsubscribes this instance from all subscription topics.
        /// </summary>
        public void UnsubscribeAll()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Closes the service.
        /// </summary>
        public void CloseService()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Returns the initialisation status of the service at the time of invoking.
        /// </summary>
        /// <returns>The initialisation status of the service at the time of invoking.</returns>
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            return Invoke<ServiceInitialisationStatus>(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Gets the service version.
        /// </summary>
        /// <returns>The service version.</returns>
        public System.Version GetServiceVersion()
        {
            return Invoke<System.Version>(MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Subscribes to services on which it depends. For example, topic QuestionChanged is dependent on TrialStatusChanged
        /// topic in Trial service. If applicable, subscribes this service to TrialStatusChanged topic so that this service is
        /// notified when Trial changes.
        /// This method should be invoked once All other Services are open.
        /// </summary>
        public void SubscribeToOtherServices()
        {
            Invoke(MethodBase.GetCurrentMethod().Name);
        }

        #endregion
    }
}
