/*
 * Contracts for modal numeric (range) votes. RequestOpenModalRangeVote opens a vote over an
 * integer range and returns a result carrying the vote's handle. SingleResultsEvent then brings
 * one NumericSingleResult per device, tagged with the same handle and a sequence number, and
 * CloseModalRangeVote ends the vote. NumericVotingCapabilitiesEvent reports the range the hub
 * supports.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using SubscriptionServices;

namespace APIInterfaces.NumericVoting
{
    [DataContract]
    public class NumericVotingCapabilitiesEvent : EventBase
    {
        /// <summary>
        /// MinValue and MaxValue are stored as given, without checking that MinValue is not above
        /// MaxValue.
        /// </summary>
        public NumericVotingCapabilitiesEvent(string hubUid, int minValue, int maxValue, uint options) : base(hubUid)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            Options = options;
        }

        [DataMember] public int MinValue { get; private set; }
        [DataMember] public int MaxValue { get; private set; }
        [DataMember] public uint Options { get; private set; }
    }

    /// <summary>The value one device sent; -1 when out of range.</summary>
    [DataContract]
    public class NumericSingleResult
    {
        /// <summary>
        /// Identities starts out empty, so callers can add to it at once.
        /// </summary>
        public NumericSingleResult()
        {
            Identities = new List<IIdentity>();
        }

        [DataMember] public string UID { get; set; }
        [DataMember] public int Value { get; set; }
        [DataMember] public uint VoteTimer { get; set; }
        [DataMember] public uint CustomerId { get; set; }
        [DataMember] public List<IIdentity> Identities { get; private set; }
    }

    [DataContract]
    public class SingleResultsEvent : EventBase
    {
        /// <summary>
        /// Same shape as MultiChoiceResultsEvent: a sequence number, the vote handle, and the list
        /// kept by reference.
        /// </summary>
        public SingleResultsEvent(string hubUid, uint sequence, uint handle, List<NumericSingleResult> results) : base(hubUid)
        {
            Sequence = sequence;
            Handle = handle;
            Results = results;
        }

        [DataMember] public uint Sequence { get; private set; }
        [DataMember] public uint Handle { get; private set; }
        [DataMember] public List<NumericSingleResult> Results { get; private set; }
    }

    /// <summary>Served at &lt;hub&gt;numericvoting.</summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface INumericVotingSubscriptionService : ISubscriptionService
    {
        /// <summary>
        /// Both ends of the range are signed ints, so a range may include negative values.
        /// </summary>
        [OperationContract]
        APIMethodInvocationResult RequestOpenModalRangeVote(int rangeLow, int rangeHigh, OptionalIdentityType requiredIdentityOption, string caption);

        /// <summary>
        /// Returns a bool for the given handle.
        /// </summary>
        [OperationContract]
        bool CloseModalRangeVote(uint handle);
    }
}
