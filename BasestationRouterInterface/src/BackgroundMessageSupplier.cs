/*
 * Each SendMessage call draws at most one message from the stored callback and passes it to the
 * given router.
 */
namespace BasestationRouterInterface
{
    public class BackgroundMessageSupplier
    {
        private BackgroundMessageSupplierCallback _callback;

        public BackgroundMessageSupplier(BackgroundMessageSupplierCallback callback)
        {
            _callback = callback;
        }

        public int SendMessage(IBasestationRouter router)
        {
            int retVal = 0;
            // A null result means nothing is queued, so the router is not called and 0 is
            // returned.
            byte[] messageToSend = _callback();
            if (messageToSend != null)
            {
                router.SendMessage(messageToSend);
                retVal = 1;
            }
            return retVal;
        }
    }
}
