// Stand-in for the Connector hub's microphone service: keeps the microphone session and state in memory.
using System.Collections.Generic;
using System.ServiceModel;
using APIInterfaces;
using APIInterfaces.Microphone;
using SubscriptionServices;

namespace ConnectorHub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MicrophoneService : IMicrophoneSubscriptionService
    {
        private readonly string _hubUid;
        private readonly SubscriberAccess _subscribers = new SubscriberAccess();
        private MicrophoneSessionType _session = MicrophoneSessionType.None;

        public MicrophoneService(string hubUid)
        {
            _hubUid = hubUid;
            _subscribers.RegisterGetForType(typeof(MicrophoneCapabilitiesEvent).FullName, () => new MicrophoneCapabilitiesEvent(_hubUid));
            _subscribers.RegisterGetForType(typeof(MicrophoneSessionStateEvent).FullName, () => new MicrophoneSessionStateEvent(_hubUid, _session));
            _subscribers.RegisterGetForType(typeof(MicrophoneStateEvent).FullName, () => new MicrophoneStateEvent(_hubUid, _session != MicrophoneSessionType.None));
        }

        public List<EventBase> Subscribe(List<string> eventTypes, string subscriberName)
        {
            return _subscribers.Subscribe(eventTypes, subscriberName);
        }

        public void KeepAlive()
        {
        }

        // The microphone is open while a session holds it.
        public APIMethodInvocationResult SetMicrophoneSession(MicrophoneSessionType sessionType)
        {
            _session = sessionType;
            _subscribers.Publish(new MicrophoneSessionStateEvent(_hubUid, sessionType));
            _subscribers.Publish(new MicrophoneStateEvent(_hubUid, sessionType != MicrophoneSessionType.None));
            return new APIMethodInvocationResult(APIMethodInvocationResultType.Success);
        }

        public void CloseMicrophone()
        {
            SetMicrophoneSession(MicrophoneSessionType.None);
        }
    }
}
