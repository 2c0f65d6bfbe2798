/*
 * Turns display requests for handsets into command frames and queues them, so the basestation
 * router can pull them one at a time through the background-priority callback registered in the
 * constructor. Every command is queued five times in a row. A text message becomes a first command
 * plus numbered follow-on parts that share one message number. For a modal display the controller
 * records which handset addresses show it and under which message number, so the next modal call
 * or CloseModalDisplay can queue clear commands for exactly those. A nonzero handle names the
 * current modal display to callers and subscribers.
 */
using BasestationRouterInterface;
using Connector.RadioMessaging;
using ConnectorMessaging;
using HandsetState;
using APIInterfaces;
using APIInterfaces.Display;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Talrelia.Diagnostics;
using SharedControllerInterfaces;
using SubscriptionServices;

namespace DisplayController
{
    public class DisplayController : IDisplayController
    {
        public event SubscriptionEventPayload PublishSubscriptionEvent = delegate { };

        private FeatureStatus _featureStatus;
        private IHandsetStatusMonitor _handsetStatusMonitor;
        private IBasestationRouter _messageRouter;
        /// <summary>
        /// Message number for text messages. DisplayMessage raises it once per call, and as a byte
        /// it wraps from 255 back to 0.
        /// </summary>
        private byte _sequenceNo;
        /// <summary>
        /// Frames wait here until the router asks for them through MessageSupplierCallback, one
        /// frame per call.
        /// </summary>
        private ConcurrentQueue<byte[]> _messagesToSendQueue;
        private string _hubUID;
        private SupportedIdentitiesEvent _supportedIdentities;
        /// <summary>
        /// Handle of the current modal display; 0 means none is shown.
        /// </summary>
        private uint _modeHandle;
        /// <summary>
        /// Counter that new modal handles are taken from. It skips 0 on wrap-around, so a real
        /// handle is never 0.
        /// </summary>
        private uint _lastModeHandle;
        // the handsets the modal display is shown on, with its message number on each
        private readonly Dictionary<uint, byte> _modalHandsets = new Dictionary<uint, byte>();

        public DisplayController(IBasestationRouter messageRouter, IHandsetStatusMonitor handsetStatusMonitor, IHubUID uidProvider)
        {
            _hubUID = uidProvider.GetHubUID();

            _handsetStatusMonitor = handsetStatusMonitor;
            _featureStatus = new FeatureStatus(true, true);
            _supportedIdentities = new SupportedIdentitiesEvent(_hubUID, FixedIdentityType.Charging | FixedIdentityType.Port, OptionalIdentityType.PIN);


            _messagesToSendQueue = new ConcurrentQueue<byte[]>();
            _messageRouter = messageRouter;
            // Once this callback is registered, the router drains the queue that the display
            // methods fill.
            _messageRouter.AddBackgroundPriorityCallback(MessageSupplierCallback);
        }

        public SupportedIdentitiesEvent GetSupportedIdentities()
        {
            return _supportedIdentities;
        }

        public APIMethodInvocationResult DisplayIdentity(IIdentity identityToRouteTo, FixedIdentityType identityToDisplay, bool userCloseable, byte timeout)
        {
            try
            {
                if (userCloseable == false && timeout == 0)
                { //timeout must be non zero if the message cannot be user closed
                    return new APIMethodInvocationResult(APIMethodInvocationResultType.Error);
                }

                IdentityType identityTypeToSend;
                switch (identityToDisplay)
                {
                    case FixedIdentityType.Charging:
                        identityTypeToSend = IdentityType.ChargeConnectorIcon;
                        break;
                    case FixedIdentityType.Port:
                        identityTypeToSend = IdentityType.PortConnectorIcon;
                        break;
                    default:
                        // The switch matches exact values only, so a combined flag such as
                        // Charging | Port is rejected here.
                        return new APIMethodInvocationResult(APIMethodInvocationResultType.Error);
                }

                // A lookup that fails throws HandsetNotFoundException, which is reported as
                // DeviceNotFound and queues nothing.
                uint handsetAddress = _handsetStatusMonitor.LookupHandsetAddressFromIdentity(identityToRouteTo);
                var msgToSend = new DisplayIdentityCommand(handsetAddress, identityTypeToSend, userCloseable, timeout);

                //send the message 5 times to improve the chance of it getting through
                for (int i = 0; i != 5; i++)
                {
                    _messagesToSendQueue.Enqueue(msgToSend.ToBytes());
                }
                return new APIMethodInvocationResult(APIMethodInvocationResultType.Complete);
            }
            catch (HandsetNotFoundException)
            {
                return new APIMethodInvocationResult(APIMethodInvocationResultType.DeviceNotFound);
            }
            catch (Exception ex)
            {
                Log.Error("Exception in DisplayIdentity : " + ex);
            }
            return new APIMethodInvocationResult(APIMethodInvocationResultType.Error);
        }

