/*
 * Holds one feature's licence terms within a product: an ID, a set of flag bits, a start and an
 * expiry time, a time span and an invocation limit, with no checks of its own. LicenseData writes
 * and reads each instance as a fixed 50-byte record.
 */
using System;

namespace Talrelia.Licensing
{
    internal class FeatureLicenseData
    {
        /// <summary>
        /// Bits may be combined; LicenseData stores the whole value as a raw 32-bit integer, so the
        /// existing bit values are part of the stored format and must not change.
        /// </summary>
        [Flags()]
        internal enum FeatureLicenseFlags : UInt32
        {
            StartsAtSpecifiedTime      = 0x00000001,
            ExpiresAtSpecifiedTime     = 0x00000002,
            ExpiresAfterTimePeriod     = 0x00000004,
            ExpiresAfterMaxInvocations = 0x00000008
        };

        private UInt16 _featureID;
        private FeatureLicenseFlags _flags;
        private DateTime _startTime;
        private DateTime _expiryTime;
        private TimeSpan _expiryTimePeriod;
        private UInt32 _maxNumInvocations;

        internal FeatureLicenseData() { }
        internal UInt16 FeatureID { get { return _featureID; } set { _featureID = value; } }
        internal FeatureLicenseFlags Flags { get { return _flags; } set { _flags = value; } }
        internal DateTime StartTime { get { return _startTime; } set { _startTime = value; } }
        internal DateTime ExpiryTime { get { return _expiryTime; } set { _expiryTime = value; } }
        internal TimeSpan ExpiryTimePeriod { get { return _expiryTimePeriod; } set { _expiryTimePeriod = value; } }
        internal UInt32 MaxNumInvocations { get { return _maxNumInvocations; } set { _maxNumInvocations = value; } }
    }
}
