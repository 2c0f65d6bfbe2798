/*
 * Client-side surface for asking the hub to apply a full audio configuration.
 */
using ConnectorAudioAPI;

namespace ConnectorAudioAPIProxy
{
    public interface IConnectorAudioProxy
    {
        void RequestSetAudioSettings(ConnectorAudioSettings settings);
    }
}
