/*
 * Declares the callbacks through which subscribers receive connection-list changes and inbound
 * message bytes.
 */
using System;
using System.Collections.Generic;

namespace USBRouterService
{
    public interface IConnectionListCallback
    {
        void ConnectionListChanged(List<UInt32> usbConnections);
    }


    public interface IMessageCallback
    {
        void OnNewMessage(byte[] message);
    }
}
