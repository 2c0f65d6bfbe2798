/*
 * Holds the microphone state shown in the docked control and relays user commands to a remote
 * microphone service. When the hub reports Online, a proxy is built over a named-pipe or TCP
 * binding and subscribed to microphone events. The service then calls OnEvent, which marshals each
 * event onto the UI dispatcher before updating Connected, MicSessionState and IsMicrophoneOpen.
 * The three commands call the proxy directly, so they depend on SubscribeToFeature having run
 * first. The proxy is owned here and released in Dispose or when a new hub address replaces it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Threading;
using APIInterfaces;
using APIInterfaces.Microphone;
using MicrophoneManager.View;
using Talrelia.Modules.Shared.Events;
using Talrelia.MVVM;
using MicrophoneServiceAPIProxy;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using SubscriptionServices;

namespace MicrophoneManager.ViewModel
{
    /// <summary>
    /// Member order fixes the numeric values (Latch 0, PTT 1) that StartMicrophoneSession casts its
    /// command parameter to; Latch requests a latched session, PTT a momentary-hold one.
    /// </summary>
    public enum MicBehaviorType
    {
        // NOTE: Do not change the order of these!
        Latch,
        PTT
    }

    public class MicrophoneManagerViewModel : ViewModelBase, IMicrophoneManagerViewModel, ISubscriptionEvent, IDisposable
    {
        /// <summary>
        /// Captured in the constructor, so the view model has to be created on the UI thread for
        /// OnEvent's marshalling to reach the view's thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private bool _isMicrophoneOpen;
        private string _microphoneAvailabilityMessage = string.Empty;
        // ReSharper disable RedundantDefaultFieldInitializer
        private MicrophoneSessionType _micSessionState = MicrophoneSessionType.None;
        // ReSharper restore RedundantDefaultFieldInitializer
        private MicrophoneServiceProxy _microphoneProxy;
        /// <summary>
        /// Set true on SubscribedEvent and false on FaultedEvent; it starts false until the service
        /// confirms the subscription.
        /// </summary>
        private bool _connected;

        public MicrophoneManagerViewModel( IMicrophoneManagerView view, IEventAggregator eventAggregator )
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            View = view;
            View.ViewModel = this;

            StartMicrophoneSessionCommand = new DelegateCommand<object>(StartMicrophoneSession);
            StopMicrophoneSessionCommand = new DelegateCommand<object>(StopMicrophoneSession);
            CloseMicrophoneCommand = new DelegateCommand<object>(CloseMicrophone);

            // Hub status changes are the only path that creates the service proxy; until an Online
            // status arrives, _microphoneProxy stays null.
            eventAggregator.GetEvent<HubConnectionEvent>().Subscribe( OnHubConnectionStatus );

            _connected = false;
        }

        public void Dispose()
        {
            if( _microphoneProxy != null )
            {
                _microphoneProxy.Dispose();
            }
        }

        [SuppressMessage( "Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "brownfield - needs refactor" ),
         SuppressMessage( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "brownfield - needs refactor" )]
        private void OnHubConnectionStatus( HubConnectionState hubConnectionState )
        {
            // Failed and Offline leave the existing proxy and the Connected flag as they are; only
            // Online triggers a subscription or resubscription.
            switch( hubConnectionState.State )
            {
                case HubConnectionState.HubConnectionStates.Failed:
                case HubConnectionState.HubConnectionStates.Offline:
                    break;
                case HubConnectionState.HubConnectionStates.Online:
                    SubscribeToFeature( hubConnectionState.Address );
                    break;
            }
        }

        private void SubscribeToFeature( string address )
        {
            try
            {
                var factory = new MicrophoneServiceProxyFactory();
                var eventsOfInterests = new List<string>
                                            {
                                                typeof (SubscribedEvent).FullName,
                                                typeof (FaultedEvent).FullName,
                                                typeof (MicrophoneCapabilitiesEvent).FullName,
                                                typeof (MicrophoneSessionStateEvent).FullName,
                                                typeof (MicrophoneStateEvent).FullName
                                            };

                Binding binding = null;
                // The scheme prefix picks the WCF binding; any other scheme leaves binding null
                // and nothing is created.
                if( address.StartsWith( "net.pipe://" ) )
                {
                    binding = new NetNamedPipeBinding();
                }
                else if( address.StartsWith( "net.tcp://" ) )
                {
                    binding = new NetTcpBinding
                                  {
                                      Security = new NetTcpSecurity
                                                     {
                                                         Mode = SecurityMode.None
                                                     }
                                  };
                }
                if( binding != null )
                {
                    var endpoint = new EndpointAddress( new Uri( address + "microphones" ), EndpointIdentity.CreateSpnIdentity( string.Empty ) );
                    // A repeated Online status replaces the proxy, so the previous one is disposed
                    // first rather than simply dropped.
                    if( _microphoneProxy != null )
                        _microphoneProxy.Dispose();
                    // Passing this registers the view model as the ISubscriptionEvent sink that
                    // receives the listed event types through OnEvent.
                    _microphoneProxy = factory.CreateInstance( string.Empty, "SystemManager", this, eventsOfInterests, binding, endpoint );
                }
            }
            catch // Eat and cont.
            {
            }
        }

        public void OnEvent( EventBase payload )
        {
            // The type name is read on the calling thread and the payload is then handled on the
            // UI dispatcher, since the properties raise change notifications to bound controls.
            string eventType = payload.GetType().FullName;
            _dispatcher.BeginInvoke( DispatcherPriority.Normal, new Action( () =>
            {
                // Matching is by full type-name string; MicrophoneCapabilitiesEvent and any other
                // type fall through with no effect.
                switch( eventType )
                {
                    case "SubscriptionServices.SubscribedEvent":
                        Connected = true;
                        break;
                    case "SubscriptionServices.FaultedEvent":
                        Connected = false;
                        break;
                    case "APIInterfaces.Microphone.MicrophoneSessionStateEvent":
                        HandleMicrophoneSessionStateEvent( payload as MicrophoneSessionStateEvent );
                        break;
                    case "APIInterfaces.Microphone.MicrophoneStateEvent":
                        HandleMicrophoneStateEvent( payload as MicrophoneStateEvent );
                        break;
                }
            } ) );
        }

        private void HandleMicrophoneSessionStateEvent( MicrophoneSessionStateEvent microphoneSessionStateEvent )
        {
            MicSessionState = microphoneSessionStateEvent.SessionType;
            // The combined flag depends on the session state, so its change is announced here
            // alongside MicSessionState.
            OnPropertyChanged( "AreLatchedMicrophoneAvailableOrMicForcedOpen" );
        }

        private void HandleMicrophoneStateEvent( MicrophoneStateEvent microphoneStateEvent )
        {
            IsMicrophoneOpen = microphoneStateEvent.IsOpen;
        }

        public IMicrophoneManagerView View { get; set; }

        public DelegateCommand<object> StartMicrophoneSessionCommand { get; private set; }

        public DelegateCommand<object> StopMicrophoneSessionCommand { get; private set; }

        public DelegateCommand<object> CloseMicrophoneCommand { get; private set; }

        public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                _connected = value;
                OnPropertyChanged( "Connected" );
            }
        }

        public MicrophoneSessionType MicSessionState
        {
            get
            {
                return _micSessionState;
            }
            set
            {
                _micSessionState = value;
                OnPropertyChanged( "MicSessionState" );
            }
        }

        public string MicrophoneAvailabilityMessage
        {
            get
            {
                return _microphoneAvailabilityMessage;
            }
            private set
            {
                _microphoneAvailabilityMessage = value;
                OnPropertyChanged( "MicrophoneAvailabilityMessage" );
            }
        }

        public bool IsMicrophoneOpen
        {
            get
            {
                return _isMicrophoneOpen;
            }
            private set
            {
                _isMicrophoneOpen = value;
                OnPropertyChanged( "IsMicrophoneOpen" );
                OnPropertyChanged( "AreLatchedMicrophoneAvailableOrMicForcedOpen" );
                // Every open or close change also refreshes the combined flag and the status text,
                // e.g. true yields "Microphone In Use".
                MicrophoneAvailabilityMessage = value ? "Microphone In Use" : "Microphone Available";
            }
        }

        public bool AreLatchedMicrophoneAvailableOrMicForcedOpen
        {
            get
            {
                // True while any session is active or the microphone is open; false only when the
                // session is None and the microphone is closed.
                return _micSessionState != MicrophoneSessionType.None || _isMicrophoneOpen;
            }
        }

        private void StartMicrophoneSession( object param )
        {
            try
            {
                // The parameter is unboxed to MicBehaviorType; an incompatible parameter throws
                // and the catch below swallows it, leaving state unchanged.
                var behavior = (MicBehaviorType)param;
                APIMethodInvocationResult result = _microphoneProxy.SetMicrophoneSession( behavior == MicBehaviorType.Latch ? MicrophoneSessionType.Latched : MicrophoneSessionType.MomentaryHold );
                // Any result other than Success resets the session state to None.
                MicSessionState = result.Result == APIMethodInvocationResultType.Success ? MicrophoneSessionType.Latched : MicrophoneSessionType.None;
            }
            catch // Eat and cont
            {
            }
        }

        private void StopMicrophoneSession( object param )
        {
            try
            {
                _microphoneProxy.SetMicrophoneSession( MicrophoneSessionType.None );
                // The backing field is written directly, and the IsMicrophoneOpen setter then
                // raises the combined flag's change notification.
                _micSessionState = MicrophoneSessionType.None;
                IsMicrophoneOpen = false;
            }
            catch // Eat and cont
            {
            }
        }

        private void CloseMicrophone( object param )
        {
            try
            {
                // Local state is untouched here; IsMicrophoneOpen changes only when a
                // MicrophoneStateEvent arrives through OnEvent.
                _microphoneProxy.CloseMicrophone();
            }
            catch // Eat and cont.
            {
            }
        }
    }
}
