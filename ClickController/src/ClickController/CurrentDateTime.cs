/*
 * Builds a snapshot of the current local time tagged with where it came from. An NTP query is
 * tried first, and the PC clock is used if that query throws or returns DateTime.MinValue.
 * IsCurrentDateTimeTrusted lets callers tell a Dongle or NTP time apart from the PC clock
 * fallback.
 */
using System;

namespace ClickController
{
    public class CurrentDateTime
    {
        public CurrentDateTimeSource CurrentDateTimeSource { get; private set; }
        public DateTime Now { get; private set; }

        public bool IsCurrentDateTimeTrusted
        {
            // Only Dongle and NtpServer count as trusted, so PcClock and Unknown both give false.
            get { return CurrentDateTimeSource == CurrentDateTimeSource.Dongle || CurrentDateTimeSource == CurrentDateTimeSource.NtpServer; }
        }

        public static CurrentDateTime GetCurrentDateTime()
        {
            var currentDateTime = new CurrentDateTime
                                      {
                                          CurrentDateTimeSource = CurrentDateTimeSource.Unknown,
                                          Now = DateTime.MinValue
                                      };

            if (currentDateTime.CurrentDateTimeSource == CurrentDateTimeSource.Unknown)
            {
                // Our only option is PC Clock or Trusted NTP wich we try below
                try
                {
                    currentDateTime.Now = TrustedDateTime.GetCurrentDateTimeFromNtpServer();

                    // DateTime.MinValue means the NTP call produced no time, so the source stays
                    // Unknown and the PC clock block below takes over.
                    if (currentDateTime.Now != DateTime.MinValue)
                    {
                        // Converting to local time makes this branch return the same kind of value
                        // as the DateTime.Now fallback.
                        currentDateTime.Now = currentDateTime.Now.ToLocalTime();
                        currentDateTime.CurrentDateTimeSource = CurrentDateTimeSource.NtpServer;
                    }
                }
                catch (Exception)
                { // We'll fallback to PC
                }
            }

            // Reached when the NTP call threw or returned DateTime.MinValue.
            if (currentDateTime.CurrentDateTimeSource == CurrentDateTimeSource.Unknown)
            {
                // Last resort - use PC clock
                currentDateTime.Now = DateTime.Now;
                currentDateTime.CurrentDateTimeSource = CurrentDateTimeSource.PcClock;
            }

            return currentDateTime;
        }
    }
}
