/*
 * Defines a named, disposable transport that starts and stops, sends raw bytes, and raises events
 * on inbound messages and connection-list changes.
 */
using System;
using System.Collections.Generic;

namespace BasestationRouterInterface
{
    public interface IConnectionManager : IDisposable
    {
        string Name { get; }
        void Start();
        void Stop();
        void SendMessage(byte[] data);
        event ConnectionListChangedEventHandler ConnectionListChangedEvent;
        event MessageEventHandler MessageReceivedEvent;
    }

    /// <summary>
    /// The connection info identifies which base station the message came from.
    /// </summary>
    public delegate void MessageEventHandler(byte[] message, BasestationConnectionInfo originatingConnection);

    public delegate void ConnectionListChangedEventHandler(String connectionManagerName, List<BasestationConnectionInfo> connections);
}
