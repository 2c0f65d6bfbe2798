/*
 * Builds outgoing radio commands for handsets and basestations. The constructor fixes the address,
 * feature, sub-feature and a sequence byte for each instance. ToBytes has the subclass fill its
 * payload through WritePayload and then hands everything to MessageHelpers.BuildMessage for
 * framing.
 */
using System.Collections.Generic;
using System.Threading;
using ConnectorMessaging;

namespace Connector.RadioMessaging
{
    /// <summary>A command from the hub to a handset or basestation; address 0 reaches all of them.</summary>
    public abstract class RadioCommand
    {
        private static int _lastSequence;

        private readonly uint _address;
        private readonly BasestationFeature _feature;
        private readonly BasestationSubFeature _subFeature;
        private readonly byte _sequence;

        protected RadioCommand(uint address, BasestationFeature feature, BasestationSubFeature subFeature)
        {
            _address = address;
            _feature = feature;
            _subFeature = subFeature;
            // Interlocked keeps the shared counter consistent across threads, so the first command
            // gets 1. The byte cast keeps only the low eight bits, so sequence numbers wrap:
            // counter value 256 gives 0 and 257 gives 1.
            _sequence = (byte)Interlocked.Increment(ref _lastSequence);
        }

        protected abstract void WritePayload(List<byte> payload);

        /// <summary>
        /// Each call rebuilds the payload from the fields, so repeated calls give the same bytes
        /// with the same sequence number.
        /// </summary>
        public byte[] ToBytes()
        {
            var payload = new List<byte>();
            WritePayload(payload);
            return MessageHelpers.BuildMessage(_address, _feature, _subFeature, _sequence, payload);
        }
    }
}
