/*
 * Supports only index identities, and the registration, login and self-registration calls do
 * nothing. Subscribers are added to a private list that the code shown never invokes.
 */
using APIInterfaces;
using APIInterfaces.Registration;
using SharedControllerInterfaces;
using SubscriptionServices;
using System.Collections.Generic;

namespace ClickController
{
    public class RegistrationController : IRegistrationController
    {
        /// <summary>
        /// Duplicates are kept and nothing removes an entry.
        /// </summary>
        List<ISubscriptionEvent> _registrationEventCallbacks;
        private string _hubUid;

        public event SubscriptionEventPayload PublishSubscriptionEvent = delegate { };

        public RegistrationController(IHubUID uidProvider)
        {
            _hubUid = uidProvider.GetHubUID();
            _registrationEventCallbacks = new List<ISubscriptionEvent>();
        }

        public void SubscribeForRegistrationEvents(ISubscriptionEvent callbackInstance)
        {
            _registrationEventCallbacks.Add(callbackInstance);
        }

        public void Dispose()
        {

        }

        public RegistrationSupportedIdentitiesEvent GetSupportedIdentities()
        {
            // A new list holding the full type name of IndexIdentity is built on every call.
            return new RegistrationSupportedIdentitiesEvent(_hubUid, new List<string> { typeof(IndexIdentity).FullName });
        }

        public void SetRegistrationMetadata(Dictionary<string, FieldRequirement> registrationMetadata)
        {
            
        }

        public void RegistrationResponse(string deviceUID, IIdentity assignedIdentity, RegistrationResult failureReason)
        {
        }

        public void LoginRequestResponse(string deviceUID, IIdentity identity, LoginSuccessCode successCode, Dictionary<string, string> registrationData)
        {
            
        }

        public void StartPersonSelfRegistration()
        {

        }

        public void StopPersonSelfRegistration()
        {
        }

        public GetLoginsResult GetAllLogins()
        {
            // Always null, so callers must handle a null result.
            return null;
        }

    }
}
