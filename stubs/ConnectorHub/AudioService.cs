// Stand-in for the Connector hub's audio service: keeps the Connector's audio settings in memory.
using System.Collections.Generic;
using System.ServiceModel;
using ConnectorAudioAPI;
using SubscriptionServices;

namespace ConnectorHub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AudioService : IConnectorAudioAPISubscriptionService
    {
        private readonly string _hubUid;
        private readonly SubscriberAccess _subscribers = new SubscriberAccess();
        private ConnectorAudioSettings _settings = new ConnectorAudioSettings();

        public AudioService(string hubUid)
        {
            _hubUid = hubUid;
            _subscribers.RegisterGetForType(typeof(AudioStateEvent).FullName, () => new AudioStateEvent(_hubUid, _settings));
        }

        public List<EventBase> Subscribe(List<string> eventTypes, string subscriberName)
        {
            return _subscribers.Subscribe(eventTypes, subscriberName);
        }

        public void KeepAlive()
        {
        }

        public void RequestSetAudioSettings(ConnectorAudioSettings settings)
        {
            _settings = settings;
            _subscribers.Publish(new AudioStateEvent(_hubUid, settings));
        }
    }
}
