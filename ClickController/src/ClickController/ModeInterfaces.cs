using System;

namespace ClickController
{
    /// <summary>
    /// The hub features that can hold the mode of the receiver
    /// </summary>
    public enum Feature
    {
        Standby,
        MultiChoiceVote,
        NumericVote
    }

    public interface IModeChangeCallback
    {
        void ModeChangingEvent(Feature feature, uint previousModeHandle);

        void ModeChangedEvent(Feature feature, uint newModeHandle);
    }

    /// <summary>
    /// Hands the receiver's mode to one feature at a time
    /// </summary>
    public interface IModeController : IDisposable
    {
        uint RequestMode(Feature feature);

        bool ReleaseMode(uint handle);

        void SubscribeForModeChangeEvent(IModeChangeCallback callbackInstance);
    }

    public enum CurrentDateTimeSource
    {
        Unknown,
        PcClock,
        NtpServer,
        Dongle
    }
}

namespace Talrelia.Interfaces.ClickHubInterfaces
{
}
