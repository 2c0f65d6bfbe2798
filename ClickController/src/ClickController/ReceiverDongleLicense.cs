/*
 * Holds a receiver's licence flag, handset limit and remaining days.
 */
namespace ClickController
{
    public class ReceiverDongleLicense
    {
        public bool IsLicensed { get; set; }

        public uint MaxNumHandsets { get; set; }

        public uint? RemainingDays { get; set; }
    }
}
