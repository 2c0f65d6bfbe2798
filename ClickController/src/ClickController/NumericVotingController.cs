/*
 * Runs a numeric range vote as one mode among several. A request checks the range and the licence,
 * starts a question on the click controller and asks the mode controller for the NumericVote mode,
 * whose handle arrives later through ModeChangedEvent. Base-station status events keep the licence
 * state in _featureStatus current. While the mode is held, keypad data events become single
 * results, filtered by range and by a per-vote handset count. A vote must be opened before keypad
 * data is scored, because the range bounds and the handset limit are set only there.
 */
using APIInterfaces;
using APIInterfaces.NumericVoting;
using ClickController;
using Talrelia.Diagnostics;
using SharedControllerInterfaces;
using SubscriptionServices;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ClickController
{
    public class NumericVotingController : INumericVoteController, ISubscriptionPublisher, IModeChangeCallback, IDisposable
    {

        private ClickController _clickController;
        private FeatureStatus _featureStatus;
        private SupportedIdentitiesEvent _supportedIdentities;
        private string _hubUid;
        private bool _featureHasMode;
        private IModeController _modeController;
        private uint _modeHandle;
        private BaseStationStatus _basestationStatus;
        /// <summary>
        /// Given the licensed limit each time a vote opens and reset on every mode change. A false
        /// return from AddHandset sends that keypad to the licence-exceeded list instead of the
        /// results.
        /// </summary>
        private LicensingHelpers.HandsetCounter _handsetCounter = new LicensingHelpers.HandsetCounter();
        /// <summary>
        /// True when the top of the range is above 9, e.g. 0–15 gives true and 1–9 gives false; the
        /// same flag is passed to BeginQuestion on open and again on reconnect.
        /// </summary>
        private bool _isMultiDigitVote;
        private int _rangeLow;
        private int _rangeHigh;

        /// <summary>
        /// The empty delegate means the event can be raised without a null check even when nobody
        /// has subscribed.
        /// </summary>
        public event SubscriptionEventPayload PublishSubscriptionEvent = delegate { };


        /// <summary>
        /// The licence fields in _featureStatus keep their constructed values until the first
        /// base-station status event overwrites them, so the licence check in
        /// RequestOpenModalRangeVote depends on that event having arrived.
        /// </summary>
        public NumericVotingController(IHubUID uidProvider, IModeController modeController, ClickController clickController)
        {
            _clickController = clickController;

            _basestationStatus = new BaseStationStatus();

            _modeController = modeController;
            _hubUid = uidProvider.GetHubUID();
            _featureStatus = new FeatureStatus(false, true);
            _supportedIdentities = new SupportedIdentitiesEvent(_hubUid, FixedIdentityType.Index | FixedIdentityType.CustomerId, OptionalIdentityType.None);

            _clickController.BaseStationStatusChanged += (sender, e) => BaseStationStatusChanged(e.Payload);
            _clickController.KeypadDataReceived += (sender, e) => KeypadDataReceived(e.Payload);
            _modeController.SubscribeForModeChangeEvent(this);
        }

        #region INumericVoteController Members

        public NumericVotingCapabilitiesEvent GetCapabilities()
        {
            // The same fixed capability values are returned on every call, whatever the current
            // licence or mode.
            return new NumericVotingCapabilitiesEvent(_hubUid,
                                                        0,
                                                        10000000,
                                                        0);
        }

        public SupportedIdentitiesEvent GetSupportedIdentities()
        {
            return _supportedIdentities;
        }

        public FeatureStatusEvent GetFeatureStatus()
        {
            return new FeatureStatusEvent(_hubUid, _featureStatus);
        }

        public ModalStateEvent GetModalState()
        {
            return new ModalStateEvent(_hubUid, _featureHasMode, _modeHandle);
        }

        /// <summary>
        /// Checks run in order and the first failure returns: (5, 3) fails the order check, (-2, 4)
        /// fails the sign check, and any identity option other than None is refused. (0, 15) passes
        /// and becomes a multi-digit vote. Range and limit are stored before the mode is requested,
        /// and the RequestMode result is what the caller gets back.
        /// </summary>
        public APIMethodInvocationResult RequestOpenModalRangeVote(int rangeLow, int rangeHigh, OptionalIdentityType requiredIdentityOption, string caption)
        {
            Log.Info(string.Format("RequestOpenModalRangeVote - low {0}. high {1}. Identity {2}. Caption {3}", rangeLow, rangeHigh, requiredIdentityOption, caption));

            if (!_featureStatus.Licenced)
            {
                Log.Info("Failed - unlicensed");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.OperationFailed);
            }

            if (rangeHigh < rangeLow)
            {
                Log.Info("Failed - invalid param (range1)");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.InvalidPassedParameter);
            }

            if ((rangeHigh < 0) || (rangeLow < 0))
            {
                Log.Info("Failed - invalid param (range2)");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.InvalidPassedParameter);
            }

            if (requiredIdentityOption != OptionalIdentityType.None)
            {
                Log.Info("Failed - invalid param - identity not supported");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.InvalidPassedParameter);
            }

            _rangeLow = rangeLow;
            _rangeHigh = rangeHigh;

            _isMultiDigitVote = rangeHigh > 9;

            // The limit comes from the latest base-station status, so a status event that arrives
            // mid-vote does not change the count already in force.
            _handsetCounter.NumLicensedHandsets = _featureStatus.LicensedDeviceLimit.Value;

            // _featureHasMode becomes true here, before the mode is granted, so keypad data is
            // scored straight away. ModeChangedEvent later sets it again from the feature that
            // actually got the mode.
            _clickController.BeginQuestion(_isMultiDigitVote, false);
            _featureHasMode = true;
            return new APIMethodInvocationResult(_modeController.RequestMode(Feature.NumericVote));
        }

        public bool CloseModalRangeVote(uint handle)
        {
            Log.Info("CloseModalRangeVote");

            // Only the handle from the last ModeChangedEvent is released. Because of
            // short-circuiting, a mismatched handle returns false without calling ReleaseMode.
            return _modeHandle == handle && _modeController.ReleaseMode(handle);
        }

        public APIMethodInvocationResult RequestNumericRangeVoteSimulation(uint handle, uint respondTimeWait, uint respondTimeMax, int rangeLow, int rangeHigh)
        {
            // Refused for any arguments.
            Log.Info("RequestNumericRangeVoteSimulation - NOT SUPPORTED");
            return new APIMethodInvocationResult(APIMethodInvocationResultType.InvalidPassedParameter);
        }

        #endregion

        #region IModeChangeCallback Members

        /// <summary>
        /// Runs before the mode switches. The handset count is cleared for any feature, so each
        /// vote starts from zero, and GetNewResponses is called only when the feature argument is
        /// NumericVote.
        /// </summary>
        public void ModeChangingEvent(Feature feature, uint previousModeHandle)
        {
            Log.Info("ModeChangingEvent - " + feature);

            _handsetCounter.Reset();

            if (feature == Feature.NumericVote)
            {
                _clickController.GetNewResponses();
            }

        }

        public void ModeChangedEvent(Feature feature, uint newModeHandle)
        {
            Log.Info("ModeChangedEvent - " + feature);

            // Keeps the new handle for CloseModalRangeVote and the results events. A switch to any
            // other feature clears _featureHasMode, so KeypadDataReceived stops scoring.
            _modeHandle = newModeHandle;
            _featureHasMode = feature == Feature.NumericVote;
            PublishSubscriptionEvent(GetModalState());
        }
        #endregion


        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// On a change into Connected while the mode is held, such as a reconnect mid-vote, the
        /// question is started again with true as the second argument. The comparison reads the
        /// previous status, so it must run before the assignment below.
        /// </summary>
        private void BaseStationStatusChanged(BaseStationStatus e)
        {
            if (e.Status == BaseStationStatus.StatusEnum.Connected && _basestationStatus.Status != BaseStationStatus.StatusEnum.Connected && _featureHasMode)
                _clickController.BeginQuestion(_isMultiDigitVote, true);

            _basestationStatus = e;
            // Every status event overwrites all licence fields and republishes them, so the values
            // always match the latest status.
            _featureStatus.Open = true;
            _featureStatus.Licenced = e.IsLicensed;
            _featureStatus.LicensedDeviceLimit = e.LicensedHandsetLimit;
            _featureStatus.RemainingLicenceDays = (uint?)e.RemainingDays;

            PublishSubscriptionEvent(GetFeatureStatus());
        }
    
        /// <summary>
        /// Keypad data is ignored unless the mode is held. With a range of 1–5, "3" scores 3, while
        /// "7" and "abc" both score -1. Out-of-range handsets are still counted against the
        /// licence, because counting happens before the range check.
        /// </summary>
        private void KeypadDataReceived(List<TalreliaClickKeypad> keypads)
        {
            if (_featureHasMode)
            {
                Log.Info("KeypadDataReceived for numeric vote");
              
                List<NumericSingleResult> singleResults = new List<NumericSingleResult>();
                List<string> exceedingHandsets = new List<string>(); 
                foreach (TalreliaClickKeypad keypad in keypads)
                {
                    Log.Info(string.Format("Received {0} from {1} ({2})", keypad.Response, keypad.SerialNumber, keypad.KeypadId));
                    
                    string responseString = keypad.Response;
                    int response;
                    
                    if (!int.TryParse(responseString, out response))
                    {
                        response = -1;
                    }

                    if (_handsetCounter.AddHandset(keypad.SerialNumber))
                    {
                        if (response < _rangeLow || response > _rangeHigh)
                        {
                            response = -1;
                        }

                        // The X format turns an integer serial such as 255 into "FF". The exceeded
                        // list uses the same format, so a handset has the same UID in both events.
                        NumericSingleResult nsr = new NumericSingleResult { UID = string.Format("{0, 0:X}", keypad.SerialNumber), Value = response, VoteTimer = (uint)keypad.TimeStamp, CustomerId = 0 };

                        nsr.Identities.Add(new IndexIdentity((ushort)keypad.KeypadId));

                        singleResults.Add(nsr);
                    }
                    else
                    {
                        exceedingHandsets.Add(string.Format("{0, 0:X}", keypad.SerialNumber)); // exceeding number of licensed handsets.
                        Log.Info("!!! Licenses exceeded - " + keypad.SerialNumber);
                    }
                }

                // One results event goes out per batch, even an empty one; the licence-exceeded
                // event follows only when at least one handset was refused.
                PublishSubscriptionEvent( new SingleResultsEvent(_hubUid, 0, _modeHandle, singleResults));

                if (exceedingHandsets.Count > 0)
                {
                    PublishSubscriptionEvent(new LicensesExceededEvent(_hubUid, 0, 0, exceedingHandsets));
                }
            }
        }
    }
}
