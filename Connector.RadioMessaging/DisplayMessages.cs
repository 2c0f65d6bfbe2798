/*
 * Radio commands that drive a handset's display. Each passes the handset address, the Display
 * feature and its own sub-feature to RadioCommand, and adds its payload bytes in WritePayload. A
 * long text goes out as a first part followed by further parts numbered by section, all with the
 * same message number. ClearDisplayCommand later uses that number to remove the text.
 */
using System.Collections.Generic;
using System.Text;
using ConnectorMessaging;

namespace Connector.RadioMessaging
{
    public enum IdentityType : byte
    {
        ChargeConnectorIcon = 1,
        PortConnectorIcon = 2
    }

    public class DisplayIdentityCommand : RadioCommand
    {
        private readonly IdentityType _identity;
        private readonly bool _userCloseable;
        private readonly byte _timeout;

        public DisplayIdentityCommand(uint handsetAddress, IdentityType identity, bool userCloseable, byte timeout)
            : base(handsetAddress, BasestationFeature.Display, BasestationSubFeature.DisplayIdentity)
        {
            _identity = identity;
            _userCloseable = userCloseable;
            _timeout = timeout;
        }

        protected override void WritePayload(List<byte> payload)
        {
            // The identity's byte value (1 or 2), then a 0 or 1 closeable flag, then the timeout
            // byte.
            payload.Add((byte)_identity);
            payload.Add((byte)(_userCloseable ? 1 : 0));
            payload.Add(_timeout);
        }
    }

    /// <summary>
    /// The first line of a text message and the number of parts it has: [user-closeable 0x80 | part count][timeout][message number]
    /// then the text's UTF-8 bytes up to the end of the message (its 26 bytes and the header fill the 38 bytes a radio message carries).
    /// </summary>
    public class DisplayMessageStringCommand : RadioCommand
    {
        private readonly bool _userCloseable;
        private readonly byte _timeout;
        private readonly byte _sequenceNo;
        private readonly byte _partCount;
        private readonly string _text;

        public DisplayMessageStringCommand(uint handsetAddress, bool userCloseable, byte timeout, byte sequenceNo, byte partCount, string text)
            : base(handsetAddress, BasestationFeature.Display, BasestationSubFeature.DisplayMessageString)
        {
            _userCloseable = userCloseable;
            _timeout = timeout;
            _sequenceNo = sequenceNo;
            _partCount = partCount;
            _text = text;
        }

        protected override void WritePayload(List<byte> payload)
        {
            // The closeable flag shares the first byte with the part count, so closeable with 3
            // parts gives 0x83. A part count of 0x80 or more would set the flag bit by itself.
            payload.Add((byte)((_userCloseable ? 0x80 : 0) | _partCount));
            payload.Add(_timeout);
            payload.Add(_sequenceNo);
            // The text is added as raw bytes with no length check here. UTF-8 uses more than one
            // byte for any non-ASCII character, so the byte count can exceed the character count.
            payload.AddRange(Encoding.UTF8.GetBytes(_text));
        }
    }

    /// <summary>A further part (section 2 and up) of a text message.</summary>
    public class DisplayMessageStringMultiPartCommand : RadioCommand
    {
        private readonly byte _sequenceNo;
        private readonly byte _section;
        private readonly string _text;

        public DisplayMessageStringMultiPartCommand(uint handsetAddress, byte sequenceNo, byte section, string text)
            : base(handsetAddress, BasestationFeature.Display, BasestationSubFeature.DisplayMessageStringMultiPart)
        {
            _sequenceNo = sequenceNo;
            _section = section;
            _text = text;
        }

        protected override void WritePayload(List<byte> payload)
        {
            // The message number ties this part to the first part that carried the same number.
            // The text goes through SerializeHelpers.WriteString rather than being added as raw
            // bytes.
            payload.Add(_sequenceNo);
            payload.Add(_section);
            SerializeHelpers.WriteString(payload, _text);
        }
    }

    /// <summary>Takes the text message with this message number off the handset's display.</summary>
    public class ClearDisplayCommand : RadioCommand
    {
        private readonly byte _sequenceNo;

        public ClearDisplayCommand(uint handsetAddress, byte sequenceNo)
            : base(handsetAddress, BasestationFeature.Display, BasestationSubFeature.ClearDisplay)
        {
            _sequenceNo = sequenceNo;
        }

        protected override void WritePayload(List<byte> payload)
        {
            // Only the message number is sent.
            payload.Add(_sequenceNo);
        }
    }
}
