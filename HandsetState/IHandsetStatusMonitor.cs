using System;
using System.Collections.Generic;
using APIInterfaces;

namespace HandsetState
{
    public interface IHandsetStatusMonitor
    {
        /// <summary>Throws HandsetNotFoundException when no handset has the identity.</summary>
        uint LookupHandsetAddressFromIdentity(IIdentity identity);

        /// <summary>An identity for each handset heard.</summary>
        List<IIdentity> GetHandsetIdentities();
    }

    public class HandsetNotFoundException : Exception
    {
    }
}
