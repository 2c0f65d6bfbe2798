/*
 * Each SendMessage call asks the stored callback once and forwards at most one message to the
 * router under a fixed identifier string.
 */
namespace USBRouterService
{
    internal class BackgroundMessageSupplier
    {
        private BackgroundMessageSupplierCallback _callback;

        #region constructors
        internal BackgroundMessageSupplier(BackgroundMessageSupplierCallback callback)
        {
            _callback = callback;
        }
        #endregion

        public int SendMessage(USBRouter router)
        {
            int count = 0;
            byte[] message = _callback();
            // A null result means nothing is pending, so the router isn't called and zero is
            // returned.
            if (message != null)
            {
                router.SendMessage("{77C99034-2428-424a-8130-DC481841429B}", message);
                count = 1;
            }
            return count;
        }
    }
}
