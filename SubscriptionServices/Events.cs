using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SubscriptionServices
{
    /// <summary>
    /// Base of every event a hub pushes to its subscribers; EndpointUID names the hub it came from.
    /// </summary>
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class EventBase
    {
        public EventBase(string hubUid)
        {
            EndpointUID = hubUid;
        }

        [DataMember]
        public string EndpointUID { get; private set; }

        private static IEnumerable<Type> GetKnownTypes()
        {
            return KnownTypesProvider.GetKnownTypes();
        }
    }

    /// <summary>
    /// Raised by a proxy to its owner when its subscription is in place.
    /// </summary>
    [DataContract]
    public class SubscribedEvent : EventBase
    {
        public SubscribedEvent(string hubUid) : base(hubUid) { }
    }

    /// <summary>
    /// Raised by a proxy to its owner when its subscription is lost.
    /// </summary>
    [DataContract]
    public class FaultedEvent : EventBase
    {
        public FaultedEvent(string hubUid) : base(hubUid) { }
    }

    public delegate void SubscriptionEventPayload(EventBase payload);

    [DataContract]
    public enum EndpointDetectionState
    {
        [EnumMember] Detected,
        [EnumMember] DetectedIncorrectVersion,
        [EnumMember] ConnectedOrProcessing
    }

    /// <summary>
    /// A hub endpoint as found by the workflow manager.
    /// </summary>
    [DataContract]
    public class SubscriptionEndpoint
    {
        [DataMember] public string EndpointUID { get; set; }
        [DataMember] public string Address { get; set; }
        [DataMember] public EndpointDetectionState DetectionState { get; set; }
        [DataMember] public string DisplayName { get; set; }
    }
}
