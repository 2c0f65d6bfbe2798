/*
 * Declares the subscription contract that a satellite serves, the two events it publishes, and the
 * client proxy used to subscribe to them. The first event carries the satellite's location and the
 * TCP port its radio data uses, and the second carries the UIDs of its basestations. The proxy's
 * static constructor registers both event types with KnownTypesProvider once, before the first
 * proxy is created or any other static member is used. Constructor arguments go straight to
 * SubscriptionServiceProxyBase.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using SubscriptionServices;

namespace TALRELIAConnectorSatellite
{
    /// <summary>Served by a satellite at net.tcp://host/satellite/: its location, data port and basestations.</summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface ISatelliteInformationSubscriptionService : ISubscriptionService
    {
    }

    /// <summary>Where the satellite is and the TCP port its radio packets travel on.</summary>
    [DataContract]
    public class SatelliteConnectionStatusEvent : EventBase
    {
        /// <summary>
        /// The satellite UID goes to EventBase. Location and port have private setters, so after
        /// construction they change only through data-contract deserialisation.
        /// </summary>
        public SatelliteConnectionStatusEvent(string satelliteUid, string location, int dataPort) : base(satelliteUid)
        {
            Location = location;
            DataPort = dataPort;
        }

        [DataMember] public string Location { get; private set; }
        [DataMember] public int DataPort { get; private set; }
    }

    /// <summary>The basestations attached to the satellite.</summary>
    [DataContract]
    public class BasestationListEvent : EventBase
    {
        public BasestationListEvent(string satelliteUid, List<uint> basestationUIDs) : base(satelliteUid)
        {
            // The list reference is stored as given, so a null list stays null.
            BasestationUIDs = basestationUIDs;
        }

        [DataMember] public List<uint> BasestationUIDs { get; private set; }
    }

    public interface ISatelliteInformationSubscriptionServiceProxy : System.IDisposable
    {
        bool Subscribed { get; }
    }

    public class SatelliteInformationSubscriptionServiceProxy : SubscriptionServiceProxyBase<ISatelliteInformationSubscriptionService>, ISatelliteInformationSubscriptionServiceProxy
    {
        static SatelliteInformationSubscriptionServiceProxy()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// All six arguments are passed to the base unchanged, with true as the last argument.
        /// </summary>
        public SatelliteInformationSubscriptionServiceProxy(string satelliteId, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress)
            : base(satelliteId, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, true)
        {
        }

        /// <summary>
        /// Public, so callers can register the two event types without creating a proxy.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            KnownTypesProvider.RegisterKnownType(typeof(SatelliteConnectionStatusEvent));
            KnownTypesProvider.RegisterKnownType(typeof(BasestationListEvent));
        }
    }
}
