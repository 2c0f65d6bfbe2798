/*
 * Provides a proxy to the fundraiser action service that supplies itself as the callback object,
 * so callers need only an endpoint configuration name. It inherits every outgoing call from
 * FundraiserActionServiceProxy, runs that class's parameterless constructor, and then calls
 * Initialize with itself. The event methods are present to satisfy IFundraiserActionServiceEvents,
 * and each throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using Talrelia.Data;

namespace Talrelia.Services
{
    public class FundraiserActionServiceSendOnlyProxy : FundraiserActionServiceProxy, 
        IFundraiserActionServiceEvents
    {
        /// <summary>
        /// The base parameterless constructor runs first, and Initialize then receives this as the
        /// callback instance, because this cannot be referenced in a base(...) initializer. No
        /// remoteAddress is taken here, so no /FundraiserActionService suffix is appended.
        /// </summary>
        public FundraiserActionServiceSendOnlyProxy(string endpointConfigurationName)
        {
            Initialize(this, endpointConfigurationName);
        }

        /// <summary>
        /// The handlers below accept the payloads the events interface defines, such as action ids,
        /// statuses and lists of payments or items, but none of them processes those values.
        /// </summary>
        public void ServiceStatusChanged(FundraiserActionServiceStatus status)
        {
            throw new NotImplementedException();
        }

        public void FundraiserActionStatusChanged(FundraiserActionStatus status)
        {
            throw new NotImplementedException();
        }

        public void FundraiserActionServiceReset(FundraiserAction fundraiserAction, List<Payment> payments)
        {
            throw new NotImplementedException();
        }

        public void CurrentFundraiserActionUpdated(FundraiserAction fundraiserAction, bool isAccumulatePledgesSupported)
        {
            throw new NotImplementedException();
        }

        public void FundraiserSessionStarted(Session session, List<Payment> payments, List<FundraiserItem> items)
        {
            throw new NotImplementedException();
        }

        public void FundraiserSessionStopped()
        {
            throw new NotImplementedException();
        }

        public void PaymentsUpdated(int actionId, List<Payment> payments)
        {
            throw new NotImplementedException();
        }

        public void PaymentsReceived(int actionId, List<Payment> payments)
        {
            throw new NotImplementedException();
        }

        public void HighestBiddersChanged(int actionId, List<FundraiserItem> highestBidderNotifications)
        {
            throw new NotImplementedException();
        }

        public void PledgeTotalChanged(int actionId, List<FundraiserItem> pledgeTotalChangedNotifications)
        {
            throw new NotImplementedException();
        }

        public void QuantitySoldChanged(int actionId, List<FundraiserItem> itemQuantitySoldChangedNotifications)
        {
            throw new NotImplementedException();
        }

        public void SessionSummaryChanged(int actionId, FundraiserSessionSummary sessionSummaryChangedNotifications)
        {
            throw new NotImplementedException();
        }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            throw new NotImplementedException();
        }
    }
}
