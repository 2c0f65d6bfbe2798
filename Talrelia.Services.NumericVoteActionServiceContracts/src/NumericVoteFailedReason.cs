/*
 * Reasons a numeric vote failed; Unknown is 0, the default value.
 */
namespace Talrelia.Services
{
    public enum NumericVoteFailedReason
    {
        Unknown,
        NotSupported,
        Unlicensed,
        DeviceError,
        Invalid
    }
}
