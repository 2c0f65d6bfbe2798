/*
 * Answers registration queries for a hub. The hub UID is read once from the provider at
 * construction and stamped on the supported-identities event. Callbacks passed to the subscribe
 * method are kept in a list. Supported identities are reported as the full type names of the index
 * and smartcard identity types.
 */
using System;
using System.Collections.Generic;
using SharedControllerInterfaces;
using SubscriptionServices;
using APIInterfaces;
using APIInterfaces.Registration;

namespace RegistrationService
{
    /// <summary>
    /// Class handling the registration domain of the Argus system
    /// </summary>
    public class RegistrationController : IRegistrationController, IDisposable
    {
        /// <summary>
        /// Appended in call order with no null or duplicate check, so an instance subscribed twice
        /// appears twice.
        /// </summary>
        List<ISubscriptionEvent> _registrationEventCallbacks;

        private string _hubUid;

        /// <summary>
        /// Starts with an empty delegate, so raising the event with no subscribers does not throw.
        /// </summary>
        public event SubscriptionEventPayload PublishSubscriptionEvent = delegate { };

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="uidProvider">Provides the UID of the hub</param>
        public RegistrationController(IHubUID uidProvider)
        {
            // Read once here, so later changes from the provider are not seen.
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
            string hubUID = _hubUid;

            List<String> registrationProviders = new List<string>();
            // Index identity comes first, then smartcard, each as a namespace-qualified name.
            registrationProviders.Add(typeof(IndexIdentity).FullName);
            registrationProviders.Add(typeof(SmartcardIdentity).FullName);

            return new RegistrationSupportedIdentitiesEvent(hubUID, registrationProviders);
        }


        public void SetRegistrationMetadata(Dictionary<String, FieldRequirement> registrationMetadata)
        {
        }


        public void RegistrationResponse(String deviceUID, IIdentity assignedIdentity, RegistrationResult failureReason)
        {
        }


        public void LoginRequestResponse(String deviceUID, IIdentity identity, LoginSuccessCode successCode, Dictionary<String, String> registrationData)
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
            // A new default-constructed result is returned on each call.
            return new GetLoginsResult();
        }
    }
}
