/*
 * View model for the screen manager tab. It follows the hub connection state, subscribes to a
 * screen management service once the hub reports Initialized, and shows the custom screens and
 * active screen settings the service pushes back. The proxy delivers events through OnEvent, which
 * hands each one to the dispatcher captured in the constructor so that property changes are raised
 * on that thread. ChangeScreensCommand opens the dialog seeded with the current settings and, on
 * OK, sends the chosen settings through the proxy; the displayed settings change only when an
 * ActiveCustomScreensEvent arrives.
 */
using System;
using Talrelia.MVVM;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;

using System.Windows.Threading;
using SubscriptionServices;
using ScreenManager.View;
using Microsoft.Practices.Unity;
using ConnectorScreenManagementAPIProxy;
using ConnectorScreenManagementAPI;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel;


namespace ScreenManager.ViewModel
{
    public class ScreenManagerViewModel : ViewModelBase, IScreenManagerViewModel, ISubscriptionEvent
    {
        private string _statusText;
        private bool _connected;
        private bool _valid;

        private string _configUID;
        private string _homeScreen;
        private string _linkScreen;
        private LinkMenuDescriptionType _linkMenuDescription;
        private string _linkMenuDescriptionCustomValue;

        private string _customScreenAvailabilityMessage;

        private ConnectorScreenManagementProxy _screenManagementProxy;

        private DelegateCommand<object> _changeScreensCommand;

        private List<string> _customScreenNames;

        private Dispatcher _dispatcher;


        public ScreenManagerViewModel(IScreenManagerView view, IEventAggregator eventAggregator)
        {
            // Captured here so that events arriving on other threads can be marshalled back to the
            // thread that built this view model.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _statusText = String.Empty;

            View = view;
            // Setting View.ViewModel makes this instance the view's DataContext, which binds the
            // view to it.
            View.ViewModel = this;
            _changeScreensCommand = new DelegateCommand<object>(OnChangeScreens);
            _customScreenNames = new List<string>();

            // Hub connection event subscriptions.
            eventAggregator.GetEvent<Talrelia.Modules.Shared.Events.HubConnectionEvent>().Subscribe(OnHubConnectionStatus);
        }

        public IScreenManagerView View { get; set; }

        public string StatusText
        {
            get
            {
                return _statusText;
            }

            set
            {
                _statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        public bool Connected
        {
            get
            {
                return _connected;
            }

            set
            {
                _connected = value;
                OnPropertyChanged("Connected");
            }
        }

        public bool Valid
        {
            get
            {
                return _valid;
            }

            set
            {
                _valid = value;
                OnPropertyChanged("Valid");
            }
        }

        public string CustomScreenAvailabilityMessage
        {
            get
            {
                return _customScreenAvailabilityMessage;
            }

            set
            {
                _customScreenAvailabilityMessage = value;
                OnPropertyChanged("CustomScreenAvailabilityMessage");
            }
        }

        public string HomeScreen
        {
            get
            {
                return _homeScreen;
            }

            set
            {
                _homeScreen = value;
                OnPropertyChanged("HomeScreen");
            }
        }

        public string LinkScreen
        {
            get
            {
                return _linkScreen;
            }

            set
            {
                _linkScreen = value;
                OnPropertyChanged("LinkScreen");
            }
        }

        /// <summary>
        /// Computed from two fields rather than stored. Custom returns the user's custom text; any
        /// other type returns its enum name followed by " (Localized)", so a value named X reads "X
        /// (Localized)". HandleActiveCustomScreensEvent announces changes to it.
        /// </summary>
        public string LinkScreenMenuDescription
        {
            get
            {
                if (_linkMenuDescription == LinkMenuDescriptionType.Custom)
                {
                    return _linkMenuDescriptionCustomValue;
                }
                else
                {
                    return _linkMenuDescription.ToString() + " (Localized)";
                }
            }
        }

        public string ConfigUID
        {
            get
            {
                return _configUID;
            }

            set
            {
                _configUID = value;
                OnPropertyChanged("ConfigUID");
            }
        }

        public DelegateCommand<object> ChangeScreensCommand
        {
            get
            {
                return _changeScreensCommand;
            }
        }

        /// <summary>
        /// Returns the current list instance. HandleCustomScreenListEvent replaces the instance
        /// rather than editing it, so a reference taken earlier keeps the old names.
        /// </summary>
        public List<string> CustomScreenNames
        {
            get
            {
                return _customScreenNames;
            }
        }

        // respond to Hub connection event
        private void OnHubConnectionStatus(Talrelia.Modules.Shared.Events.HubConnectionState hubConnectionState)
        {
            // Only Initialized starts a subscription, using the hub address it carries. States
            // without a case leave StatusText unchanged.
            switch (hubConnectionState.State)
            {
                case Talrelia.Modules.Shared.Events.HubConnectionState.HubConnectionStates.Connecting:
                    StatusText = "Trying to connect...";
                    break;
                case Talrelia.Modules.Shared.Events.HubConnectionState.HubConnectionStates.WrongHubVersion:
                    StatusText = "Incorrect Hub Version";
                    break;
                case Talrelia.Modules.Shared.Events.HubConnectionState.HubConnectionStates.Initialized:
                    StatusText = "Initializing";
                    SubscribeToFeature(hubConnectionState.Address);
                    break;
            }
        }

        /// <summary>
        /// Builds a WCF binding from the address scheme and creates the screen management proxy. It
        /// passes this object as the event sink, along with the full type names of the four events
        /// that OnEvent handles. Any exception while building the proxy sets StatusText to Problem.
        /// </summary>
        private void SubscribeToFeature(string address)
        {
            try
            {
                ConnectorScreenManagementProxyFactory factory = new ConnectorScreenManagementProxyFactory();

                List<string> eventList = new List<string>();
                eventList.Add(typeof(SubscribedEvent).FullName);
                eventList.Add(typeof(FaultedEvent).FullName);
                eventList.Add(typeof(CustomScreenListEvent).FullName);
                eventList.Add(typeof(ActiveCustomScreensEvent).FullName);

                Binding binding = null;
                // Only net.pipe and net.tcp addresses are handled; for any other scheme the
                // binding stays null and no proxy is created.
                if (address.StartsWith("net.pipe://"))
                {
                    binding = new NetNamedPipeBinding();
                }
                else if (address.StartsWith("net.tcp://"))
                {
                    NetTcpBinding tcpBinding = new NetTcpBinding();
                    tcpBinding.Security.Mode = SecurityMode.None;
                    binding = tcpBinding;
                }
                if (binding != null)
                {
                    EndpointAddress endpoint = new EndpointAddress(new Uri(address + "screenmanagement"),
                        System.ServiceModel.EndpointIdentity.CreateSpnIdentity(string.Empty), new AddressHeader[0]);

                    // Aborting the old proxy before replacing it keeps a repeated Initialized
                    // state from leaving two live subscriptions.
                    if (_screenManagementProxy != null)
                        _screenManagementProxy.Abort();
                    _screenManagementProxy = factory.CreateInstance(String.Empty, "SystemManager", this, eventList, binding, endpoint, false);
                }
            }
            catch
            {
                StatusText = "Problem";
            }
        }

        /// <summary>
        /// Called by the proxy for each subscribed event. The type name is read before queueing,
        /// and the switch runs later on the captured dispatcher, so the handlers can set bound
        /// properties directly. Event types not listed are ignored.
        /// </summary>
        public void OnEvent(EventBase payload)
        {
            string eventType = payload.GetType().FullName;

            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                switch (eventType)
                {
                    // These strings must match the full names of the types added to eventList in
                    // SubscribeToFeature.
                    case "SubscriptionServices.SubscribedEvent":
                        Connected = true;
                        StatusText = String.Empty;
                        break;
                    case "SubscriptionServices.FaultedEvent":
                        Connected = false;
                        StatusText = "Connection broken to TALRELIA Connector Hub";
                        break;
                    case "ConnectorScreenManagementAPI.CustomScreenListEvent":
                        HandleCustomScreenListEvent(payload as CustomScreenListEvent);
                        break;
                    case "ConnectorScreenManagementAPI.ActiveCustomScreensEvent":
                        HandleActiveCustomScreensEvent(payload as ActiveCustomScreensEvent);
                        break;
                }
            }));
        }

