/*
 * Grants one active Feature mode at a time to WCF callers, each grant identified by a handle, and
 * notifies every registered IModeChangeCallback before and after each switch. RequestMode always
 * succeeds and pre-empts the current holder. It ties the mode to the caller's channel so that a
 * fault or close of that channel releases the mode. ReleaseMode acts only when given the current
 * handle. Standby is the idle state and is reported with handle 0.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ClickController
{
    public class ModeController : IModeController
    {
        private Feature _currentFeature;
        private uint _handle;
        /// <summary>
        /// Subscribers are added by SubscribeForModeChangeEvent, and this class does not remove
        /// them.
        /// </summary>
        private List<IModeChangeCallback> _modeChangeEventCallbacks;
        private IContextChannel _currentModeRequestChannel;

        public ModeController()
        {
            _modeChangeEventCallbacks = new List<IModeChangeCallback>();
            // Starting at 1 keeps 0 free to mean Standby, or no mode.
            _handle = 1;
            _currentFeature = Feature.Standby;
        }

        public uint RequestMode(Feature feature)
        {
            // When idle, subscribers are told the previous handle was 0.
            uint previousHandle = (_currentFeature == Feature.Standby) ? 0 : _handle;
            _handle++;
            // Wraparound skips 0: after uint.MaxValue the increment gives 0, which is replaced by
            // 1.
            if (_handle == 0)
            {
                _handle = 1;
            }

            lock (this)
            {
                // Detaching from the previous requester's channel stops its later close from
                // releasing the new holder's mode.
                if (_currentModeRequestChannel != null)
                {
                    _currentModeRequestChannel.Faulted -= CurrentModeRequestChannelClosedOrFaulted;
                    _currentModeRequestChannel.Closed -= CurrentModeRequestChannelClosedOrFaulted;
                }

                // Must be called inside a WCF service operation, where OperationContext.Current is
                // set.
                _currentModeRequestChannel = OperationContext.Current.Channel;
                _currentModeRequestChannel.Faulted += CurrentModeRequestChannelClosedOrFaulted;
                _currentModeRequestChannel.Closed += CurrentModeRequestChannelClosedOrFaulted;
            }
            // Subscribers first see the outgoing feature and handle, then the new feature and
            // handle.
            PublishModeChangingEventToAllSubscribers(_currentFeature, previousHandle);
            _currentFeature = feature;
            PublishModeChangedEventToAllSubscribers(_currentFeature, _handle);

            return _handle;
        }

        public bool ReleaseMode(uint handle)
        {
            // A pre-empted holder's handle no longer matches, so its release is refused and
            // returns false.
            if (_handle == handle)
            {
                _currentFeature = Feature.Standby;

                lock (this)
                {
                    if (_currentModeRequestChannel != null)
                    {
                        _currentModeRequestChannel.Faulted -= CurrentModeRequestChannelClosedOrFaulted;
                        _currentModeRequestChannel.Closed -= CurrentModeRequestChannelClosedOrFaulted;
                        _currentModeRequestChannel = null;
                    }
                }

                // Subscribers get the released handle and then handle 0 with Standby.
                PublishModeChangingEventToAllSubscribers(Feature.Standby, handle);
                PublishModeChangedEventToAllSubscribers(Feature.Standby, 0);

                return true;
            }
            else
            {
                return false;
            }
        }

        public void SubscribeForModeChangeEvent(IModeChangeCallback callbackInstance)
        {
            _modeChangeEventCallbacks.Add(callbackInstance);
        }

        public void Dispose()
        {
            
        }

        private void PublishModeChangingEventToAllSubscribers(Feature feature, uint previousModeHandle)
        {
            foreach(IModeChangeCallback callbackInstance in _modeChangeEventCallbacks)
            {
                callbackInstance.ModeChangingEvent(feature, previousModeHandle);
            }
        }
        private void PublishModeChangedEventToAllSubscribers(Feature feature, uint newModeHandle)
        {
            foreach (IModeChangeCallback callbackInstance in _modeChangeEventCallbacks)
            {
                callbackInstance.ModeChangedEvent(feature, newModeHandle);
            }
        }

        // If the mode request channel faults or closes, we need to exit the mode
        private void CurrentModeRequestChannelClosedOrFaulted(object sender, EventArgs e)
        {
            // Passing the current handle makes the release match. Handlers are attached only to
            // the current requester's channel, so this ends that requester's mode.
            ReleaseMode(_handle);
        }
    }
}
