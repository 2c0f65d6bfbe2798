/*
 * Defines the router contract, which takes message suppliers by rate, retry or background priority
 * and delivers inbound messages to subscribers by feature byte or all at once.
 */
namespace BasestationRouterInterface
{
    public interface IBasestationRouter
    {
        void AddGuaranteedRateCallback(int intervalMs, TimedMessageSupplierCallback callbackMethod);
        void AddResponsePriorityCallback(uint retries, ResponseMessageSupplierCallback callbackMethod);
        void AddBackgroundPriorityCallback(BackgroundMessageSupplierCallback callbackMethod);
        void SubscribeForInboundMessages(byte messageFeature, IMessageCallback callbackInstance);
        void SubscribeForAllInboundMessages(IMessageCallback callbackInstance);
        /// <summary>
        /// Sends one raw payload directly rather than through a registered supplier.
        /// </summary>
        void SendMessage(byte[] data);
    }
}