        /// <summary>
        /// Writes the description fields directly and then raises one change for
        /// LinkScreenMenuDescription, since that property is computed from both fields.
        /// </summary>
        private void HandleActiveCustomScreensEvent(ActiveCustomScreensEvent activeCustomScreensEvent)
        {
            HomeScreen = activeCustomScreensEvent.HomeScreen;
            LinkScreen = activeCustomScreensEvent.LinkScreen;
            _linkMenuDescription = activeCustomScreensEvent.LinkMenuDescription;
            _linkMenuDescriptionCustomValue = activeCustomScreensEvent.LinkMenuDescriptionCustomValue;
            OnPropertyChanged("LinkScreenMenuDescription");
        }

        private void HandleCustomScreenListEvent(CustomScreenListEvent customScreenListEvent)
        {
            // Only the names are kept, and the list is rebuilt from CustomScreenList on each
            // event.
            _customScreenNames = new List<string>(customScreenListEvent.CustomScreenList.ConvertAll<string>(
                delegate(CustomScreenInformation s)
                {
                    return s.Name;
                }));

            ConfigUID = customScreenListEvent.ConfigUID;

            // Valid is true only for the Valid state. The other two states disable management and
            // show a message, and a state without a case leaves the message and Valid as they
            // were.
            switch (customScreenListEvent.State)
            {
                case CustomScreenDataState.Valid:
                    CustomScreenAvailabilityMessage = String.Empty;
                    Valid = true;
                    break;
                case CustomScreenDataState.Invalid:
                    CustomScreenAvailabilityMessage = "Basestation config files are inconsistent, custom screen management disabled";
                    Valid = false;
                    break;
                case CustomScreenDataState.NoCustomScreens:
                    CustomScreenAvailabilityMessage = "No custom screens available";
                    Valid = false;
                    break;
            }

        }

        /// <summary>
        /// Runs on ChangeScreensCommand. The dialog edits a separate view model seeded with the
        /// current values, so Cancel leaves this object untouched.
        /// </summary>
        private void OnChangeScreens(object obj)
        {
            ChangeInteractiveScreensPopupViewModel popupVM = new ChangeInteractiveScreensPopupViewModel(this, HomeScreen, LinkScreen, _linkMenuDescription, _linkMenuDescriptionCustomValue);
            ChangeInteractiveScreensPopupView popup = new ChangeInteractiveScreensPopupView(popupVM);
            if ((bool)popup.ShowDialog())
            {
                try
                {
                    // Sends the choices to the service without updating local properties. Any
                    // exception from the call, including one when no proxy has been created yet,
                    // sets StatusText to Problem.
                    _screenManagementProxy.SetActiveCustomScreens(popupVM.HomeScreen, popupVM.LinkScreen, popupVM.LinkMenuDescription, popupVM.LinkMenuDescriptionCustomValue);  
                }
                catch
                {
                    StatusText = "Problem";
                }
            }
        }

    }
}
