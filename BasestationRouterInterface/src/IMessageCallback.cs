/*
 * Defines the handler that receives each inbound message with its base-station UID and location.
 */
using System;

namespace BasestationRouterInterface
{
    public interface IMessageCallback
    {
        void OnNewMessage(byte[] message, uint basestation, String location);     
    }
}
