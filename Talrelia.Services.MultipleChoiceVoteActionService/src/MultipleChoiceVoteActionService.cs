/*
 * Runs multiple-choice votes on a set of hub proxies, saves each vote's action, poll and responses
 * through the database access service, and publishes every stage to subscribers. Public vote
 * commands and most hub and session events are turned into actions on one serial task chain, so
 * they run one after another in the order they arrive. Each queued action then takes `_lockThis`
 * while it reads or changes the shared vote state. The current question, session, agenda, poll
 * round and the `_hubsAcquiredForVoting` flag link these steps. A question must be submitted, and
 * a session must be running, before a vote can start and be recorded.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.ServiceModel;
using System.Collections.Generic;
using System.ServiceModel.Activation;
using Talrelia.Data;
using Talrelia.Diagnostics;
using Talrelia.ServiceModel;
using System.Threading.Tasks;
using APIInterfaces;
using APIInterfaces.MultiChoiceVoting;
using SubscriptionServices;
using Talrelia.Services.Utilities;
using DeviceStatus = APIInterfaces.DeviceStatus;


namespace Talrelia.Services
{
    #region Service Class - MultipleChoiceVoteActionService Implementation

    /// <summary>
    /// The MultipleChoiceVoteActionService offers functionality for the managing a multiple choice voting action. 
    /// </summary>
    [CallbackBehavior(
        ConcurrencyMode = ConcurrencyMode.Single)]
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single, 
        ConcurrencyMode = ConcurrencyMode.Single)]        
    public class MultipleChoiceVoteActionService : SubscriptionServiceProxyAggregatorBase<MultipleChoiceVoteStateProxy, MultipleChoiceVoteStateProxyFactory>, IMultipleChoiceVoteActionSubscriptionService,
        IWorkflowManagerServiceEvents, ISessionManagerServiceEvents, IDatabaseManagerServiceEvents, IAgendaServiceEvents
    {
        /// <summary>
        /// Proxies to the other services; they are set once in Initialize and released in Dispose.
        /// </summary>
        private IWorkflowManagerServiceProxy _workflowManagerServiceProxy;
        /// <summary>
        /// Publishes events to subscribers by topic. Every notification this service sends goes
        /// through it.
        /// </summary>
        private ISubscriberAccess<IMultipleChoiceVoteActionServiceEvents> _subscriberAccess;
        private IDatabaseAccessServiceProxy _databaseAccessService;
        private IDatabaseManagerServiceProxy _databaseManagerService;
        private ISessionManagerServiceProxy _sessionManagerService;
        private IAgendaServiceProxy _agendaService;
        
        /// <summary>
        /// Guards the vote state fields below. The hub proxy collection has its own lock,
        /// `_proxies`, which is taken inside this one where both are needed.
        /// </summary>
        private object _lockThis = new object();

        #region Variables

        /// <summary>
        /// The vote action being recorded. It counts as active only while it is non-null and
        /// IsStarted is true (see IsCurrentVoteActionActive). It is replaced when a new vote starts
        /// and cleared when a database opens.
        /// </summary>
        private VoteAction _currentVoteAction;
        /// <summary>
        /// The poll row for the running vote. It is created after the action, because it takes the
        /// action's id, and is set to null once it is closed or voided.
        /// </summary>
        private Poll _currentPoll;
        /// <summary>
        /// Loaded when a database opens.
        /// </summary>
        private VoteOptionDefault _defaultVoteOption;
        private Session _currentSession;
        private Agenda _currentAgenda;
        /// <summary>
        /// The last lifecycle status sent through MultipleChoiceVoteQuestionStatusChanged, returned
        /// by GetCurrentMultipleChoiceVoteQuestionStatus.
        /// </summary>
        private MultipleChoiceVoteQuestionStatusFlags _currentVoteQuestionStatus =
            MultipleChoiceVoteQuestionStatusFlags.Ready;
        /// <summary>
        /// The last published snapshot of hub feature state. UpdateServiceStatus replaces it only
        /// when a newly built snapshot is not equal to it.
        /// </summary>
        private MultipleChoiceVoteActionServiceStatus _serviceStatus;

        /// <summary>
        /// True only after at least one hub accepted the vote request and the vote was recorded. It
        /// is cleared on stop or cancel. CheckVoteState does nothing while it is false.
        /// </summary>
        private bool _hubsAcquiredForVoting = false;

        /// <summary>
        /// The question the next StartMultipleChoiceVote will use. SubmitQuestion sets it, and
        /// StartMultipleChoiceVote reloads it from the database when given a different id.
        /// </summary>
        private Question _currentQuestion;
        
        /// <summary>
        /// Name given to the next vote action. StartMultipleChoiceVote stores it cut to 200
        /// characters. Session changes reset it to empty.
        /// </summary>
        private string _voteActionName = string.Empty;

        /// <summary>
        /// Set by SubmitPollRound. When it is non-null, its id overrides `_currentPollRoundId` on
        /// the next poll.
        /// </summary>
        private PollRound _currentPollRound;

        /// <summary>
        /// Poll round id passed to StartMultipleChoiceVote or announced by PollRoundStarted. It is
        /// used for the next poll only when no poll round object has been submitted.
        /// </summary>
        private int? _currentPollRoundId;
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor: builds real client proxies from the named endpoint configurations.
        /// The constructor below accepts prebuilt ones instead.
        /// </summary>
        public MultipleChoiceVoteActionService()
            : base(new MultipleChoiceVoteStateProxyFactory())
        {
            Initialize(
                new WorkflowManagerServiceProxy(this, "WorkflowManagerServiceClient"),
                new DatabaseAccessServiceProxy("DatabaseAccessServiceClient"),
                new DatabaseManagerServiceProxy(this, "DatabaseManagerServiceClient"),
                new SessionManagerServiceProxy(this, "SessionManagerServiceClient"),
                new AgendaServiceProxy(this, "AgendaServiceClient"),
                new SubscriberAccess<IMultipleChoiceVoteActionServiceEvents>());
        }

        /// <summary>
        /// Takes each collaborator from the caller, so test doubles can be injected. Both
        /// constructors end in the same Initialize call.
        /// </summary>
        public MultipleChoiceVoteActionService(IWorkflowManagerServiceProxy workflowManagerServiceProxy,
            IDatabaseAccessServiceProxy databaseAccessService,
            IDatabaseManagerServiceProxy databaseManagerService,
            ISessionManagerServiceProxy sessionManagerService,
            IAgendaServiceProxy agendaService,
            ISubscriberAccess<IMultipleChoiceVoteActionServiceEvents> subscriberAccess)
        : base(new MultipleChoiceVoteStateProxyFactory())
        {
            Initialize(
                workflowManagerServiceProxy,
                databaseAccessService,
                databaseManagerService,
                sessionManagerService,
                agendaService,
                subscriberAccess);
        }

        #endregion 

        #region Service Operation Implementation

        /// <summary>
        /// Subscription calls run at once under the state lock rather than through the task queue.
        /// </summary>
        public void Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics topic, string subscriberName)
        {
            lock (_lockThis)
            {
                _subscriberAccess.Subscribe(topic, subscriberName);
            }
        }

        public void UnsubscribeFromAllTopics()
        {
            lock (_lockThis)
            {
                _subscriberAccess.UnsubscribeFromAllTopics();
            }
        }

        public bool AmISubscribed()
        {
            lock (_lockThis)
            {
                return _subscriberAccess.AmISubscribed();
            }
        }

        /// <summary>
        /// Returns the stored snapshot object itself, not a copy. UpdateServiceStatus replaces the
        /// whole object rather than changing it.
        /// </summary>
        public MultipleChoiceVoteActionServiceStatus GetServiceStatus()
        {
            lock (_lockThis)
            {
                return _serviceStatus;
            }
        }

        public VoteAction GetCurrentMultipleChoiceVoteAction()
        {
            lock (_lockThis)
            {
                return _currentVoteAction;
            }

        }

        public Question GetCurrentMultipleChoiceVoteQuestion()
        {
            lock (_lockThis)
            {
                return _currentQuestion;
            }

        }

        public MultipleChoiceVoteQuestionStatusFlags GetCurrentMultipleChoiceVoteQuestionStatus()
        {
            lock (_lockThis)
            {
                return _currentVoteQuestionStatus;
            }
        }

        /// <summary>
        /// `_latestTask` is the tail of the serial queue, and `_taskQueueSync` guards reading and
        /// replacing it.
        /// </summary>
        object _taskQueueSync = new object();
        Task _latestTask;

        /// <summary>
        /// Serializes work: the first action starts a task, and each later action is chained as a
        /// continuation of the previous tail. A plain ContinueWith runs whatever way the previous
        /// task ended, so a faulted action does not block the ones after it. Callers return before
        /// their action has run.
        /// </summary>
        private void EnqueueTask(Action action)
        {
            lock (_taskQueueSync)
            {
                if (_latestTask == null)
                {
                    _latestTask = Task.Factory.StartNew(action);
                }
                else
                {
                    _latestTask = _latestTask.ContinueWith(tsk => action());
                }
            }
        }

        /// <summary>
        /// Queues the start of a vote and returns at once. Hub results and failures arrive only as
        /// published events. The queued action does nothing unless the current question is a
        /// ChoiceQuestion, so SubmitQuestion (or an earlier start) must have set one.
        /// </summary>
        public void StartMultipleChoiceVote(string voteActionName, int questionId, int? currentPollRoundId, APIInterfaces.OptionalIdentityType requiredIdentityOption, Dictionary<string, MultiChoiceDeviceOptionFlags> perDeviceOverrideFlags)
        {
            EnqueueTask(() =>
            {
                try
                {
                    lock (_lockThis)
                    {
                        Log.Info("Lock MultipleChoiceVoteActionService: StartMultipleChoiceVote: Lock obtained");
                        // we need a question in a voting state, anything else means this is invalid
                        if (_currentQuestion is ChoiceQuestion)
                        {
                            // if somehow we are starting a new vote while one is still active, we want to
                            // stop the old one.
                            if (IsCurrentVoteActionActive())
                            {
                                // A vote that is still running is voided and its subscribers told
                                // it was cancelled, so that two polls are never open at the same
                                // time.
                                Log.Info("MultipleChoiceVoteActionService: Start Vote - Cancel previous");
                                CancelActiveVote();
                                MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags.Cancelled);
                            }

                            // Recorded before the new poll entity is created in
                            // MultipleChoiceVoteStarted, which reads it.
                            _currentPollRoundId = currentPollRoundId;

                            // Build the list of choices from the question
                            List<string> choices = new List<string>();

                            #region New/Changed Question processing

                            // Reloads the question when the requested id differs from the held
                            // one. When the loaded question comes without choices, its choice sets
                            // are fetched separately and appended.
                            if (_currentQuestion == null || _currentQuestion.QuestionId != questionId)
                            {
                                _currentQuestion = _databaseAccessService.GetQuestion(questionId);

                                if (!((ChoiceQuestion)_currentQuestion).Choices.Any())
                                {
                                    foreach (var choiceSet in GetChoiceSetsForQuestion(questionId))
                                    {
                                        ((ChoiceQuestion)_currentQuestion).Choices.Add(choiceSet);
                                    }
                                }
                            }
                            // Choice texts are sent to the hubs in the question's own order, so
                            // each position on a device matches the same index in Choices.
                            var question = (ChoiceQuestion)_currentQuestion;
                            foreach (var choice in question.Choices)
                            {
                                choices.Add(choice.Text);
                            }

                            // When all MaxChoices must be picked, the minimum equals the maximum.
                            // Example: MaxChoices 3 with IsMaxChoicesRequired gives min 3 and max
                            // 3; without it, min 1 and max 3.
                            byte minChoices = (byte) (question.IsMaxChoicesRequired ? question.MaxChoices : 1);

                            MultiChoiceVotingFlags flags = question.IsRanked ? MultiChoiceVotingFlags.RankedVote : MultiChoiceVotingFlags.NoFlags;
                            
                            // One request task per hub, so all hubs are asked in parallel and then
                            // waited on together.
                            List<Task<APIInterfaces.APIMethodInvocationResult>> tasks = new List<Task<APIInterfaces.APIMethodInvocationResult>>();

                            // Locked so the proxy collection cannot change while the requests are
                            // being started.
                            lock (_proxies)
                            {
                                foreach (var proxy in _proxies)
                                {
                                    // The question name is cut to at most 256 characters before it
                                    // is sent to a hub.
                                    var tempName = question.Name.Substring(0, Math.Min(256, question.Name.Length));

                                    // Copied to a local so each lambda holds its own proxy entry.
                                    var tempProxy = proxy;
                                    tasks.Add(Task.Factory.StartNew(() =>
                                        {
                                            MultiChoiceDeviceOptionFlags perDeviceDisplayOptions = MultiChoiceDeviceOptionFlags.None;

                                            if (perDeviceOverrideFlags != null)
                                            {
                                                try
                                                {
                                                    // The device serial is taken as the second
                                                    // colon-separated part of the proxy key, for example
                                                    // "x:1234" gives "1234". A key without a colon
                                                    // throws here. The exception is logged and the flags
                                                    // stay None, as they also do when TryGetValue finds
                                                    // no entry.
                                                    string serial = tempProxy.Key.Split(':')[1];
                                                    perDeviceOverrideFlags.TryGetValue(serial, out perDeviceDisplayOptions);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Error("Exception in StartMultipleChoiceVote when parsing hub type: " + ex);
                                                }
                                            }

                                            Log.Info("MultipleChoiceVoteActionService: RequestOpenModalMultiChoiceVote");
                                            return tempProxy.Value.RequestOpenModalMultiChoiceVote(
                                                choices, minChoices, (byte) question.MaxChoices,
                                                flags, requiredIdentityOption, tempName, perDeviceDisplayOptions);
                                        }));
                                }
                            }

                            try
                            {
                                // Waits for every hub. A hub that throws faults its task; the
                                // AggregateException is logged and the outcome is judged per task
                                // below.
                                Task.WaitAll(tasks.ToArray());

                            }
                            catch (AggregateException ex)
                            {
                                Log.Error("Exception in StartMultipleChoiceVote when requesting vote: " + ex);
                            }

                            // The vote counts as started when a session is running and at least
                            // one hub returned Success. Hubs that failed or timed out do not block
                            // the start.
                            if (_currentSession != null && tasks.Any(t => t.Status == TaskStatus.RanToCompletion && t.Result != null && t.Result.Result == APIInterfaces.APIMethodInvocationResultType.Success))
                            {
                                _voteActionName = voteActionName.Substring(0, Math.Min(voteActionName.Length, 200));
                                _hubsAcquiredForVoting = true;
                                MultipleChoiceVoteStarted();
                                MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags.Voting);
                            }
                            else
                            {
                                lock (_proxies)
                                {
                                    // On failure the close request goes to every hub, so hubs that
                                    // did open the vote are released.
                                    CloseAnyOpenVote();
                                }

                                // The first result from any hub that finished with a non-null
                                // result. If no hub did, FirstOrDefault yields the enum's default
                                // value.
                                APIInterfaces.APIMethodInvocationResultType result =
                                    tasks.Where(t => t.Status == TaskStatus.RanToCompletion && t.Result != null).Select(t => t.Result.Result).
                                        FirstOrDefault();

                                // A specific reason is reported only when all hubs with a result
                                // agree. Example: two hubs both TimedOut gives TimedOut; one
                                // TimedOut and one TransportError gives Unknown. Successes with no
                                // session also agree on Success, which falls to Unknown.
                                if (tasks.All(t => t.Status != TaskStatus.RanToCompletion || t.Result == null || t.Result.Result == result))
                                {
                                    switch (result)
                                    {
                                        case APIInterfaces.APIMethodInvocationResultType.TimedOut:
                                            MultipleChoiceVoteFailed(
                                                MultipleChoiceVoteFailedReason.TimedOut);
                                            break;
                                        case APIInterfaces.APIMethodInvocationResultType.TransportError:
                                            MultipleChoiceVoteFailed(
                                                MultipleChoiceVoteFailedReason.TransportError);
                                            break;
                                        case APIInterfaces.APIMethodInvocationResultType.HubNotAvaliable:
                                            MultipleChoiceVoteFailed(
                                                MultipleChoiceVoteFailedReason.HubNotAvaliable);
                                            break;
                                        case APIInterfaces.APIMethodInvocationResultType.InvalidArgs:
                                            MultipleChoiceVoteFailed(
                                                MultipleChoiceVoteFailedReason.InvalidArgs);
                                            break;
                                        default:
                                            MultipleChoiceVoteFailed(
                                                MultipleChoiceVoteFailedReason.Unknown);
                                            break;
                                    }
                                }
                                else
                                {
                                    MultipleChoiceVoteFailed(
                                                MultipleChoiceVoteFailedReason.Unknown);
                                }
                                
                                // After a failed start the question is given the New, Voting and
                                // Reuse flags together.
                                MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags.New | MultipleChoiceVoteQuestionStatusFlags.Voting | MultipleChoiceVoteQuestionStatusFlags.Reuse);
                            }
                        }

                            #endregion

                    }
                }
                catch (Exception ex)
                {
                    // Any other exception still closes the vote on the hubs and reports an Unknown
                    // failure, but it publishes no question status change.
                    Log.Error("Exception in MultipleChoiceVoteActionService.StartMultipleChoiceVoting : " + ex);

                    lock (_proxies)
                    {
                        CloseAnyOpenVote();
                    }

                    MultipleChoiceVoteFailed(
                        MultipleChoiceVoteFailedReason.Unknown);
                }                
            });
          

        }

        /// <summary>
        /// Queued. Ends a running vote normally: its poll is closed and saved and the question
        /// returns to Ready. With no active vote it does nothing.
        /// </summary>
        public void StopMultipleChoiceVote()
        {
            EnqueueTask(() =>
            {
                try
                {
                    lock (_lockThis)
                    {
                        Log.Info("MultipleChoiceVoteActionService: Stop Vote");
                        // we only stop a vote if one is running
                        if (IsCurrentVoteActionActive())
                        {
                            StopActiveVote();
                        }
                    }

                }
                catch (Exception ex)
                {
                    Log.Error("Exception in StopMultipleChoiceVote : " + ex);
                }

            }); 
            
        }

        /// <summary>
        /// Queued. Unlike stop, cancel marks the poll void and sets the question status to
        /// Cancelled.
        /// </summary>
        public void CancelMultipleChoiceVote()
        {
            EnqueueTask(() =>
            {
                try
                {
                    lock (_lockThis)
                    {
                        Log.Info("MultipleChoiceVoteActionService: Cancel Vote");
                        // we only stop a vote if one is running
                        if (IsCurrentVoteActionActive())
                        {
                            CancelActiveVote();
                            MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags.Cancelled);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Log.Error("Exception in CancelMultipleChoiceVote : " + ex);
                }

            });
        }

        /// <summary>
        /// Queued. The name is published even when no vote action exists. An existing action is
        /// renamed and saved only when its stored name differs. The name is not cut to 200
        /// characters here, unlike in StartMultipleChoiceVote.
        /// </summary>
        public void UpdateMultipleChoiceVoteActionName(string voteActionName)
        {
            EnqueueTask(() =>
            {
                try
                {
                    lock (_lockThis)
                    {
                        if (_voteActionName != voteActionName)
                        {
                            Update_MultipleChoiceVoteActionName(voteActionName);
                            if (_currentVoteAction != null && _currentVoteAction.Name != voteActionName)
                            {
                                _currentVoteAction.Name = voteActionName;
                                // The saved entity returned by the database replaces the held one,
                                // and AcceptChanges marks it unchanged.
                                _currentVoteAction = _databaseAccessService.SaveVoteAction(_currentVoteAction);
                                _currentVoteAction.AcceptChanges();
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Log.Error("Exception in UpdateMultipleChoiceVoteActionName : " + ex);
                }
            });
        }

        // Simulated Vote
        public void StartSimulatedMultipleChoiceVote(uint handle, uint respondTimeWait, uint respondTimeMax, int questionId)
        {
        }


        /// <summary>
        /// Submit a question to the vote action service.
        /// The question is then able to be used for the next
        /// StartMultipleChoiceVote call.
        /// </summary>
        /// <param name="question">Question to specify</param>
        /// <returns>
        /// The Question Id: a newly created one, or that of an already existing question
        /// with the same Guid.
        /// In all cases, the provided question is queued as the question
        /// to use for the next vote.
        /// </returns>
        public int SubmitQuestion(Question question)
        {
            // Runs at once under the state lock rather than through the queue, so the returned id
            // is known when the call returns.
            lock (_lockThis)
            {
                var unique = false;
                // Any Question that is not a ChoiceQuestion makes this cast throw an
                // InvalidCastException.
                _currentQuestion = (ChoiceQuestion)question;

                //logic to see if reuse the question
                if (_currentQuestion.QuestionGuid == null)
                {
                    unique = true;
                }
                else
                {
                    var existingQuestion = _databaseAccessService.GetQuestionByGuid(question.QuestionGuid.Value);
                    unique = existingQuestion == null;

                    if (existingQuestion != null)
                    {
                        _currentQuestion.QuestionId = existingQuestion.QuestionId;
                    }
                }

                //if it is unique then save it
                if (unique)
                {
                    // The saved id is written back. Marking the question and its choice sets as
                    // accepted keeps them from being seen as changed when the vote action is saved
                    // later.
                    _currentQuestion.QuestionId = _databaseAccessService.SaveQuestion(question);
                    _currentQuestion.AcceptChanges();

                    foreach (ChoiceSet set in ((ChoiceQuestion)_currentQuestion).Choices)
                    {
                        set.AcceptChanges();
                    }
                }

                Action<IMultipleChoiceVoteActionServiceEvents> eventAction =
                    delegate(IMultipleChoiceVoteActionServiceEvents callback)
                    {
                        callback.MultipleChoiceVoteQuestionSubmitted(_currentQuestion);
                    };

                // Subscribers get the submitted question first, then the New status.
                _subscriberAccess.Publish(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteQuestionSubmitted, eventAction);

                MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags.New);
                
            }

             return _currentQuestion.QuestionId;
        }

        /// <summary>
        /// Notifies subscribers that the current vote question has went through
        /// a key stage of the vote lifecycle, such as being submitted, 
        /// starting a vote etc.
        /// 
        /// This bridges between the  lifecycle and the voting process
        /// </summary>
        /// <param name="newStatus">The current status of the vote question</param>
        public void MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags newStatus)
        {
            // Locks on the instance itself, which is a separate lock from `_lockThis`. Most
            // callers already hold `_lockThis` when they call this.
            lock (this)
            {
                Log.Verbose("MultipleChoiceVoteActionService.MultipleChoiceVoteQuestionStatusChanged method");
                _currentVoteQuestionStatus = newStatus;
                Action<IMultipleChoiceVoteActionServiceEvents> eventAction =
                   delegate(IMultipleChoiceVoteActionServiceEvents callback)
                   {
                       callback.MultipleChoiceVoteQuestionStatusChanged(newStatus);
                   };
                _subscriberAccess.Publish(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteQuestionStatusChanged, eventAction);

            }
        }

        /// <summary>
        /// Saves the given poll round and keeps it, so its id is used for the next poll. Passing
        /// null clears the held round and returns -1.
        /// </summary>
        public int SubmitPollRound(PollRound p)
        {
            lock (_lockThis)
            {
                _currentPollRound = p;
                if (_currentPollRound != null)
                {
                    _currentPollRound.PollRoundId = _databaseAccessService.SavePollRound(_currentPollRound);
                }
            }

            if (_currentPollRound == null)
            {
                return -1;
            }
            return _currentPollRound.PollRoundId;
        }

        /// <summary>
        /// Passes straight through to the database service, without the lock or the queue.
        /// </summary>
        public Question GetQuestion(int questionId)
        {
            return _databaseAccessService.GetQuestion(questionId);
        }

        public List<ChoiceSet> GetChoiceSetsForQuestion(int questionId)
        {
            return _databaseAccessService.GetChoiceSetsForQuestion(questionId);
        }

        #endregion

        #region ISubscriptionService Callbacks

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void ServiceInitialisationStatusChanged(
            ServiceInitialisationStatus status, string serviceName)
        {}

        /// <summary>
        /// Queued. Every hub change drops all proxies and ends any running vote. The published hub
        /// status is rebuilt from the now-empty proxy set, and then connections are made again.
        /// </summary>
        public void HubEndpointListChanged(List<SubscriptionEndpoint> hubEndpoints)
        {
            EnqueueTask(() =>
                {
                    lock (_lockThis)
                    {
                        CloseProxies();
                        MultipleChoiceVoteStopped();
                        UpdateServiceStatus();
                        // Only endpoints marked Detected are reconnected. Each new connection
                        // subscribes to the five event type names listed below.
                        var remoteEndpoints = hubEndpoints.Where(ep => ep.DetectionState == EndpointDetectionState.Detected);

                        // Action is used to connect to the new
                        // endpoints.
                        List<string> eventTypes = new List<string>
                        {
                            typeof (FeatureStatusEvent).FullName,
                            typeof (ModalStateEvent).FullName,
                            typeof (MultiChoiceVotingCapabilitiesEvent).FullName,
                            typeof (MultiChoiceResultsEvent).FullName,
                            typeof (DeviceStatus.AccessPointListUpdateEvent).FullName
                        };

                        ConnectToEndpoints(
                            "MultipleChoiceVoteActionService",
                            remoteEndpoints,
                          "multichoicevoting",
                          eventTypes,
                          false);
                    }
                });
        }

        // See ISessionManagerSubscriptionService
        public void SessionStarted(Session session)
        {
            // Queued. A running vote is stopped through StopMultipleChoiceVote, which queues
            // another action, so the stop runs after this action has switched the session and
            // agenda.
            EnqueueTask(() =>
            {
                try
                {
                    lock (_lockThis)
                    {
                        if (IsCurrentVoteActionActive())
                        {
                            StopMultipleChoiceVote();
                        }                        

                        // The session and agenda are used later as the SessionId of polls and
                        // responses and the AgendaId of new vote actions.
                        _currentSession = session;
                        _currentAgenda = _sessionManagerService.GetCurrentAgenda();
                        Update_MultipleChoiceVoteActionName(string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Log.Info("Exception in MultipleChoiceVoteActionService SessionStarted:\r\n" + ex);
                }
            });
        }


        // See ISessionManagerSubscriptionService
        public void SessionStopped()
        {
            // Queued. Clears the session and agenda. While no session is set,
            // StartMultipleChoiceVote cannot succeed and CreateNewVoteResponseEntities saves
            // nothing.
            EnqueueTask(() =>
            {
                try
                {
                    lock (_lockThis)
                    {
                        if (IsCurrentVoteActionActive())
                        {
                            StopMultipleChoiceVote();
                        }

                        _currentSession = null;
                        _currentAgenda = null;
                        Update_MultipleChoiceVoteActionName(string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in MultipleChoiceVoteActionService SessionStopped:\r\n" + ex);
                }
            });
        }

        // See ISessionManagerServiceEvents
        public void SessionManagerServiceReset(List<Session> sessions, Session currentSession)
        {
            // Queued. Replays SessionStarted for the reported current session, which queues one
            // more action. Completion is reported back to the session manager after that call,
            // unless an exception is thrown first.
            EnqueueTask(() =>
            {
                try
                {
                    lock (_lockThis)
                    {
                        if (currentSession != null)
                        {
                            SessionStarted(currentSession);
                        }
                    }

                    _sessionManagerService.SessionManagerServiceResetActionsComplete("MultipleChoiceVoteActionService");
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in SessionManagerServiceReset:\r\n" + ex);
                }
            });
        }

        // See ISessionManagerSubscriptionService
        public void SessionsUpdated(List<Session> sessions)
        {
        }

        // See ISessionManagerSubscriptionService
        public void SessionsDeleted(List<Int32> sessionIds)
        {
        }

        // See IDatabaseManagerSubscriptionService
        public void DatabaseOpened(Database database)
        {
            // Queued. Clears the vote action and loads the default vote option under the lock. The
            // database manager is then told this service has finished.
            EnqueueTask(() =>
            {
                try
                {
                    lock (_lockThis)
                    {
                        OnDatabaseOpened();
                    }

                    _databaseManagerService.DatabaseOpenedActionsComplete("MultipleChoiceVoteActionService");
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in DatabaseOpened:\r\n" + ex);
                }
            });
        }

        // See IDatabaseManagerSubscriptionService
        public void ServicesHaveOpenedMeetingSuccessfully(Database database)
        {
        }

        // See IDatabaseManagerSubscriptionService
        public void DatabaseClosing(Database database)
        {
            // Queued. An active vote is stopped only while a session exists, so its poll's closing
            // time is saved before completion is reported.
            EnqueueTask(() =>
            {
                try
                {
                    lock (_lockThis)
                    {
                        // Leave the current action the same so we still now which voting action was cancelled.
                        if (_currentSession != null && IsCurrentVoteActionActive())
                        {
                            StopActiveVote();
                        }

                        _databaseManagerService.DatabaseClosingActionsComplete("MultipleChoiceVoteActionService");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in DatabaseClosing:\r\n" + ex);
                }
            });
        }

        
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DatabaseInaccessible(Database database)
        {
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DatabaseClosed()
        {
        }

        // See IDatabaseManagerSubscriptionService
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DatabaseDeleteCompleted(Int32 handle, Int32 numDeleted, Int32 numFailed, List<String> errorMessages)
        {
        }

        // See IDatabaseManagerSubscriptionService
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DatabaseBackupCompleted(Int32 handle, Boolean succeeded, String errorMessage, String fileId)
        {
        }

        #endregion

        #region IDisposable Implementation
        /// <summary>
        /// Releases the base proxies, then each service proxy. The session proxy is unsubscribed
        /// before it is closed, and other proxies are closed only while Opened. Exceptions from
        /// closing the database access proxy are swallowed so that subscriber access is still
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _databaseManagerService.Close();
            _sessionManagerService.UnsubscribeFromAllTopics();

            if (_sessionManagerService.State == CommunicationState.Opened)
                _sessionManagerService.Close();

            if (_workflowManagerServiceProxy.State == CommunicationState.Opened)
                _workflowManagerServiceProxy.Close();

            if (_agendaService.State == CommunicationState.Opened)
                _agendaService.Close();

            try
            {
                if (_databaseAccessService.State == CommunicationState.Opened)
                    _databaseAccessService.Close();
            }
            catch
            {}

            _subscriberAccess.Dispose();
        }
        #endregion

        #region IServiceStatus Implementation

        private bool _serviceOpen = false;
        /// <summary>
        /// Reflects only the flag set by OpenService and CloseService.
        /// </summary>
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {          
            // Simple service
            return !_serviceOpen ? ServiceInitialisationStatus.Closed : ServiceInitialisationStatus.Open;
        }

        public Version GetServiceVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Registers this service with the workflow, session, database and agenda services, using
        /// the class name as the subscriber name. The session and database callbacks below depend
        /// on these topics.
        /// </summary>
        public void SubscribeToOtherServices()
        {
            _workflowManagerServiceProxy.Subscribe(WorkflowManagerServiceSubscriptionTopics.ProcessServiceEvents, this.GetType().Name);

            _sessionManagerService.Subscribe(SessionManagerServiceSubscriptionTopics.SessionStarted, this.GetType().Name);
            _sessionManagerService.Subscribe(SessionManagerServiceSubscriptionTopics.SessionStopped, this.GetType().Name);
            _sessionManagerService.Subscribe(SessionManagerServiceSubscriptionTopics.ServiceInstanceReset, this.GetType().Name);

            _databaseManagerService.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseClosing, this.GetType().Name);
            _databaseManagerService.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseOpened, this.GetType().Name);

            _agendaService.Subscribe(AgendaServiceSubscriptionTopics.AgendaDeleted, this.GetType().Name);
            _agendaService.Subscribe(AgendaServiceSubscriptionTopics.ActiveAgendaUpdated, this.GetType().Name);            
        }

        /// <summary>
        /// Sets the open flag before telling subscribers, so a subscriber that queries the status
        /// during the callback sees Open.
        /// </summary>
        public void OpenService()
        {
            _serviceOpen = true;

            // Let any subscribers know I've opened.
            Action<IServiceStatusEvents> openedEventAction =
                 delegate(IServiceStatusEvents callback)
                 {
                     callback.ServiceInitialisationStatusChanged(ServiceInitialisationStatus.Open, this.GetType().Name);
                 };
            _subscriberAccess.Publish(ServiceStatusEventsSubscriptionTopics.ServiceInitialisationStatusChanged, openedEventAction);
        }

        public void UnsubscribeAll()
        {
            // Close subscriptions
            _workflowManagerServiceProxy.UnsubscribeFromAllTopics();
            _sessionManagerService.UnsubscribeFromAllTopics();
            _databaseManagerService.UnsubscribeFromAllTopics();
            _agendaService.UnsubscribeFromAllTopics();
        }

        public void CloseService()
        {
            _serviceOpen = false;

            // Let any subscribers know I've closed.
            Action<IServiceStatusEvents> closedEventAction =
               delegate(IServiceStatusEvents callback)
               {
                   callback.ServiceInitialisationStatusChanged(ServiceInitialisationStatus.Closed, this.GetType().Name);
               };
            _subscriberAccess.Publish(ServiceStatusEventsSubscriptionTopics.ServiceInitialisationStatusChanged, closedEventAction);
        }
        #endregion //IServiceStatus

        #region IPoll2ServiceEvents

        /// <summary>
        /// Stored directly, outside the lock and the queue. It is used for the next poll unless a
        /// poll round object has been submitted.
        /// </summary>
        public void PollRoundStarted(int pollRoundId)
        {
            _currentPollRoundId = pollRoundId;
        }

        public void PollRoundStopped(int pollRoundId)
        { }

        #endregion // IPoll2ServiceEvents

        #region Protected methods

        /// <summary>
        /// Each subscribed hub event can change hub feature state, so the status snapshot is
        /// rebuilt after the base has dispatched it.
        /// </summary>
        protected override void HandleSubscribedEvent(EventBase theEvent)
        {
            base.HandleSubscribedEvent(theEvent);

            UpdateServiceStatus();
        }

        /// <summary>
        /// A faulted hub event may mean a hub has left voting mode, so the vote state is checked
        /// and the status rebuilt, both on the serial queue.
        /// </summary>
        protected override void HandleFaultedEvent(EventBase theEvent)
        {
            base.HandleFaultedEvent(theEvent);

            EnqueueTask(() =>
                {
                    CheckVoteState();
                    UpdateServiceStatus();
                });
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Shared by both constructors. Registers a handler for four hub event types with the base
        /// class's dispatcher; events of other types have no handler here.
        /// </summary>
        private void Initialize(
            IWorkflowManagerServiceProxy workflowManagerServiceProxy,
            IDatabaseAccessServiceProxy databaseAccessService,
            IDatabaseManagerServiceProxy databaseManagerService,
            ISessionManagerServiceProxy sessionManagerService,
            IAgendaServiceProxy agendaService, 
            ISubscriberAccess<IMultipleChoiceVoteActionServiceEvents> subscriberAccess)
        {
            Log.Info("MultipleChoiceVoteActionService: Initialising");
            _workflowManagerServiceProxy = workflowManagerServiceProxy;
            _subscriberAccess = subscriberAccess;
            _databaseAccessService = databaseAccessService;
            _databaseManagerService = databaseManagerService;
            _sessionManagerService = sessionManagerService;
            _agendaService = agendaService;
            _serviceStatus = new MultipleChoiceVoteActionServiceStatus();
            
            _eventDispatcher.RegisterHandlerForType(typeof(ModalStateEvent), ModalStateChanged);
            _eventDispatcher.RegisterHandlerForType(typeof(FeatureStatusEvent), FeatureAvailabilityChanged);           
            _eventDispatcher.RegisterHandlerForType(typeof(DeviceStatus.AccessPointListUpdateEvent), AccessPointListChanged);
            _eventDispatcher.RegisterHandlerForType(typeof(MultiChoiceResultsEvent), HandleMultipleChoiceVoteResultsEvent); 
        }

        /// <summary>
        /// Queued. The vote state is checked only when the event names a known hub and that hub's
        /// proxy reports that the mode handle update changed something.
        /// </summary>
        private void ModalStateChanged(EventBase theEvent)
        {
            EnqueueTask(() =>
            {
                ModalStateEvent modalStateChangedEvent = theEvent as ModalStateEvent;

                if (
                        modalStateChangedEvent != null &&
                        _proxies.ContainsKey(modalStateChangedEvent.EndpointUID) &&
                        _proxies[modalStateChangedEvent.EndpointUID].HandleModeHandleUpdate(modalStateChangedEvent.ModeHandle))
                {
                    // Update the current state.
                    CheckVoteState();
                }
            });
        }

        /// <summary>
        /// Runs on the dispatching thread, not the queue. The status is rebuilt only when the hub's
        /// proxy reports that the feature status changed.
        /// </summary>
        private void FeatureAvailabilityChanged(EventBase theEvent)
        {
            FeatureStatusEvent featureStatusChangedEvent = theEvent as FeatureStatusEvent;

            if (
                    featureStatusChangedEvent != null &&
                    _proxies.ContainsKey(featureStatusChangedEvent.EndpointUID) &&
                    _proxies[featureStatusChangedEvent.EndpointUID].HandleFeatureStatusUpdate(featureStatusChangedEvent.Status))
            {
                UpdateServiceStatus();
            }
        }

        /// <summary>
        /// Also runs on the dispatching thread; the access point list is stored on the hub's proxy,
        /// and the status is rebuilt when the proxy reports a change.
        /// </summary>
        private void AccessPointListChanged(EventBase payload)
        {
            DeviceStatus.AccessPointListUpdateEvent accessPointListChangedEvent = payload as DeviceStatus.AccessPointListUpdateEvent;

            if (
                    accessPointListChangedEvent != null &&
                    _proxies.ContainsKey(accessPointListChangedEvent.EndpointUID) &&
                    _proxies[accessPointListChangedEvent.EndpointUID].HandleAccessPointListChanged(accessPointListChangedEvent.AccessPoints))
            {
                UpdateServiceStatus();
            }
        }

        /// <summary>
        /// If any hub reports that it lost the voting mode, the vote is closed on every hub and
        /// then stopped. The break keeps a second lost hub from repeating the close and stop.
        /// </summary>
        private void CheckVoteState()
        {
            if (_hubsAcquiredForVoting)
            {
                lock (_proxies)
                {
                    foreach (var proxy in _proxies.Values)
                    {
                        //A hub has switched to a different mode.
                        if (proxy.ModeLost())
                        {
                            CloseAnyOpenVote();
                            MultipleChoiceVoteStopped();
                            break;   // You can stop here because we'll process this twice where more than one hub was involved, otherwise.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queued. Results are used only when they come from a known hub, match that hub's current
        /// vote handle, and arrive while a vote action is active.
        /// </summary>
        private void HandleMultipleChoiceVoteResultsEvent(EventBase theEvent)
        {
            EnqueueTask(() =>
            {
                try
                {
                    MultiChoiceResultsEvent results = theEvent as MultiChoiceResultsEvent;

                    if (results != null &&
                        _proxies.ContainsKey(results.EndpointUID) &&
                        _proxies[results.EndpointUID].HandleMatches(results.Handle) &&
                        IsCurrentVoteActionActive())
                    {
                        // Saves the responses before publishing them. The action id is copied to a
                        // local so the delegate publishes the id that was current at this point.
                        List<VoteResponse> responses = CreateNewVoteResponseEntities(results.Results);
                        var tempActionId = _currentVoteAction.ActionId;
                        Action<IMultipleChoiceVoteActionServiceEvents> eventAction =
                            delegate(IMultipleChoiceVoteActionServiceEvents callback)
                            {
                                callback.MultipleChoiceVoteResponsesReceived(tempActionId, responses);
                            };
                        _subscriberAccess.Publish(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteResponsesReceived, eventAction);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception in MessageActionService HandleMultipleChoiceMessagingResultsEvent:\r\n" + ex);
                }
            });
        }
        
        /// <summary>
        /// Builds a fresh snapshot from every proxy (availability, licence, device limit, device
        /// availability and access points) and publishes it only when it is not equal to the stored
        /// one. Repeated events that change nothing therefore send no notification.
        /// </summary>
        private void UpdateServiceStatus()
        {
            MultipleChoiceVoteActionServiceStatus newStatus = new MultipleChoiceVoteActionServiceStatus();

            lock (_proxies)
            {
                foreach (var proxy in _proxies)
                {
                    var hub = new MultipleChoiceVotingHubFeatureStatus(proxy.Key);
                    hub.HubFeatureAvailability = proxy.Value.GetHubFeatureAvailabilityState();
                    hub.FeatureLicenced = proxy.Value.GetHubFeatureLicenced();
                    hub.LicensedDeviceLimit = proxy.Value.GetLicensedDeviceLimit();
                    hub.DeviceFeatureAvailability = proxy.Value.GetDeviceFeatureAvailabilityState();
                    // A hub with no access point list gets an empty AccessPoints collection in the
                    // snapshot.
                    if (proxy.Value.GetAccessPointList() != null)
                    {
                        foreach (var accesspoint in proxy.Value.GetAccessPointList())
                        {
                            hub.AccessPoints.Add(new MultipleChoiceVotingHubFeatureStatus.AccessPointStatus()
                            {
                                Identifier = accesspoint.Identifier,
                                InUseAttachedDevices = accesspoint.InUseAttachedDevices,
                                TotalAttachedDevices = accesspoint.TotalAttachedDevices,
                                Location = accesspoint.Location
                            });
                        }
                    }
                    newStatus.HubFeatureStatuses.Add(hub);
                }
            }
            if (!_serviceStatus.Equals(newStatus))
            {
                _serviceStatus = newStatus;
                NotifyServiceStatusChanged(newStatus);
            }
        }

        private void NotifyServiceStatusChanged(MultipleChoiceVoteActionServiceStatus newStatus)
        {
            Action<IMultipleChoiceVoteActionServiceEvents> eventAction =
                delegate(IMultipleChoiceVoteActionServiceEvents callback)
                {
                    callback.ServiceStatusChanged(newStatus);
                };
            _subscriberAccess.Publish(MultipleChoiceVoteActionServiceSubscriptionTopics.ServiceStatusChanged, eventAction);
        }

        /// <summary>
        /// The action must be saved before the poll, because the poll takes the action's id. Both
        /// are copied to locals before the event is published.
        /// </summary>
        private void MultipleChoiceVoteStarted()
        {
            Log.Verbose("MultipleChoiceVoteActionService.MultipleChoiceVoteStarted method");
            StartNewMultipleChoiceVoteActionEntity();
            StartNewPollEntity();

            VoteAction tempAction = _currentVoteAction;
            Poll tempPoll = _currentPoll;
            Action<IMultipleChoiceVoteActionServiceEvents> eventAction =
                delegate(IMultipleChoiceVoteActionServiceEvents callback)
                {
                    callback.MultipleChoiceVoteStarted(tempAction, tempPoll);
                };
            _subscriberAccess.Publish(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStarted, eventAction);

            Log.Info("MultipleChoiceVoteStarted method : MultipleChoiceVoteStarted published event");
        }

        /// <summary>
        /// The hubs flag is cleared even when no vote is active. The poll is closed before
        /// IsStarted is cleared, because StopCurrentPollEntity acts only while the action is still
        /// active.
        /// </summary>
        private void MultipleChoiceVoteStopped()
        {
            _hubsAcquiredForVoting = false;
            // only stop a poll if it is already running
            if (IsCurrentVoteActionActive())
            {
                StopCurrentPollEntity();
                _currentVoteAction.IsStarted = false;

                var tempActionId = _currentVoteAction.ActionId;

                Action<IMultipleChoiceVoteActionServiceEvents> eventAction =
                    delegate(IMultipleChoiceVoteActionServiceEvents callback)
                    {
                        callback.MultipleChoiceVoteStopped(tempActionId);
                    };
                _subscriberAccess.Publish(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStopped, eventAction);

                Log.Info("MultipleChoiceVoteActionService: MultipleChoice Vote Stopped");
            }
        }

        /// <summary>
        /// Reports the id of whichever vote action is current, which may be an earlier one. It
        /// reports 0 when there is none.
        /// </summary>
        private void MultipleChoiceVoteFailed(MultipleChoiceVoteFailedReason reason)
        {
            int actionID = _currentVoteAction != null ? _currentVoteAction.ActionId : 0;

            Action<IMultipleChoiceVoteActionServiceEvents> eventAction =
                delegate(IMultipleChoiceVoteActionServiceEvents callback)
                {
                    callback.MultipleChoiceVoteFailed(actionID, reason);
                };
            _subscriberAccess.Publish(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteFailed, eventAction);   
        }

        /// <summary>
        /// Forgets the vote action so that nothing from the previous database counts as active.
        /// </summary>
        private void OnDatabaseOpened()
        {
            _currentVoteAction = null;
            _defaultVoteOption = _databaseAccessService.GetVoteOptionDefault();
        }

        /// <summary>
        /// Marks the question as accepted before attaching it, so saving the action does not save
        /// the question again. The returned saved entity, which holds the new ActionId, replaces
        /// the local one.
        /// </summary>
        private void StartNewMultipleChoiceVoteActionEntity()
        {
            _currentQuestion.AcceptChanges();
            _currentVoteAction = new VoteAction();
            _currentVoteAction.IsStarted = true;
            _currentVoteAction.Description = _currentQuestion != null ? _currentQuestion.Name : System.DateTime.Now.ToString();
            _currentVoteAction.ApplicationId = "MultipleChoiceVoteActionService";
            _currentVoteAction.Name = _voteActionName;
            _currentVoteAction.Question = _currentQuestion;
            if (_currentAgenda != null)
            {
                _currentVoteAction.AgendaId = _currentAgenda.AgendaId;
            }

            _currentVoteAction = _databaseAccessService.SaveVoteAction(_currentVoteAction);
            _currentVoteAction.AcceptChanges();

            Log.Verbose("MultipleChoiceVoteActionService: Started new vote action entity");
        }

        /// <summary>
        /// Needs `_currentSession` to be set; StartMultipleChoiceVote checks this before calling
        /// it. The poll round id defaults to `_currentPollRoundId` and is then overridden by a
        /// submitted poll round, if there is one.
        /// </summary>
        private void StartNewPollEntity()
        {
            _currentPoll = new Poll();
            _currentPoll.SessionId = _currentSession.SessionId;
            _currentPoll.ActionId = _currentVoteAction.ActionId;
            _currentPoll.PollRoundId = _currentPollRoundId;
            _currentPoll.TimeOpened = DateTime.Now;
            if(_currentPollRound != null)
            {
                _currentPoll.PollRoundId = _currentPollRound.PollRoundId;
            }
            
            _currentPoll = _databaseAccessService.SavePoll(_currentPoll);
            _currentPoll.AcceptChanges();
        }

        // Stops the current poll.
        private void StopCurrentPollEntity()
        {
            if (IsCurrentVoteActionActive() && _currentPoll != null)
            {
                // This poll is now closed to new responses.
                _currentPoll.TimeClosed = DateTime.Now;
                _currentPoll = _databaseAccessService.SavePoll(_currentPoll);
                // Forget about this poll. 
                _currentPoll = null;

                Log.Info("MultipleChoiceVoteActionService: Stopped current poll entity");
            }
        }

        // Marks the current poll as void.
        private void VoidCurrentPollEntity()
        {
            if (IsCurrentVoteActionActive())
            {
                // This poll is now closed to new responses.
                _currentPoll.TimeClosed = DateTime.Now;
                _currentPoll.IsVoid = true;
                _databaseAccessService.SavePoll(_currentPoll);
                // Forget about this poll. 
                _currentPoll = null;

                Log.Info("MultipleChoiceVoteActionService: Stopped current poll entity");
            }
        }

        /// <summary>
        /// Returns an empty list, and saves nothing, when no poll or no session is set. Otherwise
        /// the identity cache is first filled with all identities from the batch, so each result
        /// can be matched to a person and identity.
        /// </summary>
        private List<VoteResponse> CreateNewVoteResponseEntities(List<MultiChoiceResults> results)
        {
            List<VoteResponse> responses = new List<VoteResponse>();
            
            if (_currentPoll != null && _currentSession != null)
            {
                var allIdentities = results.SelectMany(i => i.Identities);
                if (allIdentities != null && allIdentities.Any())
                {
                    var identities = Talrelia.Services.Utilities.IdentityUtilities.ConvertHubIdentities(allIdentities.ToList());
                    IdentityCache.Instance.PrimeIdentityCache(identities);
                }

                foreach (var result in results)
                {
                    Person person;
                    var identity = IdentityCache.Instance.FindIdentityByTalreliaHubIdentity(result.Identities, out person);

                    // The chosen options are joined with commas, so responses "2" and "1" are
                    // stored as "2,1". Person and identity ids stay null when no match is found.
                    VoteResponse response = new VoteResponse
                    {
                        ActionId = _currentPoll.ActionId,
                        Value = string.Join(",", result.Responses),
                        TimeCreated = DateTime.Now,
                        DeviceId = result.UID,
                        PollId = _currentPoll.PollId,
                        SessionId = _currentSession.SessionId,
                        PersonId = person != null ? person.PersonId : (int?)null,
                        IdentityId = identity != null ? identity.IdentityId: (int?)null,
                        ResponseDelay = (int)result.VoteTimer
                    };
                    responses.Add(response);
                }

                // All responses in the batch are saved in one call. Each response's Identity is
                // then set to a clone of the cached identity.
                _databaseAccessService.SaveVoteResponses(responses);

                foreach (var response in responses)
                {
                    if (response.IdentityId != null)
                    {
                        response.Identity = IdentityCache.Instance.GetIdentity(response.IdentityId.Value).Clone();
                    }
                }
            }

            return responses;
        }
        
        /// <summary>
        /// Sets the name and publishes it without any length limit or comparison. Callers decide
        /// when it changes.
        /// </summary>
        private void Update_MultipleChoiceVoteActionName(string voteActionName)
        {
            _voteActionName = voteActionName;

            string tempActionName = _voteActionName;

            Action<IMultipleChoiceVoteActionServiceEvents> eventAction =
                   delegate(IMultipleChoiceVoteActionServiceEvents callback)
                   {
                       callback.MultipleChoiceVoteActionNameUpdated(tempActionName);
                   };
            _subscriberAccess.Publish(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteActionNameUpdated, eventAction);
        }

        /// <summary>
        /// Helper method for determining if there is an vote action, and that the vote action is active.
        /// The vote action may not be active, or there may be no vote action at all.
        /// </summary>
        /// <returns>True if the action is alive,
        /// False if there is no active action, or no action entity.</returns>
        private Boolean IsCurrentVoteActionActive()
        {
            // if we have a vote action, and is active
            return _currentVoteAction != null && _currentVoteAction.IsStarted;
        }

        /// <summary>
        /// Closes the vote on the hubs, closes the poll normally, and sets the question status back
        /// to Ready.
        /// </summary>
        private void StopActiveVote()
        {
            lock (_proxies)
            {
                CloseAnyOpenVote();
            }
            MultipleChoiceVoteStopped();
            MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags.Ready);
        }

        /// <summary>
        /// Assumes an active vote action, as both callers check first. The poll is voided and the
        /// cancelled callback is published on the Stopped topic, so subscribers to that topic
        /// receive it.
        /// </summary>
        private void CancelActiveVote()
        {
            lock (_proxies)
            {
                CloseAnyOpenVote();
            }
            _hubsAcquiredForVoting = false;
            VoidCurrentPollEntity();
            _currentVoteAction.IsStarted = false;

            var tempActionId = _currentVoteAction.ActionId;
            Action<IMultipleChoiceVoteActionServiceEvents> eventAction =
                delegate(IMultipleChoiceVoteActionServiceEvents callback)
                {
                    callback.MultipleChoiceVoteCancelled(tempActionId);
                };

            _subscriberAccess.Publish(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStopped, eventAction);
        }

        /// <summary>
        /// Sends a close request to every hub without waiting for it or checking its result.
        /// Callers hold `_proxies` only while the requests are being started.
        /// </summary>
        private void CloseAnyOpenVote()
        {            
            foreach (var proxyItem in _proxies.Values)
            {
                var tempProxy = proxyItem;
                Task.Factory.StartNew(() => tempProxy.CloseModalMultipleChoiceVote());
            }
        }
        #endregion
    }
    #endregion
}
