/*
 * Registers the audio state event type with the subscription known-type provider.
 */
using ConnectorAudioAPI;
using SubscriptionServices;

namespace AudioAPI
{
    public static class AudioService
    {
        public static void RegisterKnownTypes()
        {
            KnownTypesProvider.RegisterKnownType(typeof(AudioStateEvent));
        }
    }
}
