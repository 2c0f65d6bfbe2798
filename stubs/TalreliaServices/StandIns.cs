// Stand-in: in-memory servers for the services the repo holds only as contracts and proxies, with only the operations called.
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
    }

    [ServiceContract(Name = "ISessionManagerService")]
    public interface ISessionManagerStandIn
    {
        [OperationContract] Agenda GetCurrentAgenda();
        [OperationContract] void StartSession(int sessionId);
    }

    [ServiceContract(Name = "ISessionManagerSubscriptionService", CallbackContract = typeof(ISessionManagerServiceEvents))]
    public interface ISessionManagerSubscriptionStandIn : ISessionManagerStandIn, ISubscriptionService
    {
        [OperationContract(IsOneWay = true)] void Subscribe(SessionManagerServiceSubscriptionTopics topic, string subscriberName);
    }

    [ServiceContract(Name = "IPersonRegistrationService", Namespace = "http://www.syberia.com/2011/09")]
    public interface IPersonRegistrationStandIn
    {
        [OperationContract] List<Person> GetPeople(bool includeDeleted);
        [OperationContract] UpdatePersonReturn UpdatePeople(List<Person> people);
        [OperationContract] List<Identity> GetIdentities();
        [OperationContract] Identity FindIdentity(Identity ident);
        [OperationContract] List<Identity> GetOrCreateIdentities(List<Identity> identities);
    }

    [ServiceContract(Name = "IPersonRegistrationSubscriptionService", Namespace = "http://www.syberia.com/2011/09", CallbackContract = typeof(IPersonRegistrationServiceEvents))]
    public interface IPersonRegistrationSubscriptionStandIn : IPersonRegistrationStandIn, ISubscriptionService
    {
        [OperationContract(IsOneWay = true)] void Subscribe(PersonRegistrationServiceSubscriptionTopics topic, string subscriberName);
    }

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

    [ServiceContract(Name = "IAgendaSubscriptionService", CallbackContract = typeof(IAgendaServiceEvents))]
    public interface IAgendaSubscriptionStandIn : ISubscriptionService
    {
        [OperationContract(IsOneWay = true)] void Subscribe(AgendaServiceSubscriptionTopics topic, string subscriberName);
    }

    [ServiceContract(Name = "IDatabaseManagerService")]
    public interface IDatabaseManagerStandIn
    {
        [OperationContract] List<Database> GetDatabases();
        [OperationContract] Database RestoreDatabase(string databaseName, bool openNow, string fileId);
        [OperationContract] Database OpenDatabase(string connection);
        [OperationContract] Database GetCurrentDatabase();
        [OperationContract] Database GetDatabaseInfo(string databaseName);
        [OperationContract] bool GetExclusiveAccess(Guid? g);
        [OperationContract] void YieldExclusiveAccess(Guid? g);
    }

    [ServiceContract(Name = "IServiceStatus")]
    public interface IServiceStatusStandIn
    {
        [OperationContract] ServiceInitialisationStatus GetServiceInitialisationStatus();
        [OperationContract] Version GetServiceVersion();
    }

    [ServiceContract(Name = "IDatabaseManagerSubscriptionService", CallbackContract = typeof(IDatabaseManagerServiceEvents))]
    public interface IDatabaseManagerSubscriptionStandIn : IDatabaseManagerStandIn, ISubscriptionService, IServiceStatusStandIn
    {
        [OperationContract(IsOneWay = true)] void Subscribe(DatabaseManagerServiceSubscriptionTopics topic, string subscriberName);
    }

    #endregion

    public abstract class SubscriptionStandIn<TCallback> : ISubscriptionService where TCallback : class
    {
        protected readonly SubscriberAccess<TCallback> Subscribers = new SubscriberAccess<TCallback>();

        public void UnsubscribeFromAllTopics() { Subscribers.UnsubscribeFromAllTopics(); }

        public bool AmISubscribed() { return Subscribers.AmISubscribed(); }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DatabaseAccessStandIn : IDatabaseAccessStandIn
    {
        private readonly List<Question> _questions = new List<Question>();
        private readonly List<VoteAction> _voteActions = new List<VoteAction>();
        private readonly List<Poll> _polls = new List<Poll>();
        private readonly List<PollRound> _pollRounds = new List<PollRound>();
        private readonly List<VoteResponse> _responses = new List<VoteResponse>();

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
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SessionManagerStandIn : SubscriptionStandIn<ISessionManagerServiceEvents>, ISessionManagerSubscriptionStandIn
    {
        private Session _currentSession;

        public void Subscribe(SessionManagerServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }

        public Agenda GetCurrentAgenda()
        {
            // the stand-in keeps no agendas: a session has none
            return null;
        }

        public void StartSession(int sessionId)
        {
            _currentSession = new Session { SessionId = sessionId };
            Subscribers.Publish(SessionManagerServiceSubscriptionTopics.SessionStarted, c => c.SessionStarted(_currentSession));
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PersonRegistrationStandIn : SubscriptionStandIn<IPersonRegistrationServiceEvents>, IPersonRegistrationSubscriptionStandIn
    {
        private readonly List<Person> _people = new List<Person>();
        private readonly List<Identity> _identities = new List<Identity>();
        private int _lastTransactionId;

        public void Subscribe(PersonRegistrationServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }

        public List<Person> GetPeople(bool includeDeleted)
        {
            return _people.Where(p => includeDeleted || !p.IsDeleted).ToList();
        }

        public UpdatePersonReturn UpdatePeople(List<Person> people)
        {
            int transactionId = ++_lastTransactionId;
            foreach (Person person in people)
            {
                if (person.PersonId == 0)
                {
                    person.PersonId = _people.Count + 1;
                }
                _people.RemoveAll(p => p.PersonId == person.PersonId);
                _people.Add(person);
                foreach (Identity identity in person.Identities)
                {
                    identity.PersonId = person.PersonId;
                    Register(identity);
                }
            }
            Subscribers.Publish(PersonRegistrationServiceSubscriptionTopics.PeopleUpdated, c => c.PeopleUpdated(transactionId, people));
            return new UpdatePersonReturn { TransactionId = transactionId, Errors = new List<UpdatePersonError>() };
        }

        public List<Identity> GetIdentities()
        {
            return _identities;
        }

        public Identity FindIdentity(Identity ident)
        {
            return _identities.FirstOrDefault(i => i.IsSameAs(ident));
        }

        public List<Identity> GetOrCreateIdentities(List<Identity> identities)
        {
            return identities.Select(i => FindIdentity(i) ?? Register(i)).ToList();
        }

        private Identity Register(Identity identity)
        {
            _identities.RemoveAll(i => i.IsSameAs(identity));
            identity.IdentityId = _identities.Count == 0 ? 1 : _identities.Max(i => i.IdentityId) + 1;
            _identities.Add(identity);
            return identity;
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

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AgendaStandIn : SubscriptionStandIn<IAgendaServiceEvents>, IAgendaSubscriptionStandIn
    {
        public void Subscribe(AgendaServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DatabaseManagerStandIn : SubscriptionStandIn<IDatabaseManagerServiceEvents>, IDatabaseManagerSubscriptionStandIn
    {
        private readonly List<Database> _databases = new List<Database>();
        private Database _currentDatabase;
        private string _exclusiveSession;

        public void Subscribe(DatabaseManagerServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
        }

        public ServiceInitialisationStatus GetServiceInitialisationStatus() { return ServiceInitialisationStatus.Ready; }

        public Version GetServiceVersion() { return new Version(ServicesInterfaceVersion.MajorVersion, 0); }

        public List<Database> GetDatabases() { return _databases; }

        public Database GetCurrentDatabase() { return _currentDatabase; }

        public Database GetDatabaseInfo(string databaseName)
        {
            return _databases.FirstOrDefault(d => d.DatabaseName == databaseName) ?? new Database { DatabaseName = databaseName, Accessibility = DatabaseAccessibility.DoesNotExist };
        }

        public Database RestoreDatabase(string databaseName, bool openNow, string fileId)
        {
            // the stand-in keeps no backup files: every meeting it makes is blank
            _databases.RemoveAll(d => d.DatabaseName == databaseName);
            _databases.Add(new Database { DatabaseName = databaseName, Accessibility = DatabaseAccessibility.Ok });
            return openNow ? OpenDatabase(databaseName) : GetDatabaseInfo(databaseName);
        }

        public Database OpenDatabase(string connection)
        {
            Database database = GetDatabaseInfo(connection);
            if (database.Accessibility == DatabaseAccessibility.Ok)
            {
                _currentDatabase = database;
                // the services' own open actions (DatabaseOpened) are not stood in for: the clients hear at once that the meeting is open
                Subscribers.Publish(DatabaseManagerServiceSubscriptionTopics.DatabaseOpened, c => c.ServicesHaveOpenedMeetingSuccessfully(database));
            }
            return database;
        }

        public bool GetExclusiveAccess(Guid? g)
        {
            string session = OperationContext.Current.SessionId;
            if (_exclusiveSession != null && _exclusiveSession != session)
            {
                return false;
            }
            _exclusiveSession = session;
            return true;
        }

        public void YieldExclusiveAccess(Guid? g)
        {
            if (_exclusiveSession == OperationContext.Current.SessionId)
            {
                _exclusiveSession = null;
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
