/*
 * Defines the WCF contracts for a fundraiser action service: data contracts for the overall
 * service status, the status of each hub's features and the session totals, the operations clients
 * call, and the callback operations the service raises. A client connects through
 * IFundraiserActionSubscriptionService over a duplex channel, calls Subscribe once for each topic
 * it wants, and then receives calls on IFundraiserActionServiceEvents. One-way operations send no
 * reply, so their results can only be seen through callbacks or the request-reply queries. Both
 * status types implement value equality field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Talrelia.Data;
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Session totals are decimals, so money amounts keep exact decimal precision on the wire; this
    /// object is returned by GetSessionSummary and pushed by SessionSummaryChanged.
    /// </summary>
    [DataContract]
    public class FundraiserSessionSummary
    {
        [DataMember]
        public decimal OverallTotal { get; set; }

        [DataMember]
        public decimal EventAmount { get; set; }

        [DataMember]
        public decimal PreEventAmount { get; set; }

        [DataMember]
        public int UniquePayeeCount { get; set; }

        [DataMember]
        public int TotalPaymentCount { get; set; }
    }

    [DataContract]
    public class FundraiserActionServiceStatus : IEquatable<FundraiserActionServiceStatus>
    {
        /// <summary>
        /// Starts with an empty hub list and a closed action, so a status built here can be
        /// compared with Equals without a null check on its own list.
        /// </summary>
        public FundraiserActionServiceStatus()
        {
            HubFeatureStatuses = new List<FundraiserHubFeatureStatus>();
            ActionOpen = false;
        }

        [DataMember]
        public bool ActionOpen { get; set; }

        [DataMember]
        public List<FundraiserHubFeatureStatus> HubFeatureStatuses { get; set; }

        /// <summary>
        /// Compares ActionOpen, then the hub lists pairwise in order; SequenceEqual uses
        /// FundraiserHubFeatureStatus.Equals through IEquatable. Lists [A, B] and [B, A] therefore
        /// compare unequal, as do lists of different lengths. A null other throws
        /// NullReferenceException.
        /// </summary>
        public bool Equals(FundraiserActionServiceStatus other)
        {
            return ActionOpen.Equals(other.ActionOpen) && HubFeatureStatuses.SequenceEqual(other.HubFeatureStatuses);
        }
    }

    [DataContract]
    public class FundraiserHubFeatureStatus : IEquatable<FundraiserHubFeatureStatus>
    {
        /// <summary>
        /// A new hub status is unlicensed and holds freshly constructed default availability
        /// states.
        /// </summary>
        public FundraiserHubFeatureStatus(string hubUid)
        {
            HubUid = hubUid;
            FeatureLicenced = false;
            HubFeatureAvailability = new HubFeatureAvailabilityState();
            DeviceFeatureAvailability = new DeviceFeatureAvailabilityState();
        }

        [DataMember]
        public string HubUid { get; set; }

        [DataMember]
        public bool FeatureLicenced { get; set; }

        [DataMember]
        public HubFeatureAvailabilityState HubFeatureAvailability { get; set; }

        [DataMember]
        public DeviceFeatureAvailabilityState DeviceFeatureAvailability { get; set; }

        /// <summary>
        /// Equal only when all four fields match: HubUid by ordinal, case-sensitive string
        /// comparison, and the two availability states by their own Equals. A null HubUid on this
        /// instance throws.
        /// </summary>
        public bool Equals(FundraiserHubFeatureStatus other)
        {
            if (HubUid.Equals(other.HubUid) && FeatureLicenced.Equals(other.FeatureLicenced) &&
                HubFeatureAvailability.Equals(other.HubFeatureAvailability) &&
                DeviceFeatureAvailability.Equals(other.DeviceFeatureAvailability))
                return true;
            return false;
        }
    }

    /// <summary>
    /// Topics passed to Subscribe. Values follow declaration order from zero, so inserting a member
    /// in the middle renumbers every later one for callers that send the number.
    /// </summary>
    public enum FundraiserActionServiceSubscriptionTopics
    {
        ServiceStatusChanged,
        FundraiserActionStatusChanged,
        FundraiserActionServiceReset,
        FundraiserActionUpdated,

        FundraiserSessionStarted,
        FundraiserSessionStopped,            
        PaymentsReceived,
        PaymentsUpdated,
        HighestBiddersChanged,
        PledgeTotalChanged,
        QuantitySoldChanged,
        SummaryChanged
    }

    /// <summary>
    /// Serialized by member name through EnumMember, so renaming a member breaks compatibility with
    /// clients built against the old names.
    /// </summary>
    [DataContract]
    public enum FundraiserActionStatus
    {
        [EnumMember]
        FundraiserStopped,

        [EnumMember]
        FundraiserCatalogStarted,
        
        [EnumMember]
        FundraiserActionStarted,
    }

    /// <summary>
    /// Every contract in this file uses the same namespace; changing it here alone makes the
    /// messages of this contract no longer match what existing clients send and expect.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.fundraising.example/2011/10")]
    public interface IFundraiserActionService
    {
        /// <summary>
        /// Request-reply: the caller blocks until the status returns.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        FundraiserActionServiceStatus GetServiceStatus();

        [OperationContract(IsOneWay = false)]
        FundraiserActionStatus GetFundraiserActionStatus();

        /// <summary>
        /// One-way: the caller gets no confirmation that simulated bidding started.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartSimulateBids();

        [OperationContract(IsOneWay = true)]
        void StopSimulateBids();

        [OperationContract(IsOneWay = true)]
        void StartFundraiserAction();

        [OperationContract(IsOneWay = true)]
        void StopFundraiserAction();

        [OperationContract(IsOneWay = false)]
        FundraiserAction GetCurrentFundraiserAction();

        /// <summary>
        /// One-way, so an error raised while applying the update is not returned to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateCurrentFundraiserAction(FundraiserAction action);

        [OperationContract(IsOneWay = true)]
        void StartFundraiserCatalog();

        [OperationContract(IsOneWay = true)]
        void StopFundraiserCatalog();

        [OperationContract(IsOneWay = false)]
        FundraiserSessionSummary GetSessionSummary();

        [OperationContract(IsOneWay = false)]
        List<FundraiserItem> GetItems();

        [OperationContract(IsOneWay = false)]
        List<Payment> GetPayments(); 
        
        /// <summary>
        /// One-way like the other updates; the caller learns of the outcome only through later
        /// callbacks or queries.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdatePayments(List<Payment> payments);

        [OperationContract(IsOneWay = true)]
        void CreatePersonRegistrationActions();

        [OperationContract(IsOneWay = false)]
        bool IsAccumulatePledgesSupported();
    }

    /// <summary>
    /// All callbacks are one-way, so the service does not wait for a reply from each subscriber.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.fundraising.example/2011/10")]
    public interface IFundraiserActionServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void ServiceStatusChanged(FundraiserActionServiceStatus status);

        [OperationContract(IsOneWay = true)]
        void FundraiserActionStatusChanged(FundraiserActionStatus status);

        [OperationContract(IsOneWay = true)]
        void FundraiserActionServiceReset(FundraiserAction fundraiserAction, List<Payment> payments);

        [OperationContract(IsOneWay = true)]
        void CurrentFundraiserActionUpdated(FundraiserAction fundraiserAction, bool isAccumulatePledgesSupported);

        [OperationContract(IsOneWay = true)]
        void FundraiserSessionStarted(Session session, List<Payment> payments, List<FundraiserItem> items);

        [OperationContract(IsOneWay = true)]
        void FundraiserSessionStopped();

        /// <summary>
        /// Each session callback carries actionId to identify the fundraiser action the data
        /// belongs to.
        /// </summary>
        [OperationContract(IsOneWay=true)]
        void PaymentsUpdated(int actionId, List<Payment> payments);

        [OperationContract(IsOneWay = true)]
        void PaymentsReceived(int actionId, List<Payment> payments);

        [OperationContract(IsOneWay = true)]
        void HighestBiddersChanged(int actionId, List<FundraiserItem> highestBidderNotifications);

        [OperationContract(IsOneWay = true)]
        void PledgeTotalChanged(int actionId, List<FundraiserItem> pledgeTotalChangedNotifications);

        [OperationContract(IsOneWay = true)]
        void QuantitySoldChanged(int actionId, List<FundraiserItem> itemQuantitySoldChangedNotifications);

        [OperationContract(IsOneWay = true)]
        void SessionSummaryChanged(int actionId, FundraiserSessionSummary sessionSummaryChangedNotifications);

    }

    /// <summary>
    /// CallbackContract ties this contract to IFundraiserActionServiceEvents, so it needs a duplex
    /// binding; it combines the request operations with subscription and status operations.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.fundraising.example/2011/10",
                     CallbackContract = typeof(IFundraiserActionServiceEvents))]
    public interface IFundraiserActionSubscriptionService : IFundraiserActionService, ISubscriptionService,
                                                            IServiceStatus
    {
        /// <summary>
        /// One-way; each topic needs its own call, and subscriberName is sent as given.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Subscribe(FundraiserActionServiceSubscriptionTopics topic, string subscriberName);


    }
}
