/*
 * Exposes a WCF service that passes registration, login and self-registration calls straight to an
 * injected registration controller and relays the controller's events to subscribers. The
 * constructor wires the controller's PublishSubscriptionEvent to OnEvent, which hands each payload
 * to a SubscriberAccess instance. Subscribe lets a caller register interest in events by type name
 * through that same instance. Dispose releases the SubscriberAccess.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using APIInterfaces;
using APIInterfaces.Registration;
using Talrelia.Diagnostics;
using SharedControllerInterfaces;
using SubscriptionServices;

namespace RegistrationAPI
{
    /// <summary>
    /// With a single instance and single concurrency, one service object serves every client and
    /// WCF runs its calls one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class RegistrationService : IRegistrationSubscriptionService, ISubscriptionEvent, IDisposable
    {
        string _hubUID;
        IRegistrationController _registrationController;
        ISubscriberAccess _subscriberAccess;

        public RegistrationService(IRegistrationController controller, IHubUID uidProvider)
        {
            Log.Info("Registration Service Starting");
            _hubUID = uidProvider.GetHubUID();
            _registrationController = controller;
            _registrationController.PublishSubscriptionEvent += OnEvent;

            _subscriberAccess = new SubscriberAccess();
            // Keyed by the event type's full name, this getter reads the supported identities from
            // the controller.
            _subscriberAccess.RegisterGetForType(typeof(RegistrationSupportedIdentitiesEvent).FullName, () => _registrationController.GetSupportedIdentities());
        }

        public void Dispose()
        {
            _subscriberAccess.Dispose();
        }

        public List<EventBase> Subscribe(List<string> eventTypeNames, string subscriberName)
        {
            return _subscriberAccess.Subscribe(eventTypeNames, subscriberName);
        }

        /// <summary>
        /// Has no body, so a call only exercises the channel.
        /// </summary>
        public void KeepAlive()
        {
        }

        public void SetRegistrationMetadata(Dictionary<string, FieldRequirement> registrationMetadata)
        {
            _registrationController.SetRegistrationMetadata(registrationMetadata);
        }

        public void RegistrationResponse(string deviceUID, IIdentity assignedIdentity, RegistrationResult failureReason)
        {
            _registrationController.RegistrationResponse(deviceUID, assignedIdentity, failureReason);
        }

        public void LoginRequestResponse(string deviceUID, IIdentity identity, LoginSuccessCode successCode, Dictionary<string, string> registrationData)
        {
            _registrationController.LoginRequestResponse(deviceUID, identity, successCode, registrationData);
        }

        public void StartPersonSelfRegistration()
        {
            _registrationController.StartPersonSelfRegistration();
        }

        public GetLoginsResult GetAllLogins()
        {
            return _registrationController.GetAllLogins();
        }

        public void StopPersonSelfRegistration()
        {
            _registrationController.StopPersonSelfRegistration();
        }


        /// <summary>
        /// Every event the controller publishes is forwarded unchanged to SubscriberAccess for
        /// delivery.
        /// </summary>
        public void OnEvent(EventBase payload)
        {
            _subscriberAccess.Publish(payload);
        }
    }
}