        public APIMethodInvocationResult DisplayMessage(IIdentity identityToRouteTo, string message, bool userCloseable, byte timeout)
        {
            try
            {
                if (userCloseable == false && timeout == 0)
                { //timeout must be non zero if the message cannot be user closed
                    return new APIMethodInvocationResult(APIMethodInvocationResultType.Error);
                }

                message = MessageHelpers.SanitizeStringForHandset(message, 500);

                // The lookup comes before the increment, so an unknown handset does not use up a
                // message number.
                uint handsetAddress = _handsetStatusMonitor.LookupHandsetAddressFromIdentity(identityToRouteTo);
                _sequenceNo++;

                List<DisplayMessageStringMultiPartCommand> linesToDisplay = new List<DisplayMessageStringMultiPartCommand>();

                // The first chunk travels in the head command and the rest go in parts numbered
                // from 2. For example, if each trim keeps 26 characters, a 60-character message
                // gives a head line of 26 characters, section 2 with 26 and section 3 with 8, and
                // the head announces 3 parts.
                string lineToDisplay = SerializeHelpers.TrimToSerializedLen(message, 26);

                string remainingMessage = (lineToDisplay.Length < message.Length) ?
                        message.Substring(lineToDisplay.Length) : string.Empty;

                byte section = 2;

                while (remainingMessage.Length != 0)
                {
                    string bufferLine = SerializeHelpers.TrimToSerializedLen(remainingMessage, 26);
                    linesToDisplay.Add(new DisplayMessageStringMultiPartCommand(handsetAddress, _sequenceNo, section, bufferLine));
                    remainingMessage = (bufferLine.Length < remainingMessage.Length) ?
                        remainingMessage.Substring(bufferLine.Length) : string.Empty;

                    section++;
                }

                //send 5 times to improve the chance of it getting through
                for (int i = 0; i != 5; i++)
                {
                    // The head's part count is 1 plus the follow-on parts. All five copies of the
                    // head are queued before any part.
                    var msgToSend = new DisplayMessageStringCommand(handsetAddress, userCloseable,
                        timeout, _sequenceNo, (byte)(1 + linesToDisplay.Count), lineToDisplay);
                    _messagesToSendQueue.Enqueue(msgToSend.ToBytes());
                }

                foreach (DisplayMessageStringMultiPartCommand multiPart in linesToDisplay)
                {
                    for (int i = 0; i != 5; i++)
                    {
                        _messagesToSendQueue.Enqueue(multiPart.ToBytes());
                    }
                }
                return new APIMethodInvocationResult(APIMethodInvocationResultType.Complete);
            }
            catch (HandsetNotFoundException)
            {
                return new APIMethodInvocationResult(APIMethodInvocationResultType.DeviceNotFound);
            }
            catch
            {
                // Unlike DisplayIdentity, this path returns Error without logging the exception.
                return new APIMethodInvocationResult(APIMethodInvocationResultType.Error);
            }
        }

