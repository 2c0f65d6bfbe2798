using System;
using System.Collections.Generic;

namespace SatelliteConnectionManager
{
    public enum InternalSatelliteConfigurationResult
    {
        Success,
        Unlicenced,
        LicenceLimitExceeded
    }

    public delegate void SatelliteListChanged(List<SatelliteInfo> satelliteList);

    /// <summary>
    /// Sets the satellites the hub connects to and reports their state
    /// </summary>
    public interface ISatelliteEndpointConfiguration
    {
        event SatelliteListChanged SatelliteListChangedEvent;

        InternalSatelliteConfigurationResult ConnectToSatellites(List<Uri> addresses);

        List<SatelliteInfo> GetSatelliteList();
    }
}
