// Stand-in: in-memory servers for the services the repo holds only as contracts and proxies (DatabaseAccess with only the
// operations called; SessionManager, Attendance, Agenda and LiveDatabaseBackup; FundraiserAction, FundraiserCatalogManager and NumericVoteResultCalculation
// with their subscriptions alone). DatabaseManager and PersonRegistration have files of their own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Talrelia.Data;
using Talrelia.LiveDatabaseBackup.ServiceContract;
using Talrelia.Services;

namespace TalreliaServicesStandIn
{
    #region Contracts (named as the real ones, so the proxies' messages match)

    [ServiceContract(Name = "IDatabaseAccessService")]
    public interface IDatabaseAccessStandIn
    {
        [OperationContract] Question GetQuestion(int questionId);
        [OperationContract] Question GetQuestionByGuid(Guid questionGuid);
        [OperationContract] int SaveQuestion(Question question);
        [OperationContract] List<ChoiceSet> GetChoiceSetsForQuestion(int questionId);
        [OperationContract] VoteAction SaveVoteAction(VoteAction voteAction);
        [OperationContract] Poll SavePoll(Poll poll);
        [OperationContract] int SavePollRound(PollRound pollRound);
        [OperationContract] List<VoteResponse> SaveVoteResponses(List<VoteResponse> responses);
        [OperationContract] List<VoteResponse> GetPersonVoteResponses(int sessionId);
        [OperationContract] VoteAction GetAction(int actionId);
        [OperationContract] VoteOptionDefault GetVoteOptionDefault();
        [OperationContract] List<Message> SaveMessages(List<Message> messages);
        [OperationContract] List<Message> GetMessagesByMessageIds(List<int> messageIds);
    }

    // The stand-ins below answer the repo's own contracts; StandInHost hosts them under these names.
    [ServiceContract(CallbackContract = typeof(ISessionManagerServiceEvents))]
    public interface ISessionManagerSubscriptionStandIn : ISessionManagerSubscriptionService { }

    [ServiceContract(Namespace = "http://www.syberia.com/2011/09", CallbackContract = typeof(IPersonRegistrationServiceEvents))]
    public interface IPersonRegistrationSubscriptionStandIn : IPersonRegistrationSubscriptionService { }

    [ServiceContract(Name = "IAttendanceService")]
    public interface IAttendanceStandIn
    {
        [OperationContract] List<Attendance> GetAttendance(int sessionId);
    }

    [ServiceContract(Name = "IAttendanceSubscriptionService", CallbackContract = typeof(IAttendanceServiceEvents))]
    public interface IAttendanceSubscriptionStandIn : IAttendanceStandIn, ISubscriptionService
    {
        [OperationContract(IsOneWay = true)] void Subscribe(AttendanceServiceSubscriptionTopics topic, string subscriberName);
    }

    // Fundraiser and numeric result services: their modules subscribe; nothing calls their other operations
    [ServiceContract(Namespace = "http://schemas.fundraising.example/2011/10", Name = "IFundraiserActionSubscriptionService", CallbackContract = typeof(IFundraiserActionServiceEvents))]
    public interface IFundraiserActionSubscriptionStandIn : ISubscriptionService
    {
        [OperationContract(IsOneWay = true)] void Subscribe(FundraiserActionServiceSubscriptionTopics topic, string subscriberName);
    }

    [ServiceContract(Name = "IFundraiserCatalogManagerSubscriptionService", CallbackContract = typeof(IFundraiserCatalogManagerServiceEvents))]
    public interface IFundraiserCatalogManagerSubscriptionStandIn : ISubscriptionService
    {
        [OperationContract(IsOneWay = true)] void Subscribe(FundraiserCatalogManagerSubscriptionTopics topic, string subscriberName);
    }

    [ServiceContract(Name = "INumericVoteResultCalculationSubscriptionService", CallbackContract = typeof(INumericVoteResultCalculationServiceEvents))]
    public interface INumericVoteResultCalculationSubscriptionStandIn : ISubscriptionService
    {
        [OperationContract(IsOneWay = true)] void Subscribe(NumericVoteResultCalculationServiceSubscriptionTopics topic, string subscriberName);
    }

