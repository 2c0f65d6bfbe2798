/*
 * Collects every IConnectionManager registered in a Unity container at construction, then serves
 * them for enumeration, lookup by name and disposal as one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity;

namespace BasestationRouterInterface
{
    public class UnityConnectionManagersFactory : IConnectionManagersFactory, IDisposable
    {
        List<IConnectionManager> _connectionManagers;

        public UnityConnectionManagersFactory(IUnityContainer container)
        {
            // Resolved once into a snapshot list, so later container registrations are not seen.
            _connectionManagers = container.ResolveAll<IConnectionManager>().ToList();
        }

        public IEnumerator<IConnectionManager> GetEnumerator()
        {
            return _connectionManagers.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _connectionManagers.GetEnumerator();
        }

        public IConnectionManager GetConnectionManager(String name)
        {
            // Returns the first manager whose name matches exactly, or null if none does.
            return _connectionManagers.Find(cm => cm.Name == name);
        }

        /// <summary>
        /// Disposes each manager but keeps them in the list, so lookups afterward still return
        /// disposed managers.
        /// </summary>
        public void Dispose()
        {
            foreach (IConnectionManager cm in _connectionManagers)
            {
                cm.Dispose();
            }
        }
    }
}
