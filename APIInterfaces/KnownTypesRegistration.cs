/*
 * Registers in one place every event type, and every identity type that events carry, with the
 * subscription library's KnownTypesProvider. The identity classes are included because result
 * classes hold them in List<IIdentity>, which the serializer cannot resolve without them.
 */
using System;
using APIInterfaces.DeviceStatus;
using APIInterfaces.Microphone;
using APIInterfaces.MultiChoiceVoting;
using APIInterfaces.NumericVoting;
using APIInterfaces.Registration;
using SubscriptionServices;

namespace APIInterfaces
{
    /// <summary>Makes the API's events and the identities they carry known to the subscription contracts.</summary>
    public static class KnownTypesRegistration
    {
        /// <summary>
        /// Each call registers the whole list again; a new event type has to be added here before
        /// it can be sent through the subscription contracts.
        /// </summary>
        public static void RegisterTypes()
        {
            // AudioStateEvent is not in this list; AudioService.RegisterKnownTypes registers it
            // separately.
            foreach (Type type in new[]
                {
                    typeof(FeatureStatusEvent), typeof(SupportedIdentitiesEvent), typeof(ModalStateEvent), typeof(LicensesExceededEvent),
                    typeof(IndexIdentity), typeof(SmartcardIdentity), typeof(DeviceIdentity), typeof(UsernamePasswordIdentity),
                    typeof(AccessPointListUpdateEvent),
                    typeof(MultiChoiceVotingCapabilitiesEvent), typeof(MultiChoiceResultsEvent),
                    typeof(NumericVotingCapabilitiesEvent), typeof(SingleResultsEvent),
                    typeof(RegistrationSupportedIdentitiesEvent),
                    typeof(MicrophoneCapabilitiesEvent), typeof(MicrophoneSessionStateEvent), typeof(MicrophoneStateEvent)
                })
            {
                KnownTypesProvider.RegisterKnownType(type);
            }
        }
    }
}
