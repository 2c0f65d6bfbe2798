/*
 * Defines Prism composite presentation event types for service, endpoint and meeting connection
 * changes; the endpoint event carries a string and the meeting-connected event carries a
 * structured payload.
 */
using Talrelia.Data;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules
{
    public class ServicesOpenedEvent : CompositePresentationEvent<object>
    {
    }

    public class EndpointAddressChangedEvent : CompositePresentationEvent<string>
    {
    }

    public class MeetingConnectedEvent : CompositePresentationEvent<MeetingConnectedData>
    {
    }

    /// <summary>
    /// Payload of MeetingConnectedEvent, pairing a server name with its Database.
    /// </summary>
    public class MeetingConnectedData
    {
        public string ServerName { get; set; }

        public Database Database { get; set; }
    }

    public class MeetingDisconnectedEvent : CompositePresentationEvent<object>
    {
    }
}
