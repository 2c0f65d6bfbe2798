using System.Runtime.Serialization;

namespace Talrelia.Services
{
    /// <summary>
    /// Specifies the types of topics that a subscriber can subscribe to.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/2010/04")]
    public enum HandsetAccessServiceSubscriptionTopics
    {
        /// <summary>
        /// The topic that supplies the device counts
        /// </summary>
        [EnumMember] DeviceCountsUpdated,

        /// <summary>
        /// The topic that supplies the list of access points
        /// </summary>
        [EnumMember] AccessPointListUpdated,
    }
}