        public APIMethodInvocationResult DisplayMessages(List<MessageInformation> messages)
        {
            // A modal display: it replaces the one shown before and stays until CloseModalDisplay takes it off
            TakeOffModalDisplay();
            // The modal text is sent user-closeable with timeout 0, and each handset it reaches is
            // recorded in _modalHandsets.
            APIMethodInvocationResult result = PopupMessages(messages, true, 0, _modalHandsets);
            // Only a Success result produces a new handle. Any other result sets the handle to 0,
            // and a previously issued handle can no longer close anything.
            _modeHandle = (result.Result != APIMethodInvocationResultType.Success) ? 0 :
                (++_lastModeHandle == 0 ? ++_lastModeHandle : _lastModeHandle);
            // Subscribers get the new modal state whether or not a handle was issued.
            PublishSubscriptionEvent(GetModalState());
            return (_modeHandle == 0) ? result : new APIMethodInvocationResult(_modeHandle);
        }

        public APIMethodInvocationResult PopupMessages(List<MessageInformation> messages, bool userClosable, byte timeout)
        {
            // With no dictionary passed in, nothing is recorded, so these popups are never cleared
            // by TakeOffModalDisplay.
            return PopupMessages(messages, userClosable, timeout, null);
        }

        private APIMethodInvocationResult PopupMessages(List<MessageInformation> messages, bool userClosable, byte timeout, Dictionary<uint, byte> shownOn)
        {
            // An empty message list returns DeviceNotFound.
            var result = new APIMethodInvocationResult(APIMethodInvocationResultType.DeviceNotFound);
            foreach (MessageInformation information in messages)
            {
                // The empty DeviceIdentity stands for every handset.
                var device = information.IdentityToRouteTo as DeviceIdentity;
                // Each handset in a broadcast gets its own DisplayMessage call, and so its own
                // message number.
                List<IIdentity> identities = (device != null && device.DeviceId == string.Empty) ?
                    _handsetStatusMonitor.GetHandsetIdentities() : new List<IIdentity> { information.IdentityToRouteTo };
                foreach (IIdentity identity in identities)
                {
                    APIMethodInvocationResult sent = DisplayMessage(identity, information.Message, userClosable, timeout);
                    if (shownOn != null && sent.Result == APIMethodInvocationResultType.Success)
                    {
                        // Records the message number this DisplayMessage call just used. If the
                        // same handset is sent to twice, only the later number is kept.
                        shownOn[_handsetStatusMonitor.LookupHandsetAddressFromIdentity(identity)] = _sequenceNo;
                    }
                    // The first Success is kept. Until one arrives, the result is the latest
                    // call's result.
                    if (result.Result != APIMethodInvocationResultType.Success)
                    {
                        result = sent;
                    }
                }
            }
            return result;
        }

        public bool CloseModalDisplay(uint handle)
        {
            // Handle 0 is refused, so a closed or never-opened display cannot be closed again.
            if (handle == 0 || handle != _modeHandle)
            {
                return false;
            }
            TakeOffModalDisplay();
            _modeHandle = 0;
            PublishSubscriptionEvent(GetModalState());
            return true;
        }

        public ModalStateEvent GetModalState()
        {
            // The display counts as active exactly when the handle is nonzero.
            return new ModalStateEvent(_hubUID, _modeHandle != 0, _modeHandle);
        }

        private void TakeOffModalDisplay()
        {
            foreach (KeyValuePair<uint, byte> shown in _modalHandsets)
            {
                // The clear names both the handset address and the message number recorded for it.
                var msgToSend = new ClearDisplayCommand(shown.Key, shown.Value);
                //send 5 times to improve the chance of it getting through
                for (int i = 0; i != 5; i++)
                {
                    _messagesToSendQueue.Enqueue(msgToSend.ToBytes());
                }
            }
            // After clearing, later calls queue no more clears for these handsets until the next
            // modal display records them again.
            _modalHandsets.Clear();
        }

        public FeatureStatus GetFeatureStatus()
        {
            return _featureStatus;
        }


        private byte[] MessageSupplierCallback()
        {
            // If the count is nonzero but another caller empties the queue first, TryDequeue fails
            // and null is returned, the same as for an empty queue.
            if (_messagesToSendQueue.Count != 0)
            {
                byte[] toSend;
                _messagesToSendQueue.TryDequeue(out toSend);
                return toSend;
            }
            else
            {
                return null;
            }
        }
    }
}
