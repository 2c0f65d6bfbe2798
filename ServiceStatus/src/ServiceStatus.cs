using System;
using System.Linq;
using System.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Provides various information about the version of the interface
    /// </summary>
    public class ServicesInterfaceVersion
    {
        /// <summary>
        /// The major version of the interface. Changes to the major version number indicate breaking changes (e.g. reduction or change in type
        /// of public fields). Clients SHOULD fail to connect if there is an interface version mismatch.
        /// </summary>
        public const int MajorVersion = 3;
    }

    /// <summary>
    /// Service contract determining the status of the service.
    /// This enables the backend to start up in a controlled
    /// fashion rather than immediately starting listening to the queues
    /// </summary>
    [ServiceContract]
    public interface IServiceStatus
    {
        /// <summary>
        /// Checks the initialisation status of the service
        /// </summary>
        /// <returns>Initialisation status</returns>
        [OperationContract(IsOneWay = false)]
        ServiceInitialisationStatus GetServiceInitialisationStatus();

        /// <summary>
        /// Gets the version of the service
        /// </summary>
        /// <returns>Version</returns>
        [OperationContract(IsOneWay = false)]
        Version GetServiceVersion();

        /// <summary>
        /// Method to subscribe other services to the events they are interested in from this service
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void SubscribeToOtherServices();

        /// <summary>
        /// Method to close down the current subscriptions to other services
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void UnsubscribeAll();

        /// <summary>
        /// Method to start listening to service bus events
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void OpenService();

        /// <summary>
        /// Method to stop listening to service bus events
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void CloseService();
    }

    /// <summary>
    /// Service contract for subscribing to service status events
    /// </summary>
    [ServiceContract]
    public interface IServiceStatusEvents
    {
        /// <summary>
        /// Service status changed event
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ServiceInitialisationStatusChanged(
            ServiceInitialisationStatus status, string serviceName);
    }

    /// <summary>
    /// Initialisation status of service
    /// </summary>
    public enum ServiceInitialisationStatus
    {
        /// <summary>
        /// The service is closed to the service bus
        /// </summary>
        Closed,
        /// <summary>
        /// The service is open for the service bus
        /// </summary>
        Open,
        // the same states under the names other services and clients use
        Initialised = Open,
        Ready = Open,
        Complete = Open,
        Uninitialised = Closed
    }

    /// <summary>
    /// Valid values for service status event subscription filters
    /// </summary>
    public enum ServiceStatusEventsSubscriptionTopics
    {
        /// <summary>
        /// Service is being opened
        /// </summary>
        Open,
        ServiceInitialisationStatusChanged,
        Status,
        ServiceAvailabilityAndConfiguration
    }
}
