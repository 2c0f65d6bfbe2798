/*
 * Runs a multiple-choice vote on the Click receiver. RequestOpenModalMultiChoiceVote validates a
 * request, stores its shape, starts the question through ClickController and asks the mode
 * controller for the MultiChoiceVote mode. The mode controller's ModeChangingEvent and
 * ModeChangedEvent calls then store the handle, set whether this feature holds the mode and
 * publish the modal state. While the feature holds the mode, each batch of keypad data from
 * ClickController is parsed, checked against the stored choice count and response limits, and
 * counted against the licensed handsets. The results are published as one event, and keypads over
 * the licence limit go in a separate licences-exceeded event. Receiver status changes update the
 * published feature status and restart the question when the receiver reconnects during a vote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIInterfaces;
using APIInterfaces.MultiChoiceVoting;
using Talrelia.Diagnostics;
using SharedControllerInterfaces;
using SubscriptionServices;

namespace ClickController
{
    public class MultiChoiceVotingController : IMultiChoiceVotingController, IModeChangeCallback, IDisposable
    {
        /// <summary>
        /// Starts with an empty delegate, so raising the event with no subscribers does nothing
        /// instead of throwing a NullReferenceException.
        /// </summary>
        public event SubscriptionEventPayload PublishSubscriptionEvent = delegate { };

        private ClickController _clickController;
        private FeatureStatus _featureStatus;
        private SupportedIdentitiesEvent _supportedIdentities;
        private string _hubUid;
        private bool _featureHasMode;
        /// <summary>
        /// Counts the distinct keypads seen in the current mode against the licensed handset limit,
        /// which is set when a vote opens. ModeChangingEvent resets it, and a false from AddHandset
        /// puts the keypad in the licences-exceeded list.
        /// </summary>
        private LicensingHelpers.HandsetCounter _handsetCounter = new LicensingHelpers.HandsetCounter();
        /// <summary>
        /// True when there are more than 9 choices; each keypad response is then parsed as one
        /// whole number instead of one choice per digit.
        /// </summary>
        private bool _isMultiDigitSingleResponseVote;
        private IModeController _modeController;
        /// <summary>
        /// Written only by ModeChangedEvent, whichever feature took the mode;
        /// CloseModalMultiChoiceVote releases the mode only for a handle equal to this one.
        /// </summary>
        private uint _modeHandle;
        /// <summary>
        /// The previous receiver status, kept so BaseStationStatusChanged can tell a change into
        /// Connected from a repeated Connected report.
        /// </summary>
        private BaseStationStatus _basestationStatus;
        /// <summary>
        /// Sent to the receiver with BeginQuestion; true when more than one response is allowed or
        /// there are more than 9 choices, e.g. 5 choices with up to 2 responses, or 12 choices with
        /// 1.
        /// </summary>
        private bool _isMultiDigitVote;
        /// <summary>
        /// The shape of the open vote, stored by RequestOpenModalMultiChoiceVote and used to check
        /// every keypad response.
        /// </summary>
        private byte _numChoices;
        private byte _minNumResponses;
        private byte _maxNumResponses;

        public MultiChoiceVotingController(IHubUID uidProvider, IModeController modeController, ClickController clickController)
        {
            _clickController = clickController;
            _basestationStatus = new BaseStationStatus();
            _modeController = modeController;
            _hubUid = uidProvider.GetHubUID();
            _featureStatus = new FeatureStatus(false, true);
            _supportedIdentities = new SupportedIdentitiesEvent(_hubUid, FixedIdentityType.Index, OptionalIdentityType.None);

            _clickController.BaseStationStatusChanged += BaseStationStatusChanged;
            _clickController.KeypadDataReceived += KeypadDataReceived;

            // Registers this object so the mode controller's ModeChangingEvent and
            // ModeChangedEvent calls reach it.
            _modeController.SubscribeForModeChangeEvent(this);
        }
        
        public MultiChoiceVotingCapabilitiesEvent GetCapabilities()
        {
            return new MultiChoiceVotingCapabilitiesEvent(_hubUid, 99, 9, 0);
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
        /// Checks run in order, and the first failure returns without changing any state: licence,
        /// 'MUST_SPLIT', more than 9 choices with several responses, response bounds, more
        /// responses than choices, no choices, and any identity option. Only a request that passes
        /// stores the vote shape, starts the question and asks for the mode.
        /// </summary>
        public APIMethodInvocationResult RequestOpenModalMultiChoiceVote(List<string> choices, byte minNumResponses, byte maxNumResponses,
                                                        MultiChoiceVotingFlags flags, OptionalIdentityType requiredIdentityOption, 
                                                        string shortCaption, string longCaption, string isSplittable, string howSplitVotesAreEntered)
        {
            Log.Info(string.Format("RequestOpenModalMultiChoiceVote - numChoices {0}. minNumResponses {1}. maxNumResponses {2}. flags {3}, Identity {4}. Caption {5}.", 
                                       choices.Count, minNumResponses, maxNumResponses, flags, requiredIdentityOption, shortCaption));

            if (!_featureStatus.Licenced)
            {
                Log.Info("Failed - unlicensed");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.BaseStationIsUnlicensed);
            }

            if (isSplittable == "MUST_SPLIT")
            {
                Log.Info("Failed - Voter keypads do not support 'Must Split' election questions");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.BaseStationHardwareFault,
                    "Voter keypads do not support 'Must Split' election questions");
            }

            // With more than one response, each choice is read as one digit, so only choices 1 to
            // 9 can be entered. A single response can go past 9 because it is read as a whole
            // number.
            if (maxNumResponses > 1 && choices.Count > 9)
            {
                Log.Info("Failed - invalid param (multichoice>9");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.ParameterInvalid);
            }

            // Example: min 2 with max 1 fails, as does 0 for either; min 1 with max 3 passes.
            if (maxNumResponses < minNumResponses || maxNumResponses < 1 || minNumResponses < 1)
            {
                Log.Info("Failed - invalid param (resp)");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.ParameterInvalid);
            }

            if (maxNumResponses > choices.Count)
            {
                Log.Info("Failed - invalid param (choices)");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.ParameterInvalid);
            }

            if (choices.Count < 1)
            {
                Log.Info("Failed - invalid param (choices2)");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.ParameterInvalid);
            }

            if (requiredIdentityOption != OptionalIdentityType.None)
            {
                Log.Info("Failed - invalid param - identity not supported");
                return new APIMethodInvocationResult(APIMethodInvocationResultType.ParameterInvalid);
            }

            _numChoices = (byte)choices.Count;
            _minNumResponses = minNumResponses;
            _maxNumResponses = maxNumResponses;
            _isMultiDigitSingleResponseVote = _numChoices > 9;
            _isMultiDigitVote = maxNumResponses > 1 || _numChoices > 9;
            // The handset counter takes the device limit from the last reported base station
            // status.
            _handsetCounter.NumLicensedHandsets = _featureStatus.LicensedDeviceLimit.Value;
            // The question is started and _featureHasMode set before the mode is requested;
            // ModeChangedEvent then sets _featureHasMode from the feature that actually receives
            // the mode.
            _clickController.BeginQuestion(_isMultiDigitVote, false);
            _featureHasMode = true;

            // The result carries the value RequestMode returns; _modeHandle itself is set only
            // when ModeChangedEvent arrives.
            return new APIMethodInvocationResult(_modeController.RequestMode(Feature.MultiChoiceVote));
        }

        // Not going to implement - brick does this
        public APIMethodInvocationResult RequestMultiChoiceVoteSimulation(uint handle, uint respondTimeWait, uint respondTimeMax, uint numResponses) 
        {
            Log.Info("RequestNumericRangeVoteSimulation - NOT SUPPORTED");
            return new APIMethodInvocationResult(APIMethodInvocationResultType.ParameterInvalid);
        }

        public CloseModalMultiChoiceReturnValue CloseModalMultiChoiceVote(uint handle)
        {
            Log.Info("CloseModalMultiChoiceVote");
            CloseModalMultiChoiceReturnValue returnValue = new CloseModalMultiChoiceReturnValue();

            // A handle other than the one last delivered by ModeChangedEvent is refused without
            // calling ReleaseMode.
            if (_modeHandle == handle)
            {
                returnValue.IsClosedSuccessfully = _modeController.ReleaseMode(handle);
            }
            else
            {
                returnValue.IsClosedSuccessfully = false;
            }

            return returnValue;
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Runs on every mode change, whatever the feature, so the handset count starts again from
        /// zero. New responses are requested from ClickController only when the feature is
        /// MultiChoiceVote.
        /// </summary>
        public void ModeChangingEvent(Feature feature, uint previousModeHandle)
        {
            Log.Info("ModeChangingEvent - " + feature);
            _handsetCounter.Reset();

            if (feature == Feature.MultiChoiceVote)
            {
                _clickController.GetNewResponses();
            }
        }

        public void ModeChangedEvent(Feature feature, uint newModeHandle)
        {
            Log.Info("ModeChangedEvent - " + feature);
            _modeHandle = newModeHandle;
            // Any other feature taking the mode clears the flag, which stops KeypadDataReceived
            // from handling keypad data; subscribers get the new modal state either way.
            _featureHasMode = (feature == Feature.MultiChoiceVote);
            PublishSubscriptionEvent(GetModalState());
        }

        private void BaseStationStatusChanged(object sender, EventArgs<BaseStationStatus> e)
        {
            // The old status is compared before it is overwritten below, so only a change into
            // Connected restarts the question. Disconnected then Connected calls BeginQuestion,
            // while a second Connected report does not.
            if (e.Payload.Status == BaseStationStatus.StatusEnum.Connected && _basestationStatus.Status != BaseStationStatus.StatusEnum.Connected)
            {
                //Only send the question if IWB VM have put modes in the basestation
                if (_featureHasMode)
                {
                    _clickController.BeginQuestion(_isMultiDigitVote, true);
                }
            }

            _basestationStatus = e.Payload;
            // Every status report marks the feature open and copies the licence state, device
            // limit and remaining days from the receiver before publishing the feature status.
            _featureStatus.Open = true;
            _featureStatus.Licenced = e.Payload.IsLicensed;
            _featureStatus.LicensedDeviceLimit = e.Payload.LicensedHandsetLimit;
            _featureStatus.RemainingLicenceDays = e.Payload.RemainingDays;
            PublishSubscriptionEvent(GetFeatureStatus());
        }

        private void KeypadDataReceived(object sender, EventArgs<List<TalreliaClickKeypad>> keypads)
        {
            // Keypad data is ignored unless this feature holds the mode.
            if (_featureHasMode)
            {
                Log.Info("KeypadDataReceived for multichoice vote");

                List<MultiChoiceResults> multiResults = new List<MultiChoiceResults>();
                List<string> excessResults = new List<string>();

                foreach (TalreliaClickKeypad keypad in keypads.Payload)
                {
                    Log.Info(string.Format("Received {0} from {1} ({2})", 
                                                      keypad.Response, keypad.SerialNumber, keypad.KeypadId));

                    string responseStr = keypad.Response;
                    // '*' and '!' are removed from the response before any parsing.
                    responseStr = responseStr.Replace("*", null);
                    responseStr = responseStr.Replace("!", null);

                    List<byte> responses = new List<byte>();
                    // A multi-digit single response is parsed whole: "12" gives [12], while text
                    // that is not a byte, such as "300" or "1a", gives [0], which then fails the
                    // range check. An empty string gives no response.
                    if (_isMultiDigitSingleResponseVote)
                    {
                        if (!string.IsNullOrEmpty(responseStr))
                        {
                            byte value;
                            responses.Add(Byte.TryParse(responseStr, out value) ? value : (byte)0);    
                        }
                    }
                    else
                    {
                        // Otherwise each character is one choice: "31" gives [3, 1], and a
                        // non-digit character gives 0.
                        foreach (char c in responseStr)
                        {
                            byte digit;
                            responses.Add(Byte.TryParse(c.ToString(), out digit) ? digit : (byte)0);
                        }
                    }

                    if (_handsetCounter.AddHandset(keypad.SerialNumber))
                    {
                        // A response is kept only if its count lies between the minimum and the
                        // maximum, each choice lies in 1 to _numChoices, and no choice repeats.
                        // With 4 choices and up to 2 responses, "42" is kept, while "44" and "5"
                        // are cleared.
                        bool isValid = responses.Count >= _minNumResponses && responses.Count <= _maxNumResponses;
                        if (isValid)
                        { // Make sure in range
                            foreach (byte response in responses)
                            {
                                if (response > _numChoices || response < 1)
                                {
                                    isValid = false;
                                    break;
                                }
                            }
                        }
                        if (isValid)
                        { // Make sure unique
                            isValid = responses.Distinct().Count() == responses.Count;
                        }
                        if (!isValid)
                        { 
                            // An invalid entry is still reported for the keypad, with zero
                            // responses.
                            responses.Clear(); // invalid - no responses
                        }
                        MultiChoiceResults result = new MultiChoiceResults
                                                             {
                                                                 UID = string.Format("{0, 0:X}",keypad.SerialNumber),
                                                                 NumResponses = (byte) responses.Count,
                                                                 Responses = responses,
                                                                 VoteTimer = (uint)keypad.TimeStamp,
                                                                 CustomerId = 0
                                                             };
                        // The keypad's index is its identity, matching the Index identity type
                        // this controller advertises.
                        result.Identities.Add(new IndexIdentity((ushort)keypad.KeypadId));
                        multiResults.Add(result);
                    }
                    else
                    {
                        excessResults.Add(string.Format("{0, 0:X}",keypad.SerialNumber));
                        Log.Info("!!! Licenses exceeded -"  + keypad.SerialNumber);
                    }
                }
                // The results event is sent even when every keypad in the batch was over the
                // licence limit and the list is empty.
                PublishSubscriptionEvent(new MultiChoiceResultsEvent(_hubUid, 0, _modeHandle, multiResults));
                if (excessResults.Count > 0)
                { // Don't send licenses exceeded event with zero length serial number array
                    PublishSubscriptionEvent(new LicensesExceededEvent(_hubUid, 0, 0, excessResults));
                }
            }
        }

        public APIMethodInvocationResult RequestMultiChoiceVoteSimulationWithoutHandsets(uint baseStation, string location, 
                                                uint respondTimeWait, uint respondTimeMax, uint numberOfChoices, 
                                                uint minNumberResponses, uint maxNumberResponses, uint numberOfVotesToSimulate)
        {
            return null;
        }

        public void MultiChoiceVoteRefreshResponse(uint handle, List<MultiChoiceVoteRefresh> acks)
        {
            
        }
    }
}
