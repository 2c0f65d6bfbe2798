using System;
using System.Collections.Generic;
using System.Reflection;

namespace Talrelia.LiveDatabaseBackup.ServiceContract
{
    /// <summary>
    /// The data types the backup service exchanges; the contract reads them through GetKnownTypes when a channel or
    /// host is built, so RegisterKnownTypes must run first.
    /// </summary>
    public static class LiveDatabaseBackupTypes
    {
        private static readonly List<Type> _knownTypes = new List<Type>();

        public static void RegisterKnownTypes()
        {
            lock (_knownTypes)
            {
                if (!_knownTypes.Contains(typeof(MirroringSession)))
                {
                    _knownTypes.Add(typeof(MirroringSession));
                }
            }
        }

        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            lock (_knownTypes)
            {
                return _knownTypes.ToArray();
            }
        }
    }
}
