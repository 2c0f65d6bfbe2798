/*
 * Sends operator messages to connected display endpoints and keeps track of the one message
 * currently broadcast to everyone. Broadcasts, replies and modal clears each start one task per
 * display proxy held by the base aggregator, wait for all of them and swallow aggregate failures,
 * all under lock(this), which also guards the stored broadcast text. Replies look up each stored
 * message's identity in IdentityCache and turn it into a smartcard, handset index or device route.
 * ModalStateChanged receives display mode events only after SubscribeToOtherServices registers it;
 * a display that loses its mode clears the broadcast and subscribers are notified. Each hub
 * endpoint change rebuilds the proxy set from the endpoints that are detected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading.Tasks;
using APIInterfaces;
using APIInterfaces.Display;
using DisplayAPIProxy;
using SubscriptionServices;
using Talrelia.Diagnostics;
using Talrelia.Data;

namespace Talrelia.Services
{
    // Use a Single instance so the environment manger can be mocked out
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,ConcurrencyMode=ConcurrencyMode.Single)]
    // Just like the svc file specifies a mex endpoint callback we need to specify a callback behaviour to receive incoming events.
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
   
    public class MailboxService : SubscriptionServiceProxyAggregatorBase<DisplayStateProxy,DisplayStateProxyFactory>, IMailboxSubscriptionService, IWorkflowManagerServiceEvents
    {
        /// <summary>
        /// Guards only _latestTask, so queuing work never contends with lock(this).
        /// </summary>
        private object _taskQueueSync = new object();
        /// <summary>
        /// Text of the last broadcast that at least one display accepted; null when nothing is
        /// broadcast or a display lost its modal mode.
        /// </summary>
        private string _currentMessageSentToEveyone;
        /// <summary>
        /// Set by OpenService and CloseService and read by GetServiceInitialisationStatus.
        /// </summary>
        private bool _serviceOpen;
        private ISubscriberAccess<IMailboxServiceEvents> _subscriberAccess;
        private IWorkflowManagerServiceProxy _workflowManagerServiceProxy;
	/// <summary>
	/// Tail of the chain built by EnqueueTask; null until the first action is queued.
	/// </summary>
	private Task _latestTask;
	private IDatabaseAccessServiceProxy _databaseAccessService;
        
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public MailboxService() : base(new DisplayStateProxyFactory())
        {
            // Builds real proxies from the named client endpoint configurations; the workflow
            // proxy is given this instance so it can call back into the service.
            Initialise(new WorkflowManagerServiceProxy(this, "WorkflowManagerServiceClient"),
		      new DatabaseAccessServiceProxy("DatabaseAccessServiceClient"),
                      new SubscriberAccess<IMailboxServiceEvents>());
        }

        /// <summary>
        /// Takes every collaborator from the caller, so none of them is created here.
        /// </summary>
        public MailboxService(IWorkflowManagerServiceProxy workflowManagerServiceProxy,
                              IDatabaseAccessServiceProxy databaseAccessService,
                              ISubscriberAccess<IMailboxServiceEvents> subscriberAccess) : base(new DisplayStateProxyFactory())
        {
            Initialise(workflowManagerServiceProxy,databaseAccessService, subscriberAccess);
        }

        private void Initialise(IWorkflowManagerServiceProxy workflowManagerServiceProxy, IDatabaseAccessServiceProxy databaseAccessService, ISubscriberAccess<IMailboxServiceEvents> subscriberAccess)
        {
            Log.Info("MailBoxService: Initialising");
            _workflowManagerServiceProxy = workflowManagerServiceProxy;
            _subscriberAccess = subscriberAccess;
            _databaseAccessService = databaseAccessService;
            Log.Info("MailBoxService: Initialised");
        }

        #region IMailboxAPIService

        /// <summary>
        /// Closes the modal display on every proxy in parallel. Task.WaitAll waits for all tasks
        /// even when some fail, and the AggregateException is swallowed so one failing display
        /// neither aborts the others nor reaches the caller. The stored broadcast text is left
        /// unchanged here.
        /// </summary>
        public void ClearMessageSentToEveryone()
        {
            lock (this)
            {
                var tasks = new List<Task>();
                foreach (var proxy in _proxies.Values)
                {
                    var tempProxy = proxy;
                    tasks.Add(Task.Factory.StartNew(() => tempProxy.CloseModalDisplay()));
                }
                try
                {
                    Task.WaitAll(tasks.ToArray());
                }
                catch (AggregateException)
                {
                }
            }
        }

        public void SendMessageToEveryone(string message, Boolean alert)
        {
            lock (this)
            {
                var messageList = new List<MessageInformation>();
                // The broadcast is a single message routed by a device identity built from an
                // empty string, with the caller's alert flag.
                messageList.Add(new MessageInformation { IdentityToRouteTo = new DeviceIdentity(string.Empty), Alert = alert, Message = message });
                var displayTasks = new List<Task<APIMethodInvocationResult>>();

                foreach (var proxy in _proxies.Values)
                {
                    var tempProxy = proxy;
                    displayTasks.Add(Task.Factory.StartNew(() => tempProxy.DisplayMessages(messageList)));
                }

                try
                {
                    Task.WaitAll(displayTasks.ToArray());
                }
                catch (AggregateException)
                {
                }

                
                // Status is checked before Result because reading Result on a faulted task
                // rethrows. Example: with three displays where two fault and one returns Success,
                // the message is still stored and published.
                if (displayTasks.Any(t => t.Status == TaskStatus.RanToCompletion
                   && t.Result != null
                   && t.Result.Result == APIMethodInvocationResultType.Success))
                {
                    _currentMessageSentToEveyone = message;
                    MessageSentToEveryoneChanged(_currentMessageSentToEveyone);
                }
            }
        }

        /// <summary>
        /// Builds at most one reply per distinct recipient and pops the list up on every display.
        /// Only AggregateException is caught, so a failure in GetMessagesByMessageIds reaches the
        /// caller.
        /// </summary>
        public void ReplyToMessages(List<int> messageIds, string replyMessage, Boolean alert)
        {
            lock (this)
            {
                try
                {
                    var messages = _databaseAccessService.GetMessagesByMessageIds(messageIds);
                    var displayTasks = new List<Task<APIMethodInvocationResult>>();
                    var messagesList = new List<MessageInformation>();
                    // Holds both identity values and device ids, so one list dedupes all three
                    // routing kinds.
                    var identitiesUsed = new List<string>();
                    foreach (var message in messages)
                    {
                        if (message.IdentityId.HasValue)
                        {
                            // A message whose identity is missing from the cache gets no reply at
                            // all, because the continue below is reached either way.
                            Talrelia.Data.Identity identity = IdentityCache.Instance.GetIdentity(message.IdentityId.Value);
                            
                            if (identity != null)
                            {
                                uint smartCardIdentifier;
                                // A smartcard identity whose value parses as uint is routed by
                                // card number; two messages from the same card produce one reply.
                                if (identity is Talrelia.Data.SmartcardIdentity && uint.TryParse(identity.IdentityValue, out smartCardIdentifier) && !identitiesUsed.Contains(identity.IdentityValue))
                                {
                                    identitiesUsed.Add(identity.IdentityValue);
                                    messagesList.Add(new MessageInformation { IdentityToRouteTo = new APIInterfaces.SmartcardIdentity(smartCardIdentifier), Alert = alert, Message = replyMessage });
                                    continue;
                                }

                                ushort handsetIdentity;
                                // A handset value of 0, or one that does not parse as ushort,
                                // fails this test and falls through to device routing.
                                if (identity is HandsetIndexIdentity && ushort.TryParse(identity.IdentityValue, out handsetIdentity) && handsetIdentity > 0 &&
                                    !identitiesUsed.Contains(identity.IdentityValue))
                                {
                                    identitiesUsed.Add(identity.IdentityValue);
                                    messagesList.Add(new MessageInformation { IdentityToRouteTo = new IndexIdentity(handsetIdentity), Alert = alert, Message = replyMessage });
                                    continue;
                                }

                                // Fallback for any other identity kind: routed by the message's
                                // device id, deduped on that device id.
                                if (!identitiesUsed.Contains(identity.IdentityValue) && !identitiesUsed.Contains(message.DeviceId))
                                {
                                    identitiesUsed.Add(message.DeviceId);
                                    messagesList.Add(new MessageInformation { IdentityToRouteTo = new DeviceIdentity(message.DeviceId), Alert = alert, Message = replyMessage });
                                }
                            }

                            continue;
                        }

                        // Messages without an identity are routed by device id with no dedupe, so
                        // two such messages from one device give two entries.
                        messagesList.Add(new MessageInformation { IdentityToRouteTo = new DeviceIdentity(message.DeviceId), Alert = alert, Message = replyMessage });
                    }

                    // Skips contacting displays when nothing could be routed, for example when
                    // every identity was missing from the cache.
                    if (messagesList.Any())
                    {
                        foreach (var proxy in _proxies.Values)
                        {
                            var tempProxy = proxy;
                            displayTasks.Add(
                                Task.Factory.StartNew(() => tempProxy.PopupMessages(messagesList, true, 0)));
                        }

                        Task.WaitAll(displayTasks.ToArray());
                    }
                }
                catch (AggregateException)
                {
                }
            }
        }
        #endregion

        #region ModalState Handling

        /// <summary>
        /// Handler registered for ModalStateEvent in SubscribeToOtherServices; other event types
        /// are ignored. An unknown endpoint UID makes the dictionary lookup throw, which the outer
        /// catch only logs.
        /// </summary>
        private void ModalStateChanged(EventBase theEvent)
        {
            try
            {
                ModalStateEvent modalStateEvent = theEvent as ModalStateEvent;

                // the hub publishes a display's mode before its reply names the handle: take the event after the call that records it
                if (modalStateEvent != null)
                lock (this)
                {
                    var displayStateProxy = _proxies[theEvent.EndpointUID];
                    // The proxy decides from the new mode handle whether its modal state changed;
                    // only then are all displays rechecked.
                    if (displayStateProxy.HandleModeHandleUpdate(modalStateEvent.ModeHandle))
                    {
                        CheckModalState();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Info("*-*-*-*- Exception in ModalStateChanged: " + e.ToString());
            }
        }

        /// <summary>
        /// Runs inside lock(this) from ModalStateChanged and then takes _proxies, so callers must
        /// keep that lock order. At most one display is closed and one change published per call,
        /// because of the break.
        /// </summary>
        private void CheckModalState()
        {
            if (_currentMessageSentToEveyone != null)
            {
                lock (_proxies)
                {
                    foreach (var proxy in _proxies.Values)
                    {
                        if (proxy.ModeLost())
                        {
                            var tempProxy = proxy;
                            // Started without waiting, so the event handler does not block on the
                            // display's reply.
                            Task.Factory.StartNew(() => tempProxy.CloseModalDisplay());
                            _currentMessageSentToEveyone = null;
                            // Publishes null so subscribers know the broadcast has ended.
                            MessageSentToEveryoneChanged(_currentMessageSentToEveyone);
                            break;
                        }
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Runs queued actions one after another: each continuation starts once the previous task
        /// has finished, whether it succeeded or faulted.
        /// </summary>
        private void EnqueueTask(Action action)
        {
            lock (_taskQueueSync)
            {
                if (_latestTask == null)
                    _latestTask = Task.Factory.StartNew(action);
                else
                    _latestTask = _latestTask.ContinueWith(tsk => action());
            }
        }

        public string GetMessageSentToEveryone()
        {
            lock (this)
            {
                return _currentMessageSentToEveyone;
            }
        }



        /// <summary>
        /// Disposes the base aggregator first, then closes each channel only while it is Opened,
        /// then releases the subscriber access.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();

            if (_workflowManagerServiceProxy.State == CommunicationState.Opened)
                _workflowManagerServiceProxy.Close();

            if (_databaseAccessService.State == CommunicationState.Opened)
                _databaseAccessService.Close();

            _subscriberAccess.Dispose();
        }

        #region IMailBoxService

        /// <summary>
        /// Subscription calls are serialised with the message operations through lock(this).
        /// </summary>
        public void Subscribe(MailBoxServiceSubscriptionTopics topic, string subscriberName)
        {
            lock (this)
            {
                _subscriberAccess.Subscribe(topic, subscriberName);
            }
        }

        public void UnsubscribeFromAllTopics()
        {
            lock (this)
            {
                _subscriberAccess.UnsubscribeFromAllTopics();
            }
        }

        public bool AmISubscribed()
        {
            lock (this)
            {
                return _subscriberAccess.AmISubscribed();
            }
        }

        #endregion

        #region IMailBoxServiceEvents
        /// <summary>
        /// Pushes the new broadcast text, or null when cleared, to every subscriber of the
        /// availability and configuration topic.
        /// </summary>
        public void MessageSentToEveryoneChanged(string modalMessage)
        {
            Action<IMailboxServiceEvents> action = callback => callback.MessageSentToEveryoneChanged(modalMessage);
            _subscriberAccess.Publish(MailBoxServiceSubscriptionTopics.ServiceAvailabilityAndConfiguration, action);
        }

        #endregion

        #region IServiceStatus Methods

        /// <summary>
        /// Status changes reported by other services do not affect this service.
        /// </summary>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            //Do Nothing
        }

        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            var status = _serviceOpen ? ServiceInitialisationStatus.Initialised : ServiceInitialisationStatus.Uninitialised;
            return status;
        }

        /// <summary>
        /// Reports the version of the assembly that contains this service.
        /// </summary>
        public Version GetServiceVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        #endregion IServiceStatus Methods

        #region Convenience Methods to Encapsulate APIs of Subscription Services

        public void SubscribeToOtherServices()
        {
            // Subscribes to workflow manager availability under this class's type name.
            _workflowManagerServiceProxy.Subscribe(WorkflowManagerServiceSubscriptionTopics.Availability, GetType().Name);

            _eventDispatcher.RegisterHandlerForType(typeof(ModalStateEvent), ModalStateChanged);
        }

        /// <summary>
        /// Unsubscribes and closes the workflow proxy regardless of state, but closes the database
        /// proxy only when Opened. If unsubscribing throws, the closes after it are skipped and the
        /// exception is only logged.
        /// </summary>
        public void UnsubscribeAll()
        {
            try
            {
                _workflowManagerServiceProxy.UnsubscribeFromAllTopics();
                _workflowManagerServiceProxy.Close();

                if (_databaseAccessService.State == CommunicationState.Opened)
                {
                    _databaseAccessService.Close();
                }
            }
            catch (Exception exception)
            {
                Log.Info("Exception while unsubscribing : " + exception);
            }
        }

        /// <summary>
        /// Marks the service as initialised and tells status subscribers, matching what
        /// GetServiceInitialisationStatus then returns.
        /// </summary>
        public void OpenService()
        {
            _serviceOpen = true;
            Action<IServiceStatusEvents> action = callback => callback.ServiceInitialisationStatusChanged(ServiceInitialisationStatus.Initialised, GetType().Name);
            _subscriberAccess.Publish(ServiceStatusEventsSubscriptionTopics.ServiceAvailabilityAndConfiguration, action);
        }

        public void CloseService()
        {
            _serviceOpen = false;
            Action<IServiceStatusEvents> action = callback => callback.ServiceInitialisationStatusChanged(ServiceInitialisationStatus.Uninitialised, GetType().Name);
            _subscriberAccess.Publish(ServiceStatusEventsSubscriptionTopics.ServiceAvailabilityAndConfiguration, action);
        }

        #endregion

        #region ISubscriptionEvents Implementation

        /// <summary>
        /// Replaces every display proxy on each hub change: existing proxies are closed and new
        /// ones are connected only to endpoints in the Detected state, asking for ModalStateEvent
        /// notifications. Holding lock(this) keeps broadcasts and replies from running against a
        /// half-built proxy set.
        /// </summary>
        public void HubEndpointListChanged(List<SubscriptionEndpoint> hubEndpoints)
        {
            lock (this)
            {
                CloseProxies();
                var clientEndpoints = hubEndpoints.Where(ep => ep.DetectionState == EndpointDetectionState.Detected);
                var eventNames = new List<string> { typeof(ModalStateEvent).FullName };
                ConnectToEndpoints("AudioActionService",clientEndpoints, "display", eventNames, false);

            }
        }

        #endregion
    }
}
