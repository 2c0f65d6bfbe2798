/*
 * Wraps caller callbacks so the router's dispatcher thread can pull outgoing messages. The timed
 * supplier sends its callback's whole batch once its interval has passed. The response supplier
 * sends one message a set number of times. Both send to one fixed interface identifier and return
 * how many sends they made.
 */
using System;
using System.Collections.Generic;

namespace USBRouterService
{
    class TimedMessageSupplier
    {
        private DateTime _lastTimeCalled;
        private TimeSpan _interval;
        private TimedMessageSupplierCallback _callback;

        internal TimedMessageSupplier(int intervalMs, TimedMessageSupplierCallback callback)
        {
            _callback = callback;
            // MinValue makes HasExpired true on the first check, so the first batch goes out at
            // once.
            _lastTimeCalled = DateTime.MinValue;
            _interval = TimeSpan.FromMilliseconds(intervalMs);
        }

        public bool HasExpired(DateTime timeNow)
        {
            return ((_lastTimeCalled + _interval) < timeNow);
        }

        public int SendMessages(USBRouter router)
        {
            List<byte[]> messages = _callback();
            foreach (byte[] message in messages)
            {
                router.SendMessage("{77C99034-2428-424a-8130-DC481841429B}", message);
            }
            // Stamped after the sends, so the interval counts from when the batch finished,
            // including the 10 ms sleep the router adds per send.
            _lastTimeCalled = System.DateTime.UtcNow;

            return messages.Count;
        }
    }

    class ResponseMessageSupplier
    {
        private ResponseMessageSupplierCallback _callback;
        private UInt32 _sendAttempts = 0;

        internal ResponseMessageSupplier(UInt32 sendAttempts, ResponseMessageSupplierCallback callback)
        {
            _callback = callback;
            _sendAttempts = sendAttempts;
        }

        public int SendMessage(USBRouter router)
        {
            int count = 0;
            byte[] message = _callback();

            // A null message means nothing to send, so the method returns 0 and the dispatcher
            // moves on to the next supplier.
            if (message != null)
            {
                // The same bytes are sent _sendAttempts times: 3 gives three sends and returns 3,
                // while 0 sends nothing.
                for (int i = 0; i < _sendAttempts; i++)
                {
                    router.SendMessage("{77C99034-2428-424a-8130-DC481841429B}", message);
                    count++;
                }
            }

            return count;
        }
    }
}
