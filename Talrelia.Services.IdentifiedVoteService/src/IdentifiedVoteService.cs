/*
 * Keeps a per-person table of identified votes for the current session and publishes changes to
 * subscribers of IIdentifiedVoteServiceEvents. Events come in from the session manager, person
 * registration, attendance and multiple-choice vote services through proxies. Each handler hands
 * its work to EnqueueTask, so updates run one after another, in arrival order, on the thread pool.
 * Queued work takes _lock before it touches the shared state: the _identifiedVotes list, the
 * current vote action and its status. SubscribeToOtherServices registers for the other services'
 * topics, and OpenService and CloseService set the status that GetServiceInitialisationStatus
 * reports.
 */
using Talrelia.Data;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System;
using Talrelia.Diagnostics;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace Talrelia.Services
{
    /// <summary>
    /// WCF uses one shared instance for all callers and lets only one call in at a time. Handlers
    /// return as soon as their work is queued, so the queued work runs outside that guarantee and
    /// relies on _lock instead.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    public class IdentifiedVoteService : IIdentifiedVoteSubscriptionService, IIdentifiedVoteService,
        ISessionManagerServiceEvents, IPersonRegistrationServiceEvents,
        IAttendanceServiceEvents, IMultipleChoiceVoteActionServiceEvents,
        IServiceStatusEvents, IDisposable
    {

        #region Constructor & Destructor
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Proxies are responsible for disposing of things. Controlled by CA2214")]
        [ExcludeFromCodeCoverage]

        public IdentifiedVoteService()
        {
            // Each proxy receives this instance, which implements that service's event interface,
            // along with a client configuration name. The subscriber store starts out empty.
            Initialize(
               new SessionManagerServiceProxy(this, "SessionManagerServiceClient"),
               new PersonRegistrationServiceProxy(this, "PersonRegistrationServiceClient"),
               new AttendanceServiceProxy(this, "AttendanceServiceClient"),
               new MultipleChoiceVoteActionServiceProxy(this, "MultipleChoiceVoteActionServiceClient"),
               new SubscriberAccess<IIdentifiedVoteServiceEvents>());
        }

        /// <summary>
        /// Lets the caller supply the proxies and the subscriber store, for example as test
        /// doubles. Both constructors go through Initialize, so the fields are set the same way
        /// either way.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public IdentifiedVoteService(ISessionManagerServiceProxy sessionManagerService, IPersonRegistrationServiceProxy personRegistrationService,
            IAttendanceServiceProxy attendanceService, IMultipleChoiceVoteActionServiceProxy multipleChoiceVoteActionService,
            ISubscriberAccess<IIdentifiedVoteServiceEvents> subscriberAccess)
        {
            Initialize(sessionManagerService, personRegistrationService,
                attendanceService, multipleChoiceVoteActionService,
                subscriberAccess);
        }

        private void Initialize(ISessionManagerServiceProxy sessionManagerService, IPersonRegistrationServiceProxy personRegistrationService,
            IAttendanceServiceProxy attendanceService, IMultipleChoiceVoteActionServiceProxy multipleChoiceVoteActionService,
            ISubscriberAccess<IIdentifiedVoteServiceEvents> subscriberAccess)
        {
            Talrelia.Diagnostics.Log.Info("IdentifiedVoteService: Initialising");
            // Initialize only stores references. No subscriptions or remote calls happen here;
            // SubscribeToOtherServices does that.
            _subscriberAccess = subscriberAccess;
            _sessionManagerService = sessionManagerService;
            _personRegistrationService = personRegistrationService;
            _multipleChoiceVoteActionService = multipleChoiceVoteActionService;
            _attendanceService = attendanceService;
            Talrelia.Diagnostics.Log.Info("IdentifiedVoteService: Initialised");
        }
        #endregion

        #region IIdentifiedVoteService
        /// <summary>
        /// GetAllCurrentIdentifiedVotes
        /// </summary>
        /// <returns></returns>
        public IdentifiedVotesOfQuestion GetAllCurrentIdentifiedVotes()
        {
            // Uses the same lock as the queued handlers, so the action, its status and the list
            // all come from one consistent moment.
            lock (_lock)
            {
                return new IdentifiedVotesOfQuestion()
                {
                    VoteAction = _currentVoteAction,
                    VoteActionStatus = _currentVoteActionStatus,
                    IdentifiedVotes = _identifiedVotes == null ? null : new List<IdentifiedVote>(_identifiedVotes)
                };
            }
        }
        #endregion

        #region IIdentifiedVoteSubscriptionService
        [ExcludeFromCodeCoverage]
        public void Subscribe(IdentifiedVoteServiceSubscriptionTopics topic, string subscriberName)
        {
            // The subscription methods lock on the instance itself rather than on _lock, so they
            // never wait on queued vote updates.
            lock (this)
            {
                _subscriberAccess.Subscribe(topic, subscriberName);
            }
        }

        [ExcludeFromCodeCoverage]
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
        #endregion IIdentifiedVoteSubscriptionService

        #region IServiceStatus
        /// <summary>
        /// Gets the status of the service to return to the caller.
        /// </summary>
        /// <returns>The current status of the service.</returns>
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
            // Reflects only the last OpenService or CloseService call. It reads Closed until
            // OpenService runs, because _serviceOpen defaults to false.
            return _serviceOpen ? ServiceInitialisationStatus.Open : ServiceInitialisationStatus.Closed;
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <returns>The version.</returns>
        public Version GetServiceVersion()
        {
            // Reports the version of the assembly that contains this class.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
        #endregion

        #region Implementation
        public void SubscribeToOtherServices()
        {
            // Registers for eight vote topics, three session topics, two person registration
            // topics and one attendance topic. The runtime type name serves as the subscriber name
            // each time.
            _multipleChoiceVoteActionService.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStarted, GetType().Name);
            _multipleChoiceVoteActionService.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteStopped, GetType().Name);
            _multipleChoiceVoteActionService.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteCancelled, GetType().Name);
            _multipleChoiceVoteActionService.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteFailed, GetType().Name);
            _multipleChoiceVoteActionService.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteResponsesReceived, GetType().Name);
            _multipleChoiceVoteActionService.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteActionNameUpdated, GetType().Name);
            _multipleChoiceVoteActionService.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteQuestionSubmitted, GetType().Name);
            _multipleChoiceVoteActionService.Subscribe(MultipleChoiceVoteActionServiceSubscriptionTopics.MultipleChoiceVoteQuestionStatusChanged, GetType().Name);

            _sessionManagerService.Subscribe(SessionManagerServiceSubscriptionTopics.SessionsUpdated, GetType().Name);
            _sessionManagerService.Subscribe(SessionManagerServiceSubscriptionTopics.SessionsDeleted, GetType().Name);
            _sessionManagerService.Subscribe(SessionManagerServiceSubscriptionTopics.SessionStarted, GetType().Name);

            _personRegistrationService.Subscribe(PersonRegistrationServiceSubscriptionTopics.PeopleUpdated, GetType().Name);
            _personRegistrationService.Subscribe(PersonRegistrationServiceSubscriptionTopics.PersonRegistrationServiceReset, GetType().Name);

            _attendanceService.Subscribe(AttendanceServiceSubscriptionTopics.ServiceReset, GetType().Name);
        }

        public void UnsubscribeAll()
        {
            // For each proxy, unsubscribing comes before Close, so the request to stop events is
            // sent while that proxy is still open.
            _multipleChoiceVoteActionService.UnsubscribeFromAllTopics();
            _multipleChoiceVoteActionService.Close();
            _sessionManagerService.UnsubscribeFromAllTopics();
            _sessionManagerService.Close();
            _personRegistrationService.UnsubscribeFromAllTopics();
            _personRegistrationService.Close();
            _attendanceService.UnsubscribeFromAllTopics();
            _attendanceService.Close();
        }

        public void OpenService()
        {
            // The flag is set before publishing, so a subscriber that calls
            // GetServiceInitialisationStatus on receipt already sees Open.
            _serviceOpen = true;

            Action<IServiceStatusEvents> action = delegate(IServiceStatusEvents callback)
            {
                callback.ServiceInitialisationStatusChanged(ServiceInitialisationStatus.Open, GetType().Name);
            };
            _subscriberAccess.Publish(ServiceStatusEventsSubscriptionTopics.ServiceInitialisationStatusChanged, action);
        }

        public void CloseService()
        {
            // Cleared before publishing, for the same reason as in OpenService.
            _serviceOpen = false;

            Action<IServiceStatusEvents> action = delegate(IServiceStatusEvents callback)
            {
                callback.ServiceInitialisationStatusChanged(ServiceInitialisationStatus.Closed, GetType().Name);
            };
            _subscriberAccess.Publish(ServiceStatusEventsSubscriptionTopics.ServiceInitialisationStatusChanged, action);
        }
        #endregion

        #region IIdentifiedVoteServiceEvents

        #region ISessionManagerServiceEvents
        /// <summary>
        /// SessionStarted
        /// </summary>
        /// <param name="session"></param>
        public void SessionStarted(Session session)
        {
            // The work is queued rather than done inline, so this handler returns at once and the
            // setup runs after every earlier queued event.
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    try
                    {
                        // Starting a session throws away all earlier entries and the previous vote
                        // action, and the status goes back to ReadyToStart.
                        _identifiedVotes = new List<IdentifiedVote>();
                        _currentVoteAction = new VoteAction();
                        _currentVoteActionStatus = VoteActionStatusFlags.ReadyToStart;
                        var persons = _personRegistrationService.GetPeople(false);
                        // Attendance is fetched for the starting session's own id, because
                        // _currentSession is only set further down.
                        var attendance = _attendanceService.GetAttendance(session.SessionId);

                        // Subscribers receive the reset status before the list is rebuilt.
                        PublishVoteStatusChangedEvent();

                        // Rebuilds the list from scratch. FillIdentityListFromPersons publishes
                        // the entries it processed itself, before any attendance flags are
                        // applied.
                        FillIdentityListFromPersons(persons, true);
                        // Only marks entries whose identity is currently checked in. It publishes
                        // nothing itself.
                        UpdateIdentityListAttendanceWhenCheckedIn(attendance);
                        // After the session is recorded, the whole list is published again, so
                        // subscribers see the check-in flags set just above.
                        _currentSession = session;

                        //Publish the edited event
                        PublishIdentifiedVoteChanges(_identifiedVotes);
                    }
                    catch (Exception e)
                    {
                        // Any failure is logged and swallowed, so the task completes and the queue
                        // carries on. The state may then be only partly rebuilt.
                        Log.Info("*-*-*-*- Exception in SessionStarted: " + e.ToString());
                    }
                }
            });
        }

        public void SessionStopped()
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    try
                    {
                        // Unlike SessionStarted, the vote action becomes null rather than a fresh
                        // one. While it is null, MultipleChoiceVoteStarted and
                        // MultipleChoiceVoteQuestionSubmitted leave it unset until the next
                        // SessionStarted.
                        _identifiedVotes = new List<IdentifiedVote>();
                        _currentVoteAction = null;
                        _currentVoteActionStatus = VoteActionStatusFlags.ReadyToStart;
                        _currentSession = null;

                        PublishVoteStatusChangedEvent();
                        // The list passed here is empty, and PublishIdentifiedVoteChanges skips
                        // empty lists. So only the status event, carrying a null action, actually
                        // goes out.
                        PublishIdentifiedVoteChanges(_identifiedVotes);
                    }
                    catch (Exception e)
                    {
                        Log.Error("*-*-*-*- Exception in SessionStopped: " + e.ToString());
                    }
                }
            });
        }

        public void SessionManagerServiceReset(List<Session> sessions, Session currentSession)
        {
            EnqueueTask(() =>
            {
                lock (this)
                {
                    _currentSession = currentSession;
                    // This already runs as a queued task, so the SessionStarted call only queues
                    // another task behind it. The session setup therefore runs after
                    // SessionManagerServiceResetActionsComplete has been sent. With no current
                    // session, the stored state stays as it was and only the completion call is
                    // made.
                    if (_currentSession != null)
                    {
                        //Setup the local session data.
                        SessionStarted(_currentSession);
                    }

                    //Call back to the service to signify that I'm done.
                    _sessionManagerService.SessionManagerServiceResetActionsComplete("IdentifiedVoteService");
                }
            });
        }

        public void SessionsUpdated(List<Session> sessions)
        {
        }

        public void SessionsDeleted(List<int> sessionIds)
        {
        }

        #endregion ISessionManagerServiceEvents

        #region IServiceStatus Callbacks

        /// <summary>
        /// Occurs when [service initialisation status changed].
        /// </summary>
        /// <param name="status">The status.</param>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
        }

        #endregion IServiceStatus Callbacks

        #region IPersonRegistrationServiceEvents

        public void PeopleUpdated(int transactionId, List<Person> people)
        {
            EnqueueTask(() =>
            {
                //load the info
                lock (_lock)
                {
                    try
                    {
                        // Merges without clearing, so entries for people missing from this update
                        // stay as they were. The fill method publishes the entries it touched.
                        FillIdentityListFromPersons(people, false);
                    }
                    catch (Exception e)
                    {
                        Log.Error("*-*-*-*- PersonRegistrationServiceReset: " + e.ToString());
                    }
                }
            });
        }

        public void IdentitiesUpdated(int transactionId, List<Identity> people)
        {
        }

        public void PersonRegistrationServiceReset(List<Person> people)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                }
            });
        }

        public void RegistrationActionsUpdated(List<RegistrationAction> regActions)
        {
        }

        public void PersonSelfRegistrationStarted()
        {
        }

        public void PersonSelfRegistrationStopped()
        {
        }

        #endregion IIPersonRegistrationServiceEvents

        #region IAttendanceServiceEvents

        public void SmartcardIdentitiesInserted(List<uint> smartcardUids)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    // Entries are matched on SmartcardUid. If no uid matches, nothing is
                    // published.
                    if (_identifiedVotes != null)
                    {
                        // items is a deferred query that runs again for Any, for the loop and for
                        // Select. All of these run under _lock, so they see the same list.
                        var items = _identifiedVotes.Where(i => smartcardUids.Contains(i.SmartcardUid));
                        if ((items != null) && (items.Any()))
                        {
                            foreach (var item in items)
                            {
                                item.IsCheckedIn = true;
                            }                            
                            // Only the matched people are republished, looked up again by
                            // PersonId. Example: for uids {7, 9}, where only 9 belongs to person
                            // 12, person 12's entry is marked checked in and published alone.
                            var personIds = items.Select(i => i.PersonId).ToList();
                            PublishIdentifiedVoteChanges(personIds);
                        }
                    }
                }
            });
        }

        public void SmartcardIdentitiesRemoved(List<uint> smartcardUids)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    if (_identifiedVotes != null)
                    {
                        // Mirrors SmartcardIdentitiesInserted, but clears IsCheckedIn instead of
                        // setting it.
                        var items = _identifiedVotes.Where(i => smartcardUids.Contains(i.SmartcardUid));
                        if ((items != null) && (items.Any()))
                        {
                            foreach (var item in items)
                            {
                                item.IsCheckedIn = false;
                            }
                            var personIds = items.Select(i => i.PersonId).ToList();
                            PublishIdentifiedVoteChanges(personIds);
                        }
                    }
                }
            });
        }
        #endregion IAttendanceServiceEvents

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
        }

        /// <summary>
        /// Serialises all handler work. Each action becomes a continuation of the previous one, so
        /// actions run one at a time in the order they were queued. A plain ContinueWith runs
        /// whether the previous task completed, faulted or was cancelled, so a failing action does
        /// not stop the ones after it.
        /// </summary>
        private void EnqueueTask(Action action)
        {
            // _taskQueueSync guards only _latestTask, so two events that arrive together still get
            // a definite order.
            lock (_taskQueueSync)
            {
                if (_latestTask == null)
                {
                    // The first action starts a thread-pool task. Every later one is chained onto
                    // the most recent task.
                    _latestTask = Task.Factory.StartNew(action);
                }
                else
                {
                    _latestTask = _latestTask.ContinueWith(delegate(Task tsk)
                    {
                        action.Invoke();
                    });
                }
            }
        }
        #endregion

        #region IMultipleChoiceVoteActionServiceEvents
        public void ServiceStatusChanged(MultipleChoiceVoteActionServiceStatus status)
        {
            // Not needed in this class
        }

        /// <summary>
        /// A poll has been started
        /// </summary>
        public void MultipleChoiceVoteStarted(VoteAction action, Poll poll)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    // The action is replaced only when one is already held, so after
                    // SessionStopped it stays null here. The status becomes Active, but this
                    // handler publishes no status event.
                    if (_currentVoteAction != null)
                    {
                        _currentVoteAction = action;
                    }
                    _currentVoteActionStatus = VoteActionStatusFlags.Active;
                }
            });
        }

        private void ClearIdentifiedVotesResponseCache()
        {
            // Keeps every entry and its identity data, and wipes only the response fields.
            // _identifiedVotes must not be null here.
            foreach (IdentifiedVote item in _identifiedVotes)
            {
                item.Response = null;
                item.ResponseText = null;
            }
        }

        public void MultipleChoiceVoteStopped(int actionId)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    // Stopping sets the status back to ReadyToStart and publishes it. Collected
                    // responses stay until the next submitted question clears them.
                    _currentVoteActionStatus = VoteActionStatusFlags.ReadyToStart;
                    PublishVoteStatusChangedEvent();
                }
            });
        }

        public void MultipleChoiceVoteCancelled(int actionId)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    _currentVoteActionStatus = VoteActionStatusFlags.Cancelled;
                    PublishVoteStatusChangedEvent();
                }
            });
        }

        public void MultipleChoiceVoteFailed(int actionId, MultipleChoiceVoteFailedReason reason)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    _currentVoteActionStatus = VoteActionStatusFlags.Inactive | VoteActionStatusFlags.Active | VoteActionStatusFlags.Failed;
                    PublishVoteStatusChangedEvent();
                }
            });
        }

        /// <summary>
        /// ConvertResponseToIdentifiedVote
        /// </summary>
        /// <param name="vote"></param>
        /// <param name="response"></param>
        private bool ConvertResponseToIdentifiedVote(ref IdentifiedVote vote, VoteResponse response)
        {
            // Rejects the same cases that MultipleChoiceVoteResponsesReceived already filters out,
            // plus a null vote. When the response itself is null, the logged device id is N/A.
            if ((response == null) || (response.Identity == null) ||
                    (!response.PersonId.HasValue) || (vote == null))
            {
                Log.Error("****Device id " + (response == null ? "N/A" : Convert.ToString(response.DeviceId)) + " was not registered so will not be shown in the identified vote results");
                return false;
            }
            else
            {
                // PersonId is known to have a value here, so the ?? 0 fallback never applies.
                vote.PersonId = response.PersonId ?? 0;
            } 

            // Response text is filled in only for choice questions. For any other question type,
            // the previous Response and ResponseText are left as they were.
            if ((_currentVoteAction != null) && (_currentVoteAction.Question is ChoiceQuestion))
            {
                var choiceQuestion = _currentVoteAction.Question as ChoiceQuestion;
                // An empty or whitespace Value stores empty strings rather than null. This keeps a
                // cast with no choices apart from the null that ClearIdentifiedVotesResponseCache
                // leaves behind.
                if (!string.IsNullOrWhiteSpace(response.Value))
                {
                    //its a multi-poll so a string of "1,3,4"
                    var responsesAsArray = response.Value.Split(',');
                    // Both fields are reset first, so the loop can tell the first match (while
                    // Response is null) from later ones. Example: Value "1,3,4" against choices
                    // with values 1 and 3 gives Response "1,3" and ResponseText made of the two
                    // choice texts joined by ", ". The 4 has no choice, so it is dropped.
                    vote.Response = null;
                    vote.ResponseText = null;
                    for (int loop = 0; loop < responsesAsArray.Count(); loop++)
                    {
                        var item = responsesAsArray[loop];
                        int responseAsInt = 0;
                        // A token that fails to parse leaves responseAsInt at 0. It then matches a
                        // choice only if some choice has Value 0.
                        int.TryParse(item, out responseAsInt);
                        var responseText = choiceQuestion.Choices.FirstOrDefault(i => i.Value == responseAsInt);
                        if (responseText != null)
                        {
                            if (vote.Response == null)
                            {
                                vote.Response = item;
                                vote.ResponseText = responseText.Text;
                            }
                            else
                            {
                                vote.Response += ("," + item);
                                vote.ResponseText += (", " + responseText.Text);
                            }
                        }
                    }
                }
                else
                {
                    //the screen vote is terrible in that it says cast the vote and sends a cast with no string value for question type ChoiceQuestion
                    vote.Response = "";
                    vote.ResponseText = "";
                }
            }
            
            // This is always true here, because the first check returned early on a null Identity.
            if (response.Identity != null)
            {
                if (response.Identity is HandsetIndexIdentity)
                {
                    var handsetIndexItem = response.Identity as HandsetIndexIdentity;
                    vote.HandsetIndexId = handsetIndexItem.HandsetIndex;
                    // Responses from a handset index identity count as checked in straight away.
                    vote.IsCheckedIn = true;
                }

                if (response.Identity is SmartcardIdentity)
                {
                    var smartcardItem = response.Identity as SmartcardIdentity;
                    // The uid goes through its text form into uint.Parse, which throws for text
                    // that is not a number in uint's range.
                    vote.SmartcardUid = uint.Parse(smartcardItem.SmartcardUid.ToString());

                    //if this smartcard identity isn't valid at this stage then they haven't been checked in.
                    vote.IsCheckedIn = (response.Identity.EffectiveTo == null);
                }
                // IdentityId is taken from whichever identity type sent the response.
                vote.IdentityId = response.Identity.IdentityId;
            }

            // Names are copied only when the identity carries a Person. Otherwise the names set by
            // FillIdentityListFromPersons stay.
            if (response.Identity.Person != null)
            {
                vote.Title = response.Identity.Person.Title;
                vote.FirstName = response.Identity.Person.FirstName;
                vote.LastName = response.Identity.Person.LastName;
            }
            return true;
        }

        /// <summary>
        /// MultipleChoiceVoteResponsesReceived
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="voteResponses"></param>
        public void MultipleChoiceVoteResponsesReceived(int actionId, List<VoteResponse> voteResponses)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    //Now fill the clientNotificationList with identified changes only.
                    var clientNotificationList = new List<IdentifiedVote>();

                    foreach (VoteResponse row in voteResponses)
                    {
                        if (_identifiedVotes == null)
                        {
                            // The list is created lazily inside the loop, so a batch that arrives
                            // while no list exists still has somewhere to go.
                            _identifiedVotes = new List<IdentifiedVote>();
                        }

                        if ((row == null) || (row.Identity == null) || (!row.PersonId.HasValue))
                        {
                            Log.Error("****Device id " + (row == null ? "N/A" : Convert.ToString(row.DeviceId)) + " was not registered so will not be shown in the identified vote results");
                        }
                        else
                        {
                            // Keeps one entry per person: a later response from the same person
                            // overwrites that entry, and an unknown person gets a new entry
                            // appended. A person who answers twice in one batch appears twice in
                            // clientNotificationList.
                            var identifiedVote = _identifiedVotes.FirstOrDefault(p => p.PersonId == row.PersonId);
                            if (identifiedVote == null)
                            {
                                identifiedVote = new IdentifiedVote();
                                _identifiedVotes.Add(identifiedVote);
                            }

                            if (ConvertResponseToIdentifiedVote(ref identifiedVote, (VoteResponse)row))
                            {
                                clientNotificationList.Add(identifiedVote);
                            }
                        }
                    }

                    //Publish the edited events
                    Action<IIdentifiedVoteServiceEvents> action = delegate(IIdentifiedVoteServiceEvents callback)
                    {
                        callback.IdentifiedVotesUpdated(clientNotificationList);
                    };

                    // Published even when the notification list is empty, unlike
                    // PublishIdentifiedVoteChanges, which skips empty lists.
                    _subscriberAccess.Publish(IdentifiedVoteServiceSubscriptionTopics.IdentifiedVotesUpdated, action);

                }
            });
        }

        public void MultipleChoiceVoteActionNameUpdated(string voteActionName)
        {
            // Not needed for this class
        }

        public void MultipleChoiceVoteQuestionSubmitted(Question question)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    if (_currentVoteAction != null)
                    {
                        _currentVoteAction.Question = question;
                    }
                    // The order matters: subscribers first get the reset event, then responses are
                    // wiped, then the status event carries the action with its new question. The
                    // action is null if none is held.
                    PublishVoteStatusResetEvent();
                    ClearIdentifiedVotesResponseCache();
                    PublishVoteStatusChangedEvent();
                }
            });
        }

        public void MultipleChoiceVoteQuestionStatusChanged(MultipleChoiceVoteQuestionStatusFlags newStatus)
        {
            EnqueueTask(() =>
            {
                lock (_lock)
                {
                    // Voting maps to Active and New maps to ReadyToStart. Any other value is cast
                    // across by its numeric value, so the two flag enums need matching values for
                    // those cases.
                    _currentVoteActionStatus = newStatus == MultipleChoiceVoteQuestionStatusFlags.Voting ? VoteActionStatusFlags.Active
                        : newStatus == MultipleChoiceVoteQuestionStatusFlags.New ? VoteActionStatusFlags.ReadyToStart : (VoteActionStatusFlags)newStatus;
                    PublishVoteStatusChangedEvent();
                }
            });
        }
        #endregion IMultipleChoiceVoteActionServiceEvents

        #region Methods

        /// <summary>
        /// Merges people into _identifiedVotes by PersonId and publishes every entry it touched,
        /// including entries for deleted people. In the shown callers it runs under _lock. With
        /// clearFirst false, entries for people not in personList are left untouched.
        /// </summary>
        public void FillIdentityListFromPersons(List<Person> personList, bool clearFirst)
        {
            try
            {
                if (clearFirst)
                {
                    _identifiedVotes = new List<IdentifiedVote>();
                }

                // processedList collects every person's entry, including deleted ones. Subscribers
                // therefore learn of a removal through IsDeleted even though the entry has left
                // _identifiedVotes.
                var processedList = new List<IdentifiedVote>();

                foreach (Person person in personList)
                {
                    // A per-person try means one bad record is logged and skipped while the rest
                    // are still processed.
                    try
                    {
                        var currentItem = _identifiedVotes.FirstOrDefault(p => p.PersonId == person.PersonId);
                        if (currentItem == null)
                        {
                            currentItem = new IdentifiedVote();
                            _identifiedVotes.Add(currentItem);
                        }
                        processedList.Add(currentItem);

                        if (person.IsDeleted)
                        {
                            // Remove from the list
                            if (currentItem != null)
                            {
                                currentItem.IsDeleted = true;
                                // The entry leaves the list but stays in processedList, so it is
                                // published with IsDeleted set to true.
                                _identifiedVotes.Remove(currentItem);
                            }
                            continue;
                        }

                        currentItem.PersonId = person.PersonId;
                        currentItem.Title = person.Title;
                        currentItem.FirstName = person.FirstName;
                        currentItem.LastName = person.LastName;

                        if ((person.Responses != null) && (person.Responses.Any()))
                        {
                            // The first valid response whose ActionId is 2 becomes Notes. If there
                            // is none, the earlier Notes value stays.
                            var response = person.Responses.FirstOrDefault(i => i.ActionId == 2 && i.IsValid);
                            if (response != null)
                            {
                                currentItem.Notes = response.Value;
                            }
                        }

                        SmartcardIdentity personsSmartcardIdentity = null;
                        HandsetIndexIdentity personsHandsetIdentity = null;
                        if (person.ActiveIdentities != null)
                        {
                            // The match is on the exact type, so subclasses of these identity
                            // types are not picked up.
                            personsSmartcardIdentity = person.ActiveIdentities.FirstOrDefault(i => i.IsActive && (i.GetType() == typeof(SmartcardIdentity))) as SmartcardIdentity;
                            personsHandsetIdentity = person.ActiveIdentities.FirstOrDefault(i => i.IsActive && (i.GetType() == typeof(HandsetIndexIdentity))) as HandsetIndexIdentity;
                        }

                        // If the person has just had their smartcard identity removed (which can only be a deletion)
                        if ((currentItem.SmartcardUid > 0) && (personsSmartcardIdentity == null))
                        {
                            // Example: an entry that had SmartcardUid 42 but now shows no active
                            // smartcard is flagged deleted here. If the person has a handset
                            // identity, the branch below sets IsDeleted back to false.
                            currentItem.IsDeleted = true;
                        }

                        // Always correct the ids and smartcard
                        if (personsSmartcardIdentity != null)
                        {
                            // A smartcard identity resets IsCheckedIn to false, and
                            // UpdateIdentityListAttendanceWhenCheckedIn may set it again. Only
                            // this branch stores IdentityId, and attendance matching relies on
                            // that field.
                            currentItem.SmartcardUid = uint.Parse(personsSmartcardIdentity.SmartcardUid.ToString());
                            currentItem.IdentityId = personsSmartcardIdentity.IdentityId;
                            currentItem.IsCheckedIn = false;
                            currentItem.IsDeleted = false;
                        }
                        else if (personsHandsetIdentity != null)
                        {
                            // A smartcard wins when a person has both kinds of identity. An entry
                            // set from a handset counts as checked in immediately.
                            currentItem.HandsetIndexId = personsHandsetIdentity.HandsetIndex;
                            currentItem.IsDeleted = false;
                            currentItem.IsCheckedIn = true;
                        }
                        if ((personsSmartcardIdentity == null) && (personsHandsetIdentity == null))
                        {
                            // Hide them until such time as they are given a smartcard identity or waived fee
                            currentItem.IsDeleted = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("*-*-*-*- Exception in FillIdentityListFromPersons Loop: " + e.ToString());
                    }
                }
                // Published once, after all people are processed, rather than once per person.
                PublishIdentifiedVoteChanges(processedList);
            }
            catch (Exception e)
            {
                Log.Error("*-*-*-*- Exception in FillIdentityListFromPersons: " + e.ToString());
            }
        }

        public void UpdateIdentityListAttendanceWhenCheckedIn(List<Attendance> attendanceList)
        {
            // Only ever sets IsCheckedIn to true, for rows with no TimeCheckedOut whose IdentityId
            // matches an entry. It never clears the flag and publishes nothing, leaving that to
            // the caller. A null or empty list does nothing.
            if ((attendanceList != null) && (attendanceList.Any()))
            {
                var currentlyCheckedIn = attendanceList.Where(i => i.TimeCheckedOut == null);
                if ((currentlyCheckedIn == null) || (!currentlyCheckedIn.Any()))
                {
                    return;
                }
                foreach (Attendance row in currentlyCheckedIn)
                {
                    var currentItem = _identifiedVotes.FirstOrDefault(i => i.IdentityId == row.IdentityId);
                    if (currentItem != null)
                    {
                        // Already guaranteed by the filter on currentlyCheckedIn.
                        if (row.TimeCheckedOut == null)
                        {
                            currentItem.IsCheckedIn = true;
                        }
                    }
                }
            }
        }

        private void PublishIdentifiedVoteChanges(List<int> personIds)
        {
            // Turns person ids into the current entries. Ids with no entry are skipped, and
            // nothing is published if none match.
            if ((personIds == null) || (!personIds.Any()))
            {
                return;
            }
            var clientNotificationList = _identifiedVotes.Where(i => personIds.Contains(i.PersonId)).ToList();
            if ((clientNotificationList != null) && (clientNotificationList.Any()))
            {
                PublishIdentifiedVoteChanges(clientNotificationList);
            }
        }

        private void PublishIdentifiedVoteChanges(List<IdentifiedVote> notificationList)
        {
            // Publishes nothing for an empty list. The callback holds a reference to the list
            // passed in, which for SessionStarted is _identifiedVotes itself.
            if (notificationList.Any())
            {
                Action<IIdentifiedVoteServiceEvents> action = delegate(IIdentifiedVoteServiceEvents callback)
                {
                    callback.IdentifiedVotesUpdated(notificationList);
                };
                _subscriberAccess.Publish(IdentifiedVoteServiceSubscriptionTopics.IdentifiedVotesUpdated, action);
            }
        }

        /// <summary>
        /// Publishes the vote status changed event.
        /// </summary>
        public void PublishVoteStatusChangedEvent()
        {
            Action<IIdentifiedVoteServiceEvents> action = delegate(IIdentifiedVoteServiceEvents callback)
            {
                // The delegate reads both fields at the moment each callback runs, not when the
                // delegate is created.
                callback.VoteActionStatusChanged(_currentVoteAction, _currentVoteActionStatus);
            };
            _subscriberAccess.Publish(IdentifiedVoteServiceSubscriptionTopics.VoteActionStatusChanged, action);
        }

        /// <summary>
        /// Publishes the identified vote service reset event.
        /// </summary>
        public void PublishVoteStatusResetEvent()
        {
            Action<IIdentifiedVoteServiceEvents> action = delegate(IIdentifiedVoteServiceEvents callback)
            {
                callback.IdentifiedVoteServiceReset();
            };
            _subscriberAccess.Publish(IdentifiedVoteServiceSubscriptionTopics.IdentifiedVoteServiceReset, action);
        }

        #endregion

        #region Member variables
        private ISubscriberAccess<IIdentifiedVoteServiceEvents> _subscriberAccess;

        private ISessionManagerServiceProxy _sessionManagerService;
        private IPersonRegistrationServiceProxy _personRegistrationService;
        private IAttendanceServiceProxy _attendanceService;
        private IMultipleChoiceVoteActionServiceProxy _multipleChoiceVoteActionService;
        private Session _currentSession;

        /// <summary>
        /// Starts out holding an empty ChoiceQuestion. SessionStarted replaces it with a new
        /// VoteAction, and SessionStopped sets it to null.
        /// </summary>
        private VoteAction _currentVoteAction = new VoteAction() { Question = new ChoiceQuestion() };
        /// <summary>
        /// Stays Inactive until the first session or vote event changes it.
        /// </summary>
        private VoteActionStatusFlags _currentVoteActionStatus = VoteActionStatusFlags.Inactive;
        /// <summary>
        /// The shared per-person state, guarded by _lock in the queued handlers.
        /// </summary>
        private List<IdentifiedVote> _identifiedVotes = new List<IdentifiedVote>();

        /// <summary>
        /// The tail of the work queue built by EnqueueTask, guarded by _taskQueueSync.
        /// </summary>
        private Task _latestTask;
        private object _taskQueueSync = new object();
        /// <summary>
        /// Guards _identifiedVotes, _currentVoteAction and _currentVoteActionStatus in the queued
        /// handlers and in GetAllCurrentIdentifiedVotes.
        /// </summary>
        private object _lock = new object();
        private bool _serviceOpen;
        #endregion Member variables
    }
}
