using System;
using System.Runtime.Serialization;

namespace Talrelia.Services
{
    /// <summary>
    /// Object representation of a device access point.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/2012/04")]
    public struct AccessPoint
    {
        /// <summary>
        /// Gets or sets the device access point identifier.
        /// </summary>
        /// <value>The access point identifier.</value>
        [DataMember]
        public String Identifier;
    }
}
