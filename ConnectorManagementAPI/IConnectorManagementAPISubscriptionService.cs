/*
 * Declares the management operations a subscribed client can call on the hub. Through
 * ISubscriptionService it shares the subscription operations, and results come back as events
 * through the ISubscriptionEvent callback. Every operation except ConfigureSatelliteAddresses is
 * one-way, so those calls return at once with no reply.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using SubscriptionServices;

namespace ConnectorManagementAPI
{
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    public interface IConnectorManagementAPISubscriptionService : ISubscriptionService
    {
        /// <summary>Handset 0 means all handsets.</summary>
        [OperationContract(IsOneWay = true)]
        void RequestIdentificationMode(uint handsetUID, IdentificationMode mode);

        [OperationContract(IsOneWay = true)]
        void RequestAlarmMode(AlarmState mode);

        /// <summary>
        /// NetworkID and radio sequence are set per basestation, addressed by its numeric UID.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RequestChangeNetworkID(uint basestationUID, int networkID);

        [OperationContract(IsOneWay = true)]
        void RequestChangeRadioSequence(uint basestationUID, int radioSequence);

        [OperationContract(IsOneWay = true)]
        void RequestReindex(uint handsetUID, int index);

        /// <summary>
        /// Takes no target, so unlike the UID-based requests it names no single device.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RequestPowerOff();

        [OperationContract(IsOneWay = true)]
        void PurgeDisconnectedHandsets();

        /// <summary>
        /// The only two-way operation: the caller blocks until the service returns a
        /// SatelliteConfigurationResult, such as NotLicenced or TooMany.
        /// </summary>
        [OperationContract]
        SatelliteConfigurationResult ConfigureSatelliteAddresses(List<Uri> addresses);
    }
}
