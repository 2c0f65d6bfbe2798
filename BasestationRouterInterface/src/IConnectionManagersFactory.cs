/*
 * Defines an enumerable set of connection managers that can be looked up by name.
 */
using System;
using System.Collections.Generic;

namespace BasestationRouterInterface
{
    public interface IConnectionManagersFactory : IEnumerable<IConnectionManager>
    {
        IConnectionManager GetConnectionManager(String name);
    }
}
