using System.Runtime.Serialization;

namespace Talrelia.Services
{
    /// <summary>
    /// Holds the availablity of a list of identities
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/2010/04")]
    public class QueryIdentityAvailabilityResponse
    {
        /// <summary>
        /// Gets or sets the identity id.
        /// </summary>
        /// <value>The identity id.</value>
        [DataMember]
        public int IdentityId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is identity available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is identity available; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsIdentityAvailable { get; set; }
    }
}
