/*
 * Defines the request-reply operations for reading per-hub device counts and the access point
 * list, and for checking identity availability.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract(Namespace = "http://schemas.vendor.example/2010/04")]
    public interface IHandsetAccessService
    {
        [OperationContract]
        List<DeviceCountInfo> GetDeviceCounts();

        [OperationContract]
        List<AccessPoint> GetAccessPoints();

        /// <summary>
        /// Each response pairs an IdentityId with a flag saying whether that identity is available.
        /// </summary>
        [OperationContract]
        List<QueryIdentityAvailabilityResponse> QueryIdentityAvailability(List<Identity> identities);
    }
}
