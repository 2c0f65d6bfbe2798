using System;
using System.Collections.Generic;

namespace BasestationRouterInterface
{
    /// <summary>
    /// Sends a batch of messages at most once per interval, using HasExpired against the last send
    /// time.
    /// </summary>
    public class TimedMessageSupplier
    {
        DateTime _lastTimeCalled;
        TimeSpan _interval;
        TimedMessageSupplierCallback _callback;
        public TimedMessageSupplier(int intervalMs, TimedMessageSupplierCallback callback)
        {
            _callback = callback;
            _lastTimeCalled = DateTime.MinValue;
            _interval = TimeSpan.FromMilliseconds(intervalMs);
        }

        /// <summary>
        /// Starts from DateTime.MinValue, so the first check is expired; with a 100 ms interval,
        /// later checks are true only strictly after last send plus 100 ms, and timeNow should be
        /// UTC to match the stamp.
        /// </summary>
        public bool HasExpired(DateTime timeNow)
        {
                return _lastTimeCalled + _interval < timeNow; // nextExpiry = _lastTimeCalled + _interval --> now > nextExpiry
        }

        public int SendMessages(IBasestationRouter router)
        {
            // The callback must return a non-null list; an empty list sends nothing but still
            // resets the timer.
            List<byte[]> messages = _callback();
            foreach (byte[] msg in messages)
            {
                router.SendMessage(msg);
            }
            // Stamped with UtcNow after sending, so the interval counts from the end of the send.
            _lastTimeCalled = DateTime.UtcNow;
            return messages.Count;
        }
    }

    public delegate List<byte[]> TimedMessageSupplierCallback();
}
