/*
 * Results returned by UpdatePeople and ReplacePeople: a transaction id plus one error entry for
 * each rejected person, giving that person, a reason code and extra values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Talrelia.Services
{
    [DataContract(Namespace="http://www.syberia.com/2011/09")]
    [KnownType(typeof(Talrelia.Data.Person))]
    public class UpdatePersonError
    {
        public enum ResultCode
        {
            [EnumMember]
            IdentityInvalid,
            [EnumMember]
            IdentityAlreadyIssued,
            [EnumMember]
            FieldValidationError
        }
        [DataMember]
        public Talrelia.Data.Person PersonInError { get; set; }
        [DataMember]
        public ResultCode Result { get; set; }
        /// <summary>
        /// Items are typed as object, so the serializer carries only types it knows, such as
        /// primitives and the Person named in KnownType.
        /// </summary>
        [DataMember]
        public List<object> ResultParams { get; set; }
    }

    [DataContract(Namespace="http://www.syberia.com/2011/09")]
    public class UpdatePersonReturn
    {
        [DataMember]
        public int TransactionId { get; set; }

        [DataMember]
        public List<UpdatePersonError> Errors { get; set; }
    }
}
