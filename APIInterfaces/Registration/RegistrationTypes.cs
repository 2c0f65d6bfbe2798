/*
 * Contracts for the registration service. The hub announces which identity types it can register,
 * and the client sets the registration fields. The client then answers registration and login
 * requests per device, and starts or stops self-registration. FieldRequirement, RegistrationResult
 * and LoginSuccessCode have no named members, and GetLoginsResult has no data members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using SubscriptionServices;

namespace APIInterfaces.Registration
{
    /// <summary>The identity types (full type names) the hub can register.</summary>
    [DataContract]
    public class RegistrationSupportedIdentitiesEvent : EventBase
    {
        /// <summary>
        /// Entries are full type names, e.g. "APIInterfaces.IndexIdentity"; the list is kept by
        /// reference.
        /// </summary>
        public RegistrationSupportedIdentitiesEvent(string hubUid, List<string> identityTypes) : base(hubUid)
        {
            IdentityTypes = identityTypes;
        }

        [DataMember] public List<string> IdentityTypes { get; private set; }
    }

    /// <summary>
    /// Has no named members, so any value passed is a plain integer cast to this type, with 0 as
    /// the default.
    /// </summary>
    public enum FieldRequirement
    {
    }

    public enum RegistrationResult
    {
    }

    public enum LoginSuccessCode
    {
    }

    /// <summary>
    /// No data members, so GetAllLogins returns an instance with no content.
    /// </summary>
    [DataContract]
    public class GetLoginsResult
    {
    }

    /// <summary>Served at &lt;hub&gt;registration.</summary>
    [ServiceContract(CallbackContract = typeof(ISubscriptionEvent))]
    [ServiceKnownType(typeof(IndexIdentity))]
    [ServiceKnownType(typeof(SmartcardIdentity))]
    [ServiceKnownType(typeof(DeviceIdentity))]
    [ServiceKnownType(typeof(UsernamePasswordIdentity))]
    public interface IRegistrationSubscriptionService : ISubscriptionService
    {
        /// <summary>
        /// Maps each field name to a FieldRequirement value.
        /// </summary>
        [OperationContract]
        void SetRegistrationMetadata(Dictionary<string, FieldRequirement> registrationMetadata);

        /// <summary>
        /// The identity and failure reason are sent for the given device UID.
        /// </summary>
        [OperationContract]
        void RegistrationResponse(string deviceUID, IIdentity assignedIdentity, RegistrationResult failureReason);

        [OperationContract]
        void LoginRequestResponse(string deviceUID, IIdentity identity, LoginSuccessCode successCode, Dictionary<string, string> registrationData);

        /// <summary>
        /// Paired with StopPersonSelfRegistration.
        /// </summary>
        [OperationContract]
        void StartPersonSelfRegistration();

        [OperationContract]
        void StopPersonSelfRegistration();

        [OperationContract]
        GetLoginsResult GetAllLogins();
    }
}
