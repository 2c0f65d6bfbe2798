/*
 * Wraps DisplayProxy and tracks which display mode this app holds on the hub. A successful
 * DisplayScores or DisplayMessages call stores the returned handle as requested and marks it
 * Pending. Later mode handle pushes through HandleModeHandleUpdate lock it once the hub reports
 * that same handle. ModeLost and GetDeviceFeatureAvailabilityState compare the requested and
 * current handles. Feature status pushes are cached, and the getters fall back to defaults while
 * the proxy is not Subscribed.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using APIInterfaces;
using APIInterfaces.Display;
using DisplayAPIProxy;
using SubscriptionServices;

namespace Talrelia.Services {
    public class DisplayStateProxy : DisplayProxy {
        /// <summary>
        /// None means no request is outstanding. Pending lasts from a successful display call until
        /// the hub reports the same handle. Locked then stays until the next display call resets
        /// it.
        /// </summary>
        private enum HandleLockStatus {
            None,
            Pending,
            Locked
        }

        private bool _licenced;
        private uint? _licensedDeviceLimit;
        private uint? _remainingLicenceDays;
        private bool _open;

        /// <summary>
        /// Zero in either handle means none: no request of ours, or no mode active on the device.
        /// </summary>
        private uint _requestedModeHandle;
        private uint _currentModeHandle;
        private HandleLockStatus _handleLockStatus;

        internal DisplayStateProxy(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List< string > eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails) : base(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails) {
            Initialise();
        }

        internal DisplayStateProxy(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List< string > eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails) : base(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails) {
            Initialise();
        }

        internal DisplayStateProxy(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List< string > eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails) : base(hubUid, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails) {
            Initialise();
        }

        /// <summary>
        /// A null or failed result clears the handle, so CloseModalDisplay, HandleMatches and
        /// ModeLost stop acting on an earlier mode.
        /// </summary>
        public APIMethodInvocationResult DisplayScores(List< ScoreInformation > scores) {
            APIMethodInvocationResult result = base.DisplayScores(scores);

            if (result != null && result.Result == APIMethodInvocationResultType.Success) {
                _requestedModeHandle = result.Handle;
                _handleLockStatus = HandleLockStatus.Pending;
            }
            else {
                _requestedModeHandle = 0;
                _handleLockStatus = HandleLockStatus.None;
            }

            return result;
        }

        /// <summary>
        /// Closes only the mode this proxy requested. The stored handle is not cleared here, so it
        /// stays until the next display call.
        /// </summary>
        public void CloseModalDisplay() {
            if (_requestedModeHandle != 0) {
                CloseModalDisplay(_requestedModeHandle);
            }
        }

        /// <summary>
        /// Follows the same handle rules as DisplayScores.
        /// </summary>
        public APIMethodInvocationResult DisplayMessages(List< MessageInformation > messages) {
            APIMethodInvocationResult result = base.DisplayMessages(messages);

            if (result != null && result.Result == APIMethodInvocationResultType.Success) {
                _requestedModeHandle = result.Handle;
                _handleLockStatus = HandleLockStatus.Pending;
            }
            else {
                _requestedModeHandle = 0;
                _handleLockStatus = HandleLockStatus.None;
            }

            return result;
        }

        /// <summary>
        /// Caches the status whatever the subscription state. The returned flag tells the caller
        /// whether the getters will report these cached values or fall back to their defaults.
        /// </summary>
        public bool HandleFeatureStatusUpdate(FeatureStatus featureStatus) {
            _licenced = featureStatus.Licenced;
            _open = featureStatus.Open;
            _licensedDeviceLimit = featureStatus.LicensedDeviceLimit;
            _remainingLicenceDays = featureStatus.RemainingLicenceDays;

            return Subscribed;

        }

        /// <summary>
        /// Example: a display call returns 7 and marks it Pending. An update of 5 leaves it
        /// Pending, and an update of 7 locks it. A later update of 0 keeps the lock, so ModeLost
        /// becomes true.
        /// </summary>
        public bool HandleModeHandleUpdate(uint modeHandle) {
            _currentModeHandle = modeHandle;

            if (_handleLockStatus == HandleLockStatus.Pending && _currentModeHandle == _requestedModeHandle) {
                _handleLockStatus = HandleLockStatus.Locked;
            }

            return Subscribed;
        }

        public bool GetHubFeatureLicenced() {
            return Subscribed && _licenced;
        }

        public uint? GetLicensedDeviceLimit() {
            return Subscribed ? _licensedDeviceLimit : null;
        }

        /// <summary>
        /// Reports Disconnected while unsubscribed even if the last cached status said open.
        /// </summary>
        public HubFeatureAvailabilityState GetHubFeatureAvailabilityState() {
            if (!Subscribed)
                return HubFeatureAvailabilityState.Disconnected;
            return _open ? HubFeatureAvailabilityState.Open : HubFeatureAvailabilityState.Closed;
        }

        /// <summary>
        /// A current handle of 0 counts as available even while our own request is still Pending.
        /// </summary>
        public DeviceFeatureAvailabilityState GetDeviceFeatureAvailabilityState() {
            if (Subscribed) {
                if (_currentModeHandle == 0)
                    return DeviceFeatureAvailabilityState.DeviceIsAvailable;

                return _requestedModeHandle == _currentModeHandle
                    ? DeviceFeatureAvailabilityState.ThisAppFeatureIsUsingDevice
                    : DeviceFeatureAvailabilityState.AnotherAppFeatureIsUsingDevice;
            }

            return DeviceFeatureAvailabilityState.Unknown;

        }

        /// <summary>
        /// A stored handle of 0 never matches, even when 0 is passed in.
        /// </summary>
        public bool HandleMatches(uint handle) {
            return _requestedModeHandle != 0 && _requestedModeHandle == handle;
        }

        /// <summary>
        /// Stays false until the requested handle has been locked. After that it turns true if the
        /// subscription drops or the hub's current handle moves away from ours.
        /// </summary>
        public bool ModeLost() {
            return _handleLockStatus == HandleLockStatus.Locked && (!Subscribed || _requestedModeHandle != 0 && !(_currentModeHandle == _requestedModeHandle));
        }

        /// <summary>
        /// The licence limit and remaining days stay null until the first feature status update.
        /// </summary>
        private void Initialise() {
            _licenced = false;
            _open = false;
            _requestedModeHandle = 0;
            _currentModeHandle = 0;
            _handleLockStatus = HandleLockStatus.None;
        }
    }
}
