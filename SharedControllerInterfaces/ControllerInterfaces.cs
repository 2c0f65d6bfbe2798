/*
 * Declares the contracts of the hub controllers for device monitoring, multiple-choice and numeric
 * voting, registration and display. Each extends ISubscriptionPublisher, so besides its request
 * methods it raises PublishSubscriptionEvent. All but the display controller are also IDisposable.
 * Getters return current state as event or status objects, and modal operations are opened by a
 * Request or Display method and closed by a uint handle.
 */
using System;
using System.Collections.Generic;
using APIInterfaces;
using APIInterfaces.DeviceStatus;
using APIInterfaces.MultiChoiceVoting;
using APIInterfaces.NumericVoting;
using APIInterfaces.Registration;
using SubscriptionServices;

namespace SharedControllerInterfaces
{
    /// <summary>A hub controller whose events the API service in front of it passes on to its subscribers.</summary>
    public interface ISubscriptionPublisher
    {
        /// <summary>
        /// Handlers receive each event as an EventBase. The delegate returns nothing, so a
        /// publisher cannot tell whether any handler acted on it.
        /// </summary>
        event SubscriptionEventPayload PublishSubscriptionEvent;
    }

    /// <summary>
    /// Carries a List&lt;AccessPoint&gt;, the same type GetAccessPointList returns, so pushed and
    /// polled data have one shape.
    /// </summary>
    public delegate void AccessPointListUpdate(List<AccessPoint> accessPointList);

    /// <summary>
    /// Reports access points two ways: pushed through AccessPointListUpdateEvent and on request
    /// through GetAccessPointList.
    /// </summary>
    public interface IDeviceMonitor : ISubscriptionPublisher, IDisposable
    {
        event AccessPointListUpdate AccessPointListUpdateEvent;

        List<AccessPoint> GetAccessPointList();

        FeatureStatusEvent GetFeatureStatusEvent();

        List<bool> QueryIdentityAvailability(List<IIdentity> identities);

        List<DeviceIdentitiesCollection> GetDeviceIdentitiesCollections();

        APIMethodInvocationResult SimulateAuthentication(OptionalIdentityType identityToSimulate);
    }

    public interface IMultiChoiceVotingController : ISubscriptionPublisher, IDisposable
    {
        MultiChoiceVotingCapabilitiesEvent GetCapabilities();

        SupportedIdentitiesEvent GetSupportedIdentities();

        FeatureStatusEvent GetFeatureStatus();

        ModalStateEvent GetModalState();

        /// <summary>
        /// Takes three more strings than the voting proxy's method of the same name: longCaption,
        /// isSplittable and howSplitVotesAreEntered. The min and max response counts are bytes, so
        /// each is at most 255.
        /// </summary>
        APIMethodInvocationResult RequestOpenModalMultiChoiceVote(List<string> choices, byte minNumResponses, byte maxNumResponses,
                                                                  MultiChoiceVotingFlags flags, OptionalIdentityType requiredIdentityOption,
                                                                  string shortCaption, string longCaption, string isSplittable, string howSplitVotesAreEntered);

        APIMethodInvocationResult RequestMultiChoiceVoteSimulation(uint handle, uint respondTimeWait, uint respondTimeMax, uint numResponses);

        CloseModalMultiChoiceReturnValue CloseModalMultiChoiceVote(uint handle);

        /// <summary>
        /// Names no vote by handle, unlike RequestMultiChoiceVoteSimulation. It takes a base
        /// station, a location and the vote's shape instead, and its choice count and response
        /// limits are uint, not byte.
        /// </summary>
        APIMethodInvocationResult RequestMultiChoiceVoteSimulationWithoutHandsets(uint baseStation, string location, uint respondTimeWait, uint respondTimeMax,
                                                                                  uint numberOfChoices, uint minNumberResponses, uint maxNumberResponses, uint numberOfVotesToSimulate);

        void MultiChoiceVoteRefreshResponse(uint handle, List<MultiChoiceVoteRefresh> acks);
    }

    public interface INumericVoteController : ISubscriptionPublisher, IDisposable
    {
        NumericVotingCapabilitiesEvent GetCapabilities();

        SupportedIdentitiesEvent GetSupportedIdentities();

        FeatureStatusEvent GetFeatureStatus();

        ModalStateEvent GetModalState();

        /// <summary>
        /// The range limits are signed ints, so negative ranges can be requested.
        /// </summary>
        APIMethodInvocationResult RequestOpenModalRangeVote(int rangeLow, int rangeHigh, OptionalIdentityType requiredIdentityOption, string caption);

        /// <summary>
        /// Closes by handle like the multiple-choice controller, but reports only a bool where
        /// CloseModalMultiChoiceVote returns a CloseModalMultiChoiceReturnValue.
        /// </summary>
        bool CloseModalRangeVote(uint handle);

        APIMethodInvocationResult RequestNumericRangeVoteSimulation(uint handle, uint respondTimeWait, uint respondTimeMax, int rangeLow, int rangeHigh);
    }

    /// <summary>
    /// Answers to registration and login requests come back through RegistrationResponse and
    /// LoginRequestResponse, each naming the device by its deviceUID string.
    /// </summary>
    public interface IRegistrationController : ISubscriptionPublisher, IDisposable
    {
        /// <summary>
        /// Takes an ISubscriptionEvent callback directly, in addition to the
        /// PublishSubscriptionEvent that every controller has.
        /// </summary>
        void SubscribeForRegistrationEvents(ISubscriptionEvent callbackInstance);

        RegistrationSupportedIdentitiesEvent GetSupportedIdentities();

        void SetRegistrationMetadata(Dictionary<string, FieldRequirement> registrationMetadata);

        void RegistrationResponse(string deviceUID, IIdentity assignedIdentity, RegistrationResult failureReason);

        void LoginRequestResponse(string deviceUID, IIdentity identity, LoginSuccessCode successCode, Dictionary<string, string> registrationData);

        void StartPersonSelfRegistration();

        void StopPersonSelfRegistration();

        GetLoginsResult GetAllLogins();
    }

    /// <summary>
    /// The only controller here that does not extend IDisposable, so holders have no Dispose to
    /// call through this interface.
    /// </summary>
    public interface IDisplayController : ISubscriptionPublisher
    {
        SupportedIdentitiesEvent GetSupportedIdentities();

        /// <summary>
        /// Returns a FeatureStatus, where the other controllers return a FeatureStatusEvent.
        /// </summary>
        FeatureStatus GetFeatureStatus();

        /// <summary>
        /// The timeout is a byte, so it ranges from 0 to 255.
        /// </summary>
        APIMethodInvocationResult DisplayMessage(IIdentity identityToRouteTo, string message, bool userCloseable, byte timeout);

        APIMethodInvocationResult DisplayIdentity(IIdentity identityToRouteTo, FixedIdentityType identityToDisplay, bool userCloseable, byte timeout);

        APIMethodInvocationResult DisplayMessages(List<APIInterfaces.Display.MessageInformation> messages);

        APIMethodInvocationResult PopupMessages(List<APIInterfaces.Display.MessageInformation> messages, bool userClosable, byte timeout);

        bool CloseModalDisplay(uint handle);

        ModalStateEvent GetModalState();
    }
}
