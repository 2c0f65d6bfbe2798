using System.Runtime.Serialization;

namespace Talrelia.Services
{
    [DataContract(Namespace = "http://schemas.vendor.example/2010/04")]
    public class DeviceCountInfo
    {
        /// <summary>
        /// Gets or sets the hub identifier.
        /// </summary>
        /// <value>The hub identifier.</value>
        [DataMember]
        public string HubIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the total number of devices.
        /// </summary>
        /// <value>The total number of devices.</value>
        [DataMember]
        public int DeviceTotal { get; set; }

        /// <summary>
        /// Gets or sets the number of devices in use.
        /// </summary>
        /// <value>The number of devices in use.</value>
        [DataMember]
        public int InUseDeviceTotal { get; set; }
    }
}