    [ServiceContract(CallbackContract = typeof(IAgendaServiceEvents))]
    public interface IAgendaSubscriptionStandIn : IAgendaSubscriptionService { }

    [ServiceContract(CallbackContract = typeof(IDatabaseManagerServiceEvents))]
    public interface IDatabaseManagerSubscriptionStandIn : IDatabaseManagerSubscriptionService { }

    #endregion

    public abstract class SubscriptionStandIn<TCallback> : ISubscriptionService where TCallback : class, IServiceStatusEvents
    {
        protected readonly SubscriberAccess<TCallback> Subscribers = new SubscriberAccess<TCallback>();
        private bool _open = true;

        public void UnsubscribeFromAllTopics() { Subscribers.UnsubscribeFromAllTopics(); }

        public bool AmISubscribed() { return Subscribers.AmISubscribed(); }

        // IServiceStatus: a stand-in is open from its start and subscribes to no other service unless it says so
        public ServiceInitialisationStatus GetServiceInitialisationStatus() { return _open ? ServiceInitialisationStatus.Open : ServiceInitialisationStatus.Closed; }

        public Version GetServiceVersion() { return new Version(ServicesInterfaceVersion.MajorVersion, 0); }

        public virtual void SubscribeToOtherServices() { }

        public void UnsubscribeAll() { }

        public void OpenService() { SetOpen(true); }

        public void CloseService() { SetOpen(false); }

