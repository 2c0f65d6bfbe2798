/*
 * Pairs a base station's numeric UID with a location description.
 */
using System;

namespace BasestationRouterInterface
{
    public class BasestationConnectionInfo
    {
        public UInt32 BasestationUID;
        public String LocationDescription;
    }
}
