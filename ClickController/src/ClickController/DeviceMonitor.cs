/*
 * Listens to a ClickController's base station and keypad-count events and republishes them as
 * feature-status events and access-point-list updates. A base station change updates the licensing
 * values in the shared FeatureStatus and publishes it at once. Both kinds of change arm one
 * one-shot timer, and the timer callback raises AccessPointListUpdateEvent from the latest cached
 * values. Keypad-count changes wait 3 seconds, so a burst of them produces a single update. All
 * state is guarded by locking on the instance, and _timerRunning keeps at most one timer shot
 * pending.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using APIInterfaces;
using APIInterfaces.DeviceStatus;
using SharedControllerInterfaces;
using SubscriptionServices;

namespace ClickController
{
    public class DeviceMonitor : IDeviceMonitor
    {
        /// <summary>
        /// Empty delegate defaults let both events be raised without a null check, even with no
        /// subscribers.
        /// </summary>
        public event AccessPointListUpdate AccessPointListUpdateEvent = delegate { };
        public event SubscriptionEventPayload PublishSubscriptionEvent = delegate { }; 
        private ClickController _clickController;
        private uint _numKeypads;
        private bool _baseStationLicensed;
        private uint _baseStationMaxLicensedHandsets;
        private Timer _sendUpdateTimer;
        /// <summary>
        /// True while a timer shot is pending and reset by TimerFunc. Without it, each keypad event
        /// would push the due time back again, so a steady stream of events could delay the update
        /// indefinitely.
        /// </summary>
        private bool _timerRunning;
        private FeatureStatus _featureStatus;
        private string _hubUID;
        private BaseStationStatus _baseStationStatus = new BaseStationStatus();

        public DeviceMonitor(ClickController clickController, IHubUID uidProvider)
        {
            _hubUID = uidProvider.GetHubUID();
            // This instance is mutated in place by BaseStationStatusChanged, and each
            // FeatureStatusEvent is built around it.
            _featureStatus = new FeatureStatus(false, true);
            // No due time is given, so the timer does not fire until Change arms it.
            _sendUpdateTimer = new Timer(TimerFunc);
            _clickController = clickController;
            _clickController.BaseStationStatusChanged += BaseStationStatusChanged;
            _clickController.KeypadCountChanged += KeypadCountChanged;
        }
        
        public List<AccessPoint> GetAccessPointList()
        {
            lock (this)
            {
                // A single access point is reported only while connected. Its identifier is read
                // from the controller, and the keypad count is used as both the in-use and the
                // total device count.
                if (_baseStationStatus.Status == BaseStationStatus.StatusEnum.Connected)
                {
                    return new List<AccessPoint> {new AccessPoint(){Identifier = _clickController.BaseStationStatus.Id, Location = "", 
                            InUseAttachedDevices = _numKeypads, TotalAttachedDevices = _numKeypads}};
                }
                // Any other base station status yields an empty list rather than null.
                return new List<AccessPoint>();
            }
        }

        public FeatureStatusEvent GetFeatureStatusEvent()
        {
            // Monitor locks are reentrant, so BaseStationStatusChanged can call this while already
            // holding the lock.
            lock (this)
            {
                return new FeatureStatusEvent(_hubUID, _featureStatus); 
            }
        }

        public List<bool> QueryIdentityAvailability(List<IIdentity> identities)
        { // Not supported - and won't be
            // Returns null, not an empty list, so callers must handle null.
            return null;
        }

        public List<DeviceIdentitiesCollection> GetDeviceIdentitiesCollections()
        { // Not supported
            return new List<DeviceIdentitiesCollection>();
        }

        public APIMethodInvocationResult SimulateAuthentication(OptionalIdentityType identityToSimulate)
        { // Not supported
            // Gives the same ParameterInvalid result for every input.
            return new APIMethodInvocationResult(APIMethodInvocationResultType.ParameterInvalid);
        }

        private void BaseStationStatusChanged(object sender, EventArgs<BaseStationStatus> e)
        {
            lock (this)
            {
                _baseStationStatus = e.Payload;
                _baseStationLicensed = e.Payload.IsLicensed;
                _baseStationMaxLicensedHandsets = e.Payload.LicensedHandsetLimit;
                if (!_timerRunning)
                {
                    // A due time of 0 fires straight away on a thread-pool thread, but TimerFunc
                    // blocks on the lock until this handler returns.
                    _sendUpdateTimer.Change(0, Timeout.Infinite);
                    _timerRunning = true;
                }
                _featureStatus.Licenced = _baseStationLicensed;
                _featureStatus.LicensedDeviceLimit = _baseStationMaxLicensedHandsets;
                // Subscribers run while the lock is held.
                PublishSubscriptionEvent(GetFeatureStatusEvent());
            }
        }

        private void UpdateAccessPointList()
        { 
            lock (this)
            {
                AccessPointListUpdateEvent(GetAccessPointList());
            }
        }
        
        private void KeypadCountChanged(object sender, EventArgs<uint> numKeypads)
        {
            lock (this)
            {
                _numKeypads = numKeypads.Payload;
                if (!_timerRunning)
                {
                    // The list is built when the timer fires, so counts of 3, 4 and 5 arriving
                    // within the 3 seconds send one update reporting 5.
                    _sendUpdateTimer.Change(3000, Timeout.Infinite); // Delay sending because dongle sends this event every time a packet is received
                    _timerRunning = true;
                }
            }
        }

        public void Dispose()
        {
            // Unsubscribing before disposing the timer stops the handlers from arming a timer that
            // has been disposed.
            _clickController.BaseStationStatusChanged -= BaseStationStatusChanged;
            _clickController.KeypadCountChanged -= KeypadCountChanged;
            _sendUpdateTimer.Dispose();
        }

        private void TimerFunc(object state)
        {
            lock (this)
            {
                UpdateAccessPointList(); // Needs to be done here or disposal of timer will deadlock
                // Cleared after the update is sent, so the next change can arm the timer again.
                _timerRunning = false;
            }
        }
    }
}
