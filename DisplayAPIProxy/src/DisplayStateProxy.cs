/*
 * Adds to a display hub proxy the state needed to tell whether this client still owns the hub's
 * modal display. The display calls record the handle the hub returned. The proxy then moves
 * through Open, Requested, Locked and Lost as DisplayHubManager passes in modal-state and fault
 * events. The manager reads ModeLost and GetDeviceFeatureAvailabilityState to decide when to close
 * the display and which aggregate state to report.
 */
using System.Collections.Generic;
using SubscriptionServices;
using System.ServiceModel.Channels;
using System.ServiceModel;
using APIInterfaces;
using APIInterfaces.Display;
using APIProxiesShared;

namespace DisplayAPIProxy
{
    public class DisplayStateProxy : DisplayProxy
    {
        /// <summary>
        /// Holds the licence flag last reported by the hub's feature-status event; it stays false
        /// until such an event arrives.
        /// </summary>
        private bool _licenced;

        private bool _open;

        /// <summary>
        /// Holds the handle from this proxy's last successful display call, or 0 when none is held.
        /// The two fields below hold the last values the hub reported in a ModalStateEvent.
        /// </summary>
        private uint _requestedModeHandle;
        private uint _currentModeHandle;
        private bool _featureIsInUse;

        /// <summary>
        /// Open means nothing has been requested. Requested means a display call succeeded but the
        /// hub has not yet reported that handle as current; Locked means it has. Lost means the hub
        /// moved to another handle, or the connection faulted while Locked.
        /// </summary>
        private HandleLockState _handleLockState;

        internal DisplayStateProxy(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, bool retryIfInitialSubscribeFails)
            : base(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, retryIfInitialSubscribeFails)
		{
            // Every constructor ends here, so all three start in the Open state with no handle.
            Initialise();
		}

        internal DisplayStateProxy(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, string endpointConfigurationName, string remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubUid, subscriberName, callbackObject, eventTypeNames, endpointConfigurationName, remoteAddress, retryIfInitialSubscribeFails)
		{
            Initialise();
		}

        internal DisplayStateProxy(string hubUid, string subscriberName, ISubscriptionEvent callbackObject, List<string> eventTypeNames, Binding binding, EndpointAddress remoteAddress, bool retryIfInitialSubscribeFails)
            : base(hubUid, subscriberName, callbackObject, eventTypeNames, binding, remoteAddress, retryIfInitialSubscribeFails)
        {
            Initialise();
        }

        public override APIMethodInvocationResult DisplayIdentity(FixedIdentityType identity, bool alert)
        {
            APIMethodInvocationResult result = base.DisplayIdentity(identity, alert);

            // Set the handle lock state
            if (result.Result == APIMethodInvocationResultType.Success)
            {
                _requestedModeHandle = result.Handle;
                _handleLockState = HandleLockState.Requested;
            }
            else
            {
                _requestedModeHandle = 0;
                _handleLockState = HandleLockState.Open;
            }

            return result;
        }

        public override APIMethodInvocationResult DisplayMessages(List<MessageInformation> messages)
        {
            APIMethodInvocationResult result = base.DisplayMessages(messages);


            // Set the handle lock state
            if (result.Result == APIMethodInvocationResultType.Success)
            {
                _requestedModeHandle = result.Handle;
                _handleLockState = HandleLockState.Requested;
            }
            else
            {
                _requestedModeHandle = 0;
                _handleLockState = HandleLockState.Open;
            }

            return result;
        }

        public override APIMethodInvocationResult DisplayScores(List<ScoreInformation> scores)
        {
            APIMethodInvocationResult result =  base.DisplayScores(scores);

            // Set the handle lock state
            if (result.Result == APIMethodInvocationResultType.Success)
            {
                _requestedModeHandle = result.Handle;
                _handleLockState = HandleLockState.Requested;
            }
            else
            {
                _requestedModeHandle = 0;
                _handleLockState = HandleLockState.Open;
            }

            return result;
        }
        
        public void CloseModalDisplay()
        {
            // Handle 0 means no display was accepted, so nothing is sent. The handle is kept after
            // the close until a modal event or a new display call replaces it.
            if (_requestedModeHandle != 0)
                base.CloseModalDisplay(_requestedModeHandle);
        }

        public void HandleFeatureStatusUpdate(FeatureStatus featureStatus)
        {
            _licenced = featureStatus.Licenced;
            _open = featureStatus.Open;
        }

        public void HandleModeHandleUpdate(ModalStateEvent mse)
        {
            _currentModeHandle = mse.ModeHandle;
            _featureIsInUse = mse.FeatureInUse;

            // Example: DisplayMessages returns handle 7, giving Requested. A ModalStateEvent with
            // handle 7 gives Locked, and a later one with handle 9 gives Lost and clears the
            // handle. In the Open and Lost states an event only updates the stored values.
            switch (_handleLockState)
            {
                // A non-matching handle while Requested leaves the state unchanged until a later
                // event matches.
                case HandleLockState.Requested:
                    // this activation
                    if (_currentModeHandle == _requestedModeHandle)
                    {
                        _handleLockState = HandleLockState.Locked;
                    }
                    break;
                case HandleLockState.Locked:
                    // lost lock
                    if (_requestedModeHandle != _currentModeHandle)
                    {
                        _handleLockState = HandleLockState.Lost;
                        _requestedModeHandle = 0;
                    }
                    break;
            }
        }

        public void HandleFaulted()
        {
            // Only a held lock can be lost; a fault while Requested or Open changes nothing.
            if (_handleLockState == HandleLockState.Locked)
            {
                _handleLockState = HandleLockState.Lost;
            }
        }

        public bool GetHubFeatureLicenced()
        {
            return (Subscribed && _licenced);
        }

        public bool HandleMatches(uint handle)
        {
            return (_requestedModeHandle != 0 && _requestedModeHandle == handle);
        }

        public FeatureUsageState GetDeviceFeatureAvailabilityState()
        {
            if (Subscribed)
            {
                // are we the current feautre user
                if (_featureIsInUse)
                {
                    // Ownership is judged by comparing handles, so with both handles at 0 and the
                    // feature in use the result is InUseByThis.
                    if (_requestedModeHandle == _currentModeHandle)
                    {
                        return FeatureUsageState.InUseByThis;
                    }
                    return FeatureUsageState.InUseByOther;
                }
                return FeatureUsageState.Available;
            }
            return FeatureUsageState.Unavailable;
        }

        public bool ModeLost()
        {
            return _handleLockState == HandleLockState.Lost;
        }

        private void Initialise()
        {
            _licenced = false;
            _open = false;

            _requestedModeHandle = 0;
            _currentModeHandle = 0;
            _featureIsInUse = false;

            _handleLockState = HandleLockState.Open;
        }
    }
}
