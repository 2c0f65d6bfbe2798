/*
 * Defines a generic event-args wrapper that carries one payload, and a settable snapshot of a base
 * station's connection, licensing, addressing and training state. The management service reads
 * this snapshot when it updates its receiver data.
 */
using System;

namespace ClickController
{
    public class EventArgs<PayloadType> : System.EventArgs
    {
        public EventArgs(PayloadType payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// Only the constructor can set the payload, so handlers cannot replace it.
        /// </summary>
        public PayloadType Payload
        {
            get;
            private set;
        }
    }

    public class BaseStationStatus
    {
        public enum StatusEnum
        {
            Unknown,
            Disconnected,
            Initialising,
            Connected,
            Error,
            InvalidVersion
        }
        public StatusEnum Status { get; set; }

        public string Id { get; set; }

        public int Channel { get; set; }

        public uint? RemainingDays { get; set; }

        public enum LicenseTypeEnum { File, Dongle }

        public LicenseTypeEnum LicenseType { get; set; }

        public enum ReceiverAddressingMode { Dynamic, Static }

        public ReceiverAddressingMode AddressingMode { get; set; }

        public bool IsLicensed { get; set; }

        public uint LicensedHandsetLimit { get; set; }

        public bool TrainingMode { get; set; }

        public int TrainingIndex { get; set; }
    }
}
