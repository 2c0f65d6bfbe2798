using System;
using System.Collections.Generic;

namespace SubscriptionServices
{
    /// <summary>
    /// The event and data types the subscription contracts carry; register them before the first event is sent
    /// or received (EventBase's KnownType reads them once).
    /// </summary>
    public static class KnownTypesProvider
    {
        private static readonly List<Type> _knownTypes = new List<Type> { typeof(SubscribedEvent), typeof(FaultedEvent) };

        public static void RegisterKnownType(Type type)
        {
            lock (_knownTypes)
            {
                if (!_knownTypes.Contains(type))
                    _knownTypes.Add(type);
            }
        }

        internal static IEnumerable<Type> GetKnownTypes()
        {
            lock (_knownTypes)
            {
                return _knownTypes.ToArray();
            }
        }
    }
}