        private void SetOpen(bool open)
        {
            _open = open;
            ServiceInitialisationStatus status = GetServiceInitialisationStatus();
            Subscribers.Publish(ServiceStatusEventsSubscriptionTopics.ServiceInitialisationStatusChanged, c => c.ServiceInitialisationStatusChanged(status, GetType().Name));
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DatabaseAccessStandIn : IDatabaseAccessStandIn
    {
        private readonly List<Question> _questions = new List<Question>();
        private readonly List<VoteAction> _voteActions = new List<VoteAction>();
        private readonly List<Poll> _polls = new List<Poll>();
        private readonly List<PollRound> _pollRounds = new List<PollRound>();
        private readonly List<VoteResponse> _responses = new List<VoteResponse>();
        private readonly List<Message> _messages = new List<Message>();
        private readonly VoteOptionDefault _voteOptionDefault = new VoteOptionDefault();

        public Question GetQuestion(int questionId)
        {
            return _questions.FirstOrDefault(q => q.QuestionId == questionId);
        }

        public Question GetQuestionByGuid(Guid questionGuid)
        {
            return _questions.FirstOrDefault(q => q.QuestionGuid == questionGuid);
        }

        public int SaveQuestion(Question question)
        {
            if (question.QuestionId == 0)
            {
                question.QuestionId = _questions.Count + 1;
            }
            _questions.RemoveAll(q => q.QuestionId == question.QuestionId);
            _questions.Add(question);
            return question.QuestionId;
        }

        public List<ChoiceSet> GetChoiceSetsForQuestion(int questionId)
        {
            var question = GetQuestion(questionId) as ChoiceQuestion;
            return question == null ? new List<ChoiceSet>() : question.Choices.ToList();
        }

        public VoteAction SaveVoteAction(VoteAction voteAction)
        {
            if (voteAction.ActionId == 0)
            {
                voteAction.ActionId = _voteActions.Count + 1;
            }
            _voteActions.RemoveAll(a => a.ActionId == voteAction.ActionId);
            _voteActions.Add(voteAction);
            return voteAction;
        }

        public Poll SavePoll(Poll poll)
        {
            if (poll.PollId == 0)
            {
                poll.PollId = _polls.Count + 1;
            }
            _polls.RemoveAll(p => p.PollId == poll.PollId);
            _polls.Add(poll);
            return poll;
        }

        public int SavePollRound(PollRound pollRound)
        {
            if (pollRound.PollRoundId == 0)
            {
                pollRound.PollRoundId = _pollRounds.Count + 1;
            }
            _pollRounds.RemoveAll(r => r.PollRoundId == pollRound.PollRoundId);
            _pollRounds.Add(pollRound);
            return pollRound.PollRoundId;
        }

        public List<VoteResponse> SaveVoteResponses(List<VoteResponse> responses)
        {
            _responses.AddRange(responses);
            return responses;
        }

        public List<VoteResponse> GetPersonVoteResponses(int sessionId)
        {
            return _responses.Where(r => r.SessionId == sessionId).ToList();
        }

        public VoteAction GetAction(int actionId)
        {
            return _voteActions.FirstOrDefault(a => a.ActionId == actionId);
        }

        public VoteOptionDefault GetVoteOptionDefault()
        {
            return _voteOptionDefault;
        }

        public List<Message> SaveMessages(List<Message> messages)
        {
            foreach (Message message in messages)
            {
                if (message.MessageId == 0)
                {
                    message.MessageId = _messages.Count == 0 ? 1 : _messages.Max(m => m.MessageId) + 1;
                }
                _messages.RemoveAll(m => m.MessageId == message.MessageId);
                _messages.Add(message);
            }
            return messages;
        }

        public List<Message> GetMessagesByMessageIds(List<int> messageIds)
        {
            return _messages.Where(m => messageIds.Contains(m.MessageId)).ToList();
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SessionManagerStandIn : SubscriptionStandIn<ISessionManagerServiceEvents>, ISessionManagerSubscriptionStandIn
    {
        private readonly List<Session> _sessions = new List<Session>();
        private Session _currentSession;

        /// <summary>The screens that start a session are not in this repo: a session is current from the start.</summary>
        public SessionManagerStandIn()
        {
            _sessions.Add(_currentSession = new Session { SessionId = 1 });
        }

        /// <summary>A subscriber to started sessions hears of the session current when it subscribes.</summary>
        public void Subscribe(SessionManagerServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
            if (topic == SessionManagerServiceSubscriptionTopics.SessionStarted && _currentSession != null)
            {
                OperationContext.Current.GetCallbackChannel<ISessionManagerServiceEvents>().SessionStarted(_currentSession);
            }
        }

        public List<Session> GetSessions(bool includeDeleted)
        {
            return _sessions;
        }

        public Session GetCurrentSession()
        {
            return _currentSession;
        }

        public Agenda GetCurrentAgenda()
        {
            // the stand-in keeps no agendas: a session has none
            return null;
        }

        public void NewSession(string sessionName)
        {
            var session = new Session { SessionId = _sessions.Count == 0 ? 1 : _sessions.Max(s => s.SessionId) + 1 };
            _sessions.Add(session);
            Subscribers.Publish(SessionManagerServiceSubscriptionTopics.SessionsUpdated, c => c.SessionsUpdated(new List<Session> { session }));
        }

        public void StartSession(int sessionId)
        {
            _currentSession = _sessions.FirstOrDefault(s => s.SessionId == sessionId);
            if (_currentSession == null)
            {
                _sessions.Add(_currentSession = new Session { SessionId = sessionId });
            }
            Subscribers.Publish(SessionManagerServiceSubscriptionTopics.SessionStarted, c => c.SessionStarted(_currentSession));
        }

        public void UpdateSessions(List<Session> sessions)
        {
            _sessions.RemoveAll(s => sessions.Any(u => u.SessionId == s.SessionId));
            _sessions.AddRange(sessions);
            Subscribers.Publish(SessionManagerServiceSubscriptionTopics.SessionsUpdated, c => c.SessionsUpdated(sessions));
        }

        public void DeleteSessions(List<int> sessionIds)
        {
            _sessions.RemoveAll(s => sessionIds.Contains(s.SessionId));
            Subscribers.Publish(SessionManagerServiceSubscriptionTopics.SessionsDeleted, c => c.SessionsDeleted(sessionIds));
            if (_currentSession != null && sessionIds.Contains(_currentSession.SessionId))
            {
                _currentSession = null;
                Subscribers.Publish(SessionManagerServiceSubscriptionTopics.SessionStopped, c => c.SessionStopped());
            }
        }

        public void SessionManagerServiceResetActionsComplete(string subscriberName)
        {
            // the stand-in resets no services, so it waits for none
        }

        /// <summary>The current session's responses, from the DatabaseAccess service beside this one.</summary>
        public List<VoteResponse> GetPersonVoteResponses()
        {
            if (_currentSession == null)
            {
                return new List<VoteResponse>();
            }
            var address = new EndpointAddress(new Uri(OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri, "DatabaseAccessService"));
            var factory = new ChannelFactory<IDatabaseAccessStandIn>(new NetTcpBinding(SecurityMode.None), address);
            try
            {
                IDatabaseAccessStandIn database = factory.CreateChannel();
                // the call goes on its own channel, not on the context of the call being answered
                using (new OperationContextScope((IContextChannel)database))
                {
                    return database.GetPersonVoteResponses(_currentSession.SessionId);
                }
            }
            finally
            {
                factory.Abort();
            }
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AttendanceStandIn : SubscriptionStandIn<IAttendanceServiceEvents>, IAttendanceSubscriptionStandIn
    {
        public void Subscribe(AttendanceServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }

        public List<Attendance> GetAttendance(int sessionId)
        {
            // the stand-in records no check-ins
            return new List<Attendance>();
        }
    }

    /// <summary>A stand-in whose callers only subscribe.</summary>
    public abstract class SubscribeOnlyStandIn<TCallback, TTopic> : SubscriptionStandIn<TCallback> where TCallback : class, IServiceStatusEvents where TTopic : Enum
    {
        public void Subscribe(TTopic topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class FundraiserActionStandIn : SubscribeOnlyStandIn<IFundraiserActionServiceEvents, FundraiserActionServiceSubscriptionTopics>, IFundraiserActionSubscriptionStandIn { }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class FundraiserCatalogManagerStandIn : SubscribeOnlyStandIn<IFundraiserCatalogManagerServiceEvents, FundraiserCatalogManagerSubscriptionTopics>, IFundraiserCatalogManagerSubscriptionStandIn { }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class NumericVoteResultCalculationStandIn : SubscribeOnlyStandIn<INumericVoteResultCalculationServiceEvents, NumericVoteResultCalculationServiceSubscriptionTopics>,
        INumericVoteResultCalculationSubscriptionStandIn { }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AgendaStandIn : SubscriptionStandIn<IAgendaServiceEvents>, IAgendaSubscriptionStandIn
    {
        private readonly List<int> _openPollRounds = new List<int>();
        private int _lastPollRoundId;

        public void Subscribe(AgendaServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }

        public void StartPollRound()
        {
            int pollRoundId = ++_lastPollRoundId;
            _openPollRounds.Add(pollRoundId);
            Subscribers.Publish(AgendaServiceSubscriptionTopics.PollRoundChanges, c => c.PollRoundStarted(pollRoundId));
        }

        public void StopPollRound(int pollRoundId)
        {
            if (_openPollRounds.Remove(pollRoundId))
            {
                Subscribers.Publish(AgendaServiceSubscriptionTopics.PollRoundChanges, c => c.PollRoundStopped(pollRoundId));
            }
        }
    }

    /// <summary>
    /// Live database backup: its licence is refused, so no mirror is ever set up.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LiveDatabaseBackupStandIn : ILiveDatabaseBackupService
    {
        public bool IsLicensed()
        {
            return false;
        }

        public void RequestLiveBackup(MirroringSession session)
        {
            OperationContext.Current.GetCallbackChannel<ILiveDatabaseBackupServiceEvents>().StartLiveBackupFailed("The live database backup service is not licensed");
        }

        public List<MirroringSession> GetMirroringSessions()
        {
            return new List<MirroringSession>();
        }
    }
}
