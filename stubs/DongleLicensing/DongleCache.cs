// Stand-in for the licence dongle library (DongleLicensing.dll, a device driver): no dongle is ever attached here.
using System;

namespace Talrelia.Licensing
{
    public static class DongleCache
    {
        private const int DongleOut = 2;
        private const int ErrorNoDongle = 1;

        public static event Action<int> DongleStatusChanged = delegate { };

        public static int DongleState
        {
            get { return DongleOut; }
        }

        public static int LastError { get; private set; }

        public static bool ReadDongle(out byte[] data)
        {
            data = null;
            LastError = ErrorNoDongle;
            return false;
        }

        public static bool GetDongleTime(out DateTime time)
        {
            time = DateTime.MinValue;
            LastError = ErrorNoDongle;
            return false;
        }

        public static string GetErrorString(int error)
        {
            return error == ErrorNoDongle ? "No dongle found" : "No error";
        }
    }
}
