namespace DisplayAPI
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using APIInterfaces;
    using APIInterfaces.Display;
    using APIInterfaces.DeviceStatus;
    using SubscriptionServices;
    using SharedControllerInterfaces;

    #endregion

    // API Service  ------------------------------------------------------------------

    #region DisplayAPIService Class

    /// <summary>
    /// A service class that implements the IDisplay API and the corresponding ISubscriptionService 
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class DisplayAPIService : IDisplaySubscriptionService, IDisplay, ISubscriptionService, IDeviceUpdate, IDisposable
    {

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="displayController">the parent model or controller</param>
        /// <param name="deviceMonitor">allows monitoring of the device connections</param>
        /// <param name="uidProvider">provides the unique ID of the hub</param>
        public DisplayAPIService(IDisplayController displayController, IDeviceMonitor deviceMonitor, IHubUID uidProvider)
        {
            _hubUid = uidProvider.GetHubUID();
            _displayController = displayController;

            _subscriberAccess = new SubscriberAccess();

            _subscriberAccess.RegisterGetForType(typeof(FeatureStatusEvent).FullName, () => GetFeatureStatusEvent());
            _subscriberAccess.RegisterGetForType(typeof(AccessPointListUpdateEvent).FullName, () => GetAccessPointsEvent());
            _subscriberAccess.RegisterGetForType(typeof(SupportedIdentitiesEvent).FullName, () => _displayController.GetSupportedIdentities());
            _subscriberAccess.RegisterGetForType(typeof(ModalStateEvent).FullName, () => _displayController.GetModalState());
            _displayController.PublishSubscriptionEvent += _subscriberAccess.Publish;

            _deviceMonitor = deviceMonitor;
            _deviceMonitor.AccessPointListUpdateEvent += AccessPointListUpdate;
        }

        #endregion

        #region ISubscriber Related

        public void Dispose()
        {
            _subscriberAccess.Dispose();
        }

        /// <summary>
        /// New subscription
        /// </summary>
        /// <param name="eventTypes">list of event types to subscribe to</param>
        /// <param name="subscriberName">friendly name of the subscriber (should be unique within the context of a remote PC)</param>
        /// <returns>all subscribed events</returns>
        public List<EventBase> Subscribe(List<string> eventTypes, string subscriberName)
        {
            return _subscriberAccess.Subscribe(eventTypes, subscriberName);
        }

        /// <summary>
        /// ISubscriber Related
        /// </summary>
        public void KeepAlive()
        {
            // do nothing    
        }

        #endregion ISubscriber Related

        #region Interface Implementations

        #region Feature Status

        // private
        private FeatureStatusEvent GetFeatureStatusEvent()
        {
            return new FeatureStatusEvent(_hubUid, _displayController.GetFeatureStatus());
        }

        #endregion Feature Status

        #region AccessPoint List changed

        /// <summary>
        /// Hub internal use only. called by the device monitor
        /// </summary>
        /// <param name="accessPointList"></param>
        public void AccessPointListUpdate(List<AccessPoint> accessPointList)
        {
            _subscriberAccess.Publish(new AccessPointListUpdateEvent(_hubUid, accessPointList));
        }

        /// <summary>
        /// builds the event holding the current list of all monitored access points
        /// </summary>
        /// <returns></returns>
        private AccessPointListUpdateEvent GetAccessPointsEvent()
        {
            return new AccessPointListUpdateEvent(_hubUid, _deviceMonitor.GetAccessPointList());
        }

        #endregion AccessPoints changed
        #region Display

        /// <summary>
        /// Causes the selected display to display the identity information in the specified manner
        /// </summary>
        /// <param name="identityToRouteTo">identity of the destination</param>
        /// <param name="message">the message to display</param>
        /// <param name="userCloseable">true if the user may close the remote UI</param>
        /// <param name="timeout">the timeout in seconds</param>
        /// <returns></returns>
        public APIMethodInvocationResult DisplayMessage(IIdentity identityToRouteTo, string message, bool userCloseable, byte timeout)
        {
            return _displayController.DisplayMessage(identityToRouteTo, message, userCloseable, timeout);
        }

        /// <summary>
        /// Causes the selected display to display the identity in the specified manner.
        /// </summary>
        /// <param name="identityToRouteTo">identity of the destination</param>
        /// <param name="identityToDisplay"></param>
        /// <param name="userCloseable">true if the user may close the remote UI</param>
        /// <param name="timeout">the timeout in seconds</param>
        /// <returns></returns>
        public APIMethodInvocationResult DisplayIdentity(IIdentity identityToRouteTo, FixedIdentityType identityToDisplay, bool userCloseable, byte timeout)
        {
            return _displayController.DisplayIdentity(identityToRouteTo, identityToDisplay, userCloseable, timeout);
        }

        /// <summary>
        /// Displays each message on the handset it is routed to, or on every handset for DeviceIdentity("")
        /// </summary>
        public APIMethodInvocationResult DisplayMessages(List<MessageInformation> messages)
        {
            return _displayController.DisplayMessages(messages);
        }

        /// <summary>
        /// Pops each message up on the handset it is routed to, or on every handset for DeviceIdentity("")
        /// </summary>
        public APIMethodInvocationResult PopupMessages(List<MessageInformation> messages, bool userClosable, byte timeout)
        {
            return _displayController.PopupMessages(messages, userClosable, timeout);
        }

        /// <summary>
        /// Takes the modal display of this handle off the handsets it was shown on
        /// </summary>
        public bool CloseModalDisplay(uint handle)
        {
            return _displayController.CloseModalDisplay(handle);
        }

        #endregion Display

        #endregion Interface Implementations

        #region Interface Implementations (Subscriber related)

        #region Private Properties

        private readonly string _hubUid;

        private ISubscriberAccess _subscriberAccess;

        private IDisplayController _displayController;

        private IDeviceMonitor _deviceMonitor;

        #endregion Private Properties

        #endregion Interface Subscriptions

    }
    #endregion
}
