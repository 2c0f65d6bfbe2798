/*
 * Defines the callbacks that push device count and access point list updates to subscribed
 * clients; both are one-way, so the sender waits for no reply.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Talrelia.Services
{
    [ServiceContract(Namespace = "http://schemas.vendor.example/2012/04")]
    public interface IHandsetAccessServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void DeviceCountsUpdated(List<DeviceCountInfo> deviceCounts);

        [OperationContract(IsOneWay = true)]
        void AccessPointListUpdated(List<AccessPoint> accessPoints);
    }
}
