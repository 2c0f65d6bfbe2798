/*
 * Wraps a supplier callback and sends each message it produces a fixed number of times through a
 * router.
 */
namespace BasestationRouterInterface
{
    public class ResponseMessageSupplier
    {
        ResponseMessageSupplierCallback _callback;
        uint _sendAttempts;
        public ResponseMessageSupplier(uint sendAttempts, ResponseMessageSupplierCallback callback)
        {
            _callback = callback;
            _sendAttempts = sendAttempts;
        }

        /// <summary>
        /// Calls the callback once and sends that same array repeatedly; with sendAttempts 3 it
        /// returns 3, and with a null message it returns 0.
        /// </summary>
        public int SendMessage(IBasestationRouter router)
        {
            int sentCount = 0;
            byte[] msg = _callback();
            if (msg != null)
            {
                for(uint i = 0; i < _sendAttempts; i++)
                {
                    router.SendMessage(msg);
                    sentCount++;
                }
            }
            return sentCount;
        }
    }

    public delegate byte[] ResponseMessageSupplierCallback();
}
