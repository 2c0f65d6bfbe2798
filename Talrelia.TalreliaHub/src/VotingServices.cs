/*
 * Exposes the multiple-choice and numeric voting controllers as single-instance WCF subscription
 * services. Each service passes the controller's published events and the device monitor's
 * access-point list changes to its SubscriberAccess for publishing. The getters registered by
 * event type name let SubscriberAccess produce the current event of each type. Vote requests and
 * closes go straight to the controller. The two classes have the same shape and differ only in
 * their controller, their capabilities event type and their vote calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using APIInterfaces;
using APIInterfaces.DeviceStatus;
using APIInterfaces.MultiChoiceVoting;
using APIInterfaces.NumericVoting;
using SharedControllerInterfaces;
using SubscriptionServices;

namespace Talrelia.TalreliaHub
{
    /// <summary>
    /// With a single instance and single concurrency, one object serves all clients and handles one
    /// call at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class MultiChoiceVotingService : IMultiChoiceVotingSubscriptionService, IDisposable
    {
        IMultiChoiceVotingController _controller;
        ISubscriberAccess _subscriberAccess;

        public MultiChoiceVotingService(IMultiChoiceVotingController controller, IDeviceMonitor deviceMonitor, IHubUID uidProvider)
        {
            _controller = controller;
            // Subscribed in the constructor and never removed in this class.
            _controller.PublishSubscriptionEvent += OnEvent;
            // the access points votes are heard through, as the display service serves them
            string hubUid = uidProvider.GetHubUID();
            // The hub UID is read once and stamped on every access-point event, whether pushed
            // here or fetched by the getter below.
            deviceMonitor.AccessPointListUpdateEvent += accessPoints => OnEvent(new AccessPointListUpdateEvent(hubUid, accessPoints));

            _subscriberAccess = new SubscriberAccess();
            // Getters are keyed by the event type's full name.
            _subscriberAccess.RegisterGetForType(typeof(FeatureStatusEvent).FullName, () => _controller.GetFeatureStatus());
            _subscriberAccess.RegisterGetForType(typeof(ModalStateEvent).FullName, () => _controller.GetModalState());
            _subscriberAccess.RegisterGetForType(typeof(SupportedIdentitiesEvent).FullName, () => _controller.GetSupportedIdentities());
            _subscriberAccess.RegisterGetForType(typeof(MultiChoiceVotingCapabilitiesEvent).FullName, () => _controller.GetCapabilities());
            // Unlike the other getters, this one builds a fresh event from the monitor's current
            // list each time it runs.
            _subscriberAccess.RegisterGetForType(typeof(AccessPointListUpdateEvent).FullName, () => new AccessPointListUpdateEvent(hubUid, deviceMonitor.GetAccessPointList()));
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
        /// Has no body: calling it changes nothing in the service.
        /// </summary>
        public void KeepAlive()
        {
        }

        public APIMethodInvocationResult RequestOpenModalMultiChoiceVote(List<string> choices, byte minNumResponses, byte maxNumResponses,
                                                                         MultiChoiceVotingFlags flags, OptionalIdentityType requiredIdentityOption, string shortCaption)
        {
            // The last three controller arguments are always null, so this API cannot set them.
            return _controller.RequestOpenModalMultiChoiceVote(choices, minNumResponses, maxNumResponses, flags, requiredIdentityOption, shortCaption, null, null, null);
        }

        public CloseModalMultiChoiceReturnValue CloseModalMultiChoiceVote(uint handle)
        {
            return _controller.CloseModalMultiChoiceVote(handle);
        }

        /// <summary>
        /// Controller events and access-point updates both arrive here and are published unchanged.
        /// </summary>
        public void OnEvent(EventBase payload)
        {
            _subscriberAccess.Publish(payload);
        }
    }

    /// <summary>
    /// Hosted the same way as the multiple-choice service: one instance, one call at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class NumericVotingService : INumericVotingSubscriptionService, IDisposable
    {
        INumericVoteController _controller;
        ISubscriberAccess _subscriberAccess;

        public NumericVotingService(INumericVoteController controller, IDeviceMonitor deviceMonitor, IHubUID uidProvider)
        {
            _controller = controller;
            _controller.PublishSubscriptionEvent += OnEvent;
            // the access points votes are heard through, as for multiple choice
            string hubUid = uidProvider.GetHubUID();
            deviceMonitor.AccessPointListUpdateEvent += accessPoints => OnEvent(new AccessPointListUpdateEvent(hubUid, accessPoints));

            _subscriberAccess = new SubscriberAccess();
            _subscriberAccess.RegisterGetForType(typeof(FeatureStatusEvent).FullName, () => _controller.GetFeatureStatus());
            _subscriberAccess.RegisterGetForType(typeof(ModalStateEvent).FullName, () => _controller.GetModalState());
            _subscriberAccess.RegisterGetForType(typeof(SupportedIdentitiesEvent).FullName, () => _controller.GetSupportedIdentities());
            // The only registration that differs from the multiple-choice service.
            _subscriberAccess.RegisterGetForType(typeof(NumericVotingCapabilitiesEvent).FullName, () => _controller.GetCapabilities());
            _subscriberAccess.RegisterGetForType(typeof(AccessPointListUpdateEvent).FullName, () => new AccessPointListUpdateEvent(hubUid, deviceMonitor.GetAccessPointList()));
        }

        public void Dispose()
        {
            _subscriberAccess.Dispose();
        }

        public List<EventBase> Subscribe(List<string> eventTypeNames, string subscriberName)
        {
            return _subscriberAccess.Subscribe(eventTypeNames, subscriberName);
        }

        public void KeepAlive()
        {
        }

        public APIMethodInvocationResult RequestOpenModalRangeVote(int rangeLow, int rangeHigh, OptionalIdentityType requiredIdentityOption, string caption)
        {
            // The range bounds are passed on unchecked here.
            return _controller.RequestOpenModalRangeVote(rangeLow, rangeHigh, requiredIdentityOption, caption);
        }

        public bool CloseModalRangeVote(uint handle)
        {
            // Returns the controller's bool directly, while the multiple-choice close returns a
            // result object.
            return _controller.CloseModalRangeVote(handle);
        }

        public void OnEvent(EventBase payload)
        {
            _subscriberAccess.Publish(payload);
        }
    }
}
