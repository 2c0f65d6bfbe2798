using Microsoft.Practices.Composite.Presentation.Events;

namespace Talrelia.Modules.Shared.Events
{
    // Published by the hub connection as it connects to the hub at Address and checks its API version.
    public class HubConnectionEvent : CompositePresentationEvent<HubConnectionState>
    {
    }

    public class HubConnectionState
    {
        // The modules name the three states in their own words; each alias has the value of its state.
        public enum HubConnectionStates
        {
            Attempting,
            Checking = Attempting,
            Disconnected = Attempting,
            Connecting = Attempting,
            Offline = Attempting,

            Connected,
            Valid = Connected,
            Online = Connected,
            Initialized = Connected,
            Changed = Connected,

            NotConnected,
            InvalidVersion = NotConnected,
            BadVersion = NotConnected,
            WrongHubVersion = NotConnected,
            Failed = NotConnected
        }

        public HubConnectionState(HubConnectionStates state, string address)
        {
            State = state;
            Address = address;
        }

        public HubConnectionStates State { get; private set; }

        public string Address { get; private set; }
    }
}
