using System;
using APIInterfaces;

namespace HandsetState
{
    public interface IHandsetStatusMonitor
    {
        /// <summary>Throws HandsetNotFoundException when no handset has the identity.</summary>
        uint LookupHandsetAddressFromIdentity(IIdentity identity);
    }

    public class HandsetNotFoundException : Exception
    {
    }
}
