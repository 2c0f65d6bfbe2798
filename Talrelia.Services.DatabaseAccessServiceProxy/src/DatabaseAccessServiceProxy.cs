/*
 * Exposes each database access operation as an ordinary method, and every method forwards to the
 * Invoke helper inherited from ServiceProxyBase<IDatabaseAccessService>. Each call passes the
 * method's own name, read at run time through reflection, followed by the method's parameters in
 * the order they are declared. Methods that return a value call Invoke<T> with T equal to their
 * return type and hand its result straight back. The class declares no fields, so whatever
 * connection state exists is held by the base class that the constructor configures. No method
 * checks, copies or changes its arguments, so nulls, empty lists and zero or negative ids all
 * reach Invoke exactly as given.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Services;
using Talrelia.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// All call plumbing is inherited from ServiceProxyBase, and IDatabaseAccessServiceProxy is met
    /// purely by the methods below, each of which is a single Invoke call.
    /// </summary>
    public class DatabaseAccessServiceProxy : ServiceProxyBase<IDatabaseAccessService>, IDatabaseAccessServiceProxy
    {


        /// <summary>
        /// The endpoint configuration name goes unchanged to the base constructor, and this class
        /// adds no setup of its own after that.
        /// </summary>
        public DatabaseAccessServiceProxy(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Gets the current audio action.
        /// </summary>
        public Talrelia.Data.AudioAction GetCurrentAudioAction()
        {
            // Here GetCurrentMethod().Name evaluates to "GetCurrentAudioAction", so the string
            // given to Invoke always follows the declared method name, and renaming the method
            // changes that string too.
            return base.Invoke<Talrelia.Data.AudioAction>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public List<Talrelia.Data.AudioAction> GetAudioActions()
        {
            // With no parameters, Invoke receives only the name, and the list it yields is
            // returned without a null or empty check.
            return base.Invoke<List<Talrelia.Data.AudioAction>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public Talrelia.Data.AudioAction GetMicrophoneQueueAudioAction()
        {
            // As in the other parameterless getters, only the name "GetMicrophoneQueueAudioAction"
            // is passed.
            return base.Invoke<Talrelia.Data.AudioAction>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Gets the audio usages.
        /// </summary>
        
        public List<Talrelia.Data.AudioUsage> GetAudioUsages(int sessionId)
        {
            // sessionId is forwarded without a range check, so a value of 0 or -1 reaches Invoke
            // as is.
            return base.Invoke<List<Talrelia.Data.AudioUsage>>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }

        /// <summary>
        /// Saves the audio action.
        /// </summary>
       
        public Talrelia.Data.AudioAction SaveAudioAction(Talrelia.Data.AudioAction audioAction)
        {
            // The audioAction argument is neither read nor altered here, and the caller receives
            // the AudioAction that Invoke returns rather than the argument back.
            return base.Invoke<Talrelia.Data.AudioAction>(System.Reflection.MethodBase.GetCurrentMethod().Name, audioAction);
        }

        #region Action Methods

        public Talrelia.Data.VoteAction GetAction(int actionId)
        {
            // Although the name says only "Action", T is VoteAction, so the result is typed to
            // match the declared return type, and the string passed is "GetAction".
            return base.Invoke<Talrelia.Data.VoteAction>(System.Reflection.MethodBase.GetCurrentMethod().Name, actionId);
        }

        public List<Talrelia.Data.Agenda> GetAllAgendas()
        {
            // Only the name "GetAllAgendas" is sent, so any filtering of the agendas happens
            // outside this class.
            return base.Invoke<List<Talrelia.Data.Agenda>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        #endregion Action Methods

        #region Session Methods

        public List<Talrelia.Data.Session> GetAllSessions()
        {
            // Returns the list exactly as Invoke hands it back, with no sorting or copying here.
            return base.Invoke<List<Talrelia.Data.Session>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public Talrelia.Data.Session GetSession(int sessionId)
        {
            // For GetSession(7), Invoke receives the name "GetSession" followed by the single
            // value 7.
            return base.Invoke<Talrelia.Data.Session>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }

        /// <summary>
        /// Saves the specified Session.
        /// </summary>
       
        public Talrelia.Data.Session SaveSession(Talrelia.Data.Session session)
        {
            // The session passes through untouched, and the returned Session comes from Invoke.
            return base.Invoke<Talrelia.Data.Session>(System.Reflection.MethodBase.GetCurrentMethod().Name, session);
        }

        #endregion Session Methods

        public List<Talrelia.Data.Session> SaveSessions(List<Talrelia.Data.Session> sessions)
        {
            // The whole list goes to Invoke as a single argument rather than item by item, so an
            // empty list is forwarded as it is.
            return base.Invoke<List<Talrelia.Data.Session>>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessions);
        }   

        #region OptionDefault Methods

        /// <summary>
        /// Gets the audio option default.
        /// </summary>
        
        public Talrelia.Data.AudioOptionDefault GetAudioOptionDefault()
        {
            // Parameterless, so Invoke gets only the name and its result is typed as
            // AudioOptionDefault.
            return base.Invoke<Talrelia.Data.AudioOptionDefault>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Gets the vote option default.
        /// </summary>
        
        public Talrelia.Data.VoteOptionDefault GetVoteOptionDefault()
        {
            // Same pattern as the audio default, but with T set to VoteOptionDefault.
            return base.Invoke<Talrelia.Data.VoteOptionDefault>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        #endregion OptionDefault Methods

        #region Vote Methods

        /// <summary>
        /// Gets the question.
        /// </summary>
        
        public Talrelia.Data.Question GetQuestion(int questionId)
        {
            // questionId is passed as the only argument after the name "GetQuestion".
            return base.Invoke<Talrelia.Data.Question>(System.Reflection.MethodBase.GetCurrentMethod().Name, questionId);
        }

        /// <summary>
        /// Gets the question.
        /// </summary>
        
        public Talrelia.Data.Question GetQuestionByGuid(Guid questionGuid)
        {
            // The Guid is forwarded as given, and Guid.Empty is not treated specially here.
            return base.Invoke<Talrelia.Data.Question>(System.Reflection.MethodBase.GetCurrentMethod().Name, questionGuid);
        }

        /// <summary>
        /// Saves the specified question.
        /// </summary>
        
        public int SaveQuestion(Talrelia.Data.Question question)
        {
            // T is int here, so the result of saving a question is an integer rather than the
            // Question object.
            return base.Invoke<int>(System.Reflection.MethodBase.GetCurrentMethod().Name, question);
        }


        /// <summary>
        /// Gets the poll round.
        /// </summary>
        
        public Talrelia.Data.PollRound GetPollRound(int pollRoundId)
        {
            // pollRoundId is the only value after the name, and no check is made on it.
            return base.Invoke<Talrelia.Data.PollRound>(System.Reflection.MethodBase.GetCurrentMethod().Name, pollRoundId);
        }

        /// <summary>
        /// Saves the specified poll round.
        /// </summary>
        
        public int SavePollRound(Talrelia.Data.PollRound pollRound)
        {
            // As with SaveQuestion, the saved poll round yields an int from Invoke<int>.
            return base.Invoke<int>(System.Reflection.MethodBase.GetCurrentMethod().Name, pollRound);
        }

        public int GetMaxPollRound()
        {
            // No arguments are passed, and the int from Invoke is returned unchanged, with no
            // adjustment or default applied.
            return base.Invoke<int>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Saves the specified Agenda.
        /// </summary>
        
        public Talrelia.Data.Agenda SaveAgenda(Talrelia.Data.Agenda agenda)
        {
            // The agenda argument is forwarded unchanged, and the Agenda that Invoke returns is
            // what the caller receives.
            return base.Invoke<Talrelia.Data.Agenda>(System.Reflection.MethodBase.GetCurrentMethod().Name, agenda);
        }

        /// <summary>
        /// Gets the current vote action.
        /// </summary>
        public Talrelia.Data.VoteAction GetCurrentVoteAction()
        {
            // Only the name "GetCurrentVoteAction" is passed, and the result is typed as
            // VoteAction.
            return base.Invoke<Talrelia.Data.VoteAction>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Saves the vote action
        /// </summary>
        
        public Talrelia.Data.VoteAction SaveVoteAction(Talrelia.Data.VoteAction voteAction)
        {
            // voteAction is handed over whole, and the returned VoteAction comes from Invoke.
            return base.Invoke<Talrelia.Data.VoteAction>(System.Reflection.MethodBase.GetCurrentMethod().Name, voteAction);
        }

        /// <summary>
        /// Saves the vote responses
        /// </summary>
        
        public List<Talrelia.Data.VoteResponse> SaveVoteResponses(List<Talrelia.Data.VoteResponse> responses)
        {
            // The responses list goes as one argument, and the list returned is whatever Invoke
            // yields for "SaveVoteResponses".
            return base.Invoke<List<Talrelia.Data.VoteResponse>>(System.Reflection.MethodBase.GetCurrentMethod().Name, responses);
        }

        public List<Talrelia.Data.ResponseSummary> SaveResponseSummaries(List<Talrelia.Data.ResponseSummary> responseSummaries)
        {
            // responseSummaries goes as a single argument, and the returned list is typed as
            // List<ResponseSummary>.
            return base.Invoke<List<Talrelia.Data.ResponseSummary>>(System.Reflection.MethodBase.GetCurrentMethod().Name, responseSummaries);
        }

        #endregion Vote Methods

        #region MessageAction Methods
        /// <summary>
        /// Gets the current message action.
        /// </summary>
        public Talrelia.Data.MessageAction GetCurrentMessageAction()
        {
            // Parameterless, so the string "GetCurrentMessageAction" is the only thing passed to
            // Invoke.
            return base.Invoke<Talrelia.Data.MessageAction>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public Talrelia.Data.MessageAction SaveMessageAction(Talrelia.Data.MessageAction messageAction)
        {
            // messageAction is forwarded without inspection, and the caller gets the MessageAction
            // returned by Invoke.
            return base.Invoke<Talrelia.Data.MessageAction>(System.Reflection.MethodBase.GetCurrentMethod().Name, messageAction);
        }

        public List<Talrelia.Data.Message> GetMessages(int sessionId)
        {
            // sessionId is the sole argument, and zero or negative values are not filtered.
            return base.Invoke<List<Talrelia.Data.Message>>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }

        public List<Talrelia.Data.Message> GetAllMessagesInFolder(int messageFolderId)
        {
            // messageFolderId is passed on unchanged after the name "GetAllMessagesInFolder".
            return base.Invoke<List<Talrelia.Data.Message>>(System.Reflection.MethodBase.GetCurrentMethod().Name, messageFolderId);
        }

        public void DeleteMessages(List<int> messageIds)
        {
            // Void, so the non-generic Invoke is used and no result is read, and the id list goes
            // as one argument.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, messageIds);
        }


        public List<Talrelia.Data.Message> SaveMessages(List<Talrelia.Data.Message> messages)
        {
            // The messages list is forwarded whole, and the returned list comes from Invoke.
            return base.Invoke<List<Talrelia.Data.Message>>(System.Reflection.MethodBase.GetCurrentMethod().Name, messages);
        }

        public Talrelia.Data.Message GetMessage(int messageId)
        {
            // For GetMessage(12), Invoke receives "GetMessage" and then 12.
            return base.Invoke<Talrelia.Data.Message>(System.Reflection.MethodBase.GetCurrentMethod().Name, messageId);
        }

        #endregion MessageAction Methods

        #region Audio Usage

        public Talrelia.Data.AudioUsage SaveAudioUsage(Talrelia.Data.AudioUsage audioUsage)
        {
            // audioUsage is not read here, and the AudioUsage that Invoke returns is handed back.
            return base.Invoke<Talrelia.Data.AudioUsage>(System.Reflection.MethodBase.GetCurrentMethod().Name, audioUsage);
        }


        public List<Talrelia.Data.AudioUsage> GetMicrophoneQueue(int actionId, int sessionId)
        {
            // Arguments go in declaration order, actionId first and then sessionId, so swapping
            // the parameters would swap what Invoke receives.
            return base.Invoke<List<Talrelia.Data.AudioUsage>>(System.Reflection.MethodBase.GetCurrentMethod().Name, actionId, sessionId);
        }

        public List<Talrelia.Data.AudioUsage> GetPreviousSpeakers(int actionId, int sessionId)
        {
            // Same argument order as GetMicrophoneQueue: actionId, then sessionId.
            return base.Invoke<List<Talrelia.Data.AudioUsage>>(System.Reflection.MethodBase.GetCurrentMethod().Name, actionId, sessionId);
        }

        #endregion Audio Usage

        #region Poll Methods

        public Talrelia.Data.Poll SavePoll(Talrelia.Data.Poll poll)
        {
            // The poll is forwarded as the only argument after "SavePoll".
            return base.Invoke<Talrelia.Data.Poll>(System.Reflection.MethodBase.GetCurrentMethod().Name, poll);
        }

        #endregion Poll Methods  
      
        #region DatabaseConnection

        public void SetConnectionString(string connectionString)
        {
            // The connection string is passed straight to the non-generic Invoke, and nothing is
            // stored or checked in this class.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, connectionString);
        }

        public string GetConnectionString()
        {
            // Returns the string from Invoke<string> as is, including null if that is what Invoke
            // yields.
            return base.Invoke<string>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        #endregion DatabaseConnection

        #region Database Compatibility

        public List<Talrelia.Data.DatabaseCompatibility> GetDatabaseCompatibility(string applicationName)
        {
            // applicationName is forwarded unchanged, and an empty or null name is not rejected
            // here.
            return base.Invoke<List<Talrelia.Data.DatabaseCompatibility>>(System.Reflection.MethodBase.GetCurrentMethod().Name, applicationName);
        }

        #endregion Database Compatibility

        #region Registration


        #region RegistrationAction

        public List<Talrelia.Data.RegistrationAction> GetRegistrationActions()
        {
            // Parameterless, and the list comes back typed as List<RegistrationAction>.
            return base.Invoke<List<Talrelia.Data.RegistrationAction>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public Talrelia.Data.RegistrationAction SaveRegistrationAction(Talrelia.Data.RegistrationAction registrationAction)
        {
            // registrationAction passes through, and the caller gets the instance Invoke returns.
            return base.Invoke<Talrelia.Data.RegistrationAction>(System.Reflection.MethodBase.GetCurrentMethod().Name, registrationAction);
        }

        #endregion RegistrationAction
        #region Person

        public List<Talrelia.Data.Person> GetPeople()
        {
            // Only the name "GetPeople" is sent, with no paging or filtering arguments.
            return base.Invoke<List<Talrelia.Data.Person>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public List<Talrelia.Data.Identity> GetIdentities()
        {
            // Like GetPeople, this passes no arguments, and T is List<Identity>.
            return base.Invoke<List<Talrelia.Data.Identity>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public Talrelia.Data.Person GetPerson(int personId)
        {
            // personId is the only argument after "GetPerson".
            return base.Invoke<Talrelia.Data.Person>(System.Reflection.MethodBase.GetCurrentMethod().Name, personId);
        }


        
        public List<Talrelia.Data.Person> SavePeople(List<Talrelia.Data.Person> people)
        {
            // The people list goes as one argument, and the returned list is typed as
            // List<Person>.
            return base.Invoke<List<Talrelia.Data.Person>>(System.Reflection.MethodBase.GetCurrentMethod().Name, people);
        }


        #endregion Person
        #region Identity

        public List<Talrelia.Data.Identity> BulkInsertIdentites(List<Talrelia.Data.Identity> identities)
        {
            // The name passed is exactly "BulkInsertIdentites", spelled as the method is declared.
            return base.Invoke<List<Talrelia.Data.Identity>>(System.Reflection.MethodBase.GetCurrentMethod().Name, identities);
        }

        public List<Talrelia.Data.Identity> SaveIdentites(List<Talrelia.Data.Identity> identities)
        {
            // The name passed is "SaveIdentites" as declared, and the identities list is forwarded
            // whole.
            return base.Invoke<List<Talrelia.Data.Identity>>(System.Reflection.MethodBase.GetCurrentMethod().Name, identities);
        }

        #endregion Identity
        #endregion Registration

        #region Fundraiser

        #region FundraiserAction
        public List<Talrelia.Data.FundraiserAction> GetFundraiserActions()
        {
            // Parameterless, and the result is typed as List<FundraiserAction>.
            return base.Invoke<List<Talrelia.Data.FundraiserAction>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        
        public Talrelia.Data.FundraiserAction SaveFundraiserAction(Talrelia.Data.FundraiserAction fundraiserAction)
        {
            // fundraiserAction is forwarded unchanged, and the FundraiserAction from Invoke is
            // returned.
            return base.Invoke<Talrelia.Data.FundraiserAction>(System.Reflection.MethodBase.GetCurrentMethod().Name, fundraiserAction);
        }
        #endregion FundraiserAction

        #region FundraiserItem

        public List<Talrelia.Data.FundraiserItem> GetItems(int actionId)
        {
            // actionId is the sole argument, and the items come back as List<FundraiserItem>.
            return base.Invoke<List<Talrelia.Data.FundraiserItem>>(System.Reflection.MethodBase.GetCurrentMethod().Name, actionId);
        }

        public List<Talrelia.Data.ItemPicture> GetItemPictures(int itemId)
        {
            // itemId is forwarded as is after "GetItemPictures".
            return base.Invoke<List<Talrelia.Data.ItemPicture>>(System.Reflection.MethodBase.GetCurrentMethod().Name, itemId);
        }

        public List<Talrelia.Data.FundraiserItem> SaveItems(List<Talrelia.Data.FundraiserItem> items)
        {
            // The items list is sent as a single argument, and the caller gets the list Invoke
            // yields.
            return base.Invoke<List<Talrelia.Data.FundraiserItem>>(System.Reflection.MethodBase.GetCurrentMethod().Name, items);
        }


        public Talrelia.Data.FundraiserItem GetItem(int itemId)
        {
            // For GetItem(3), Invoke receives "GetItem" and then 3.
            return base.Invoke<Talrelia.Data.FundraiserItem>(System.Reflection.MethodBase.GetCurrentMethod().Name, itemId);
        }

        public List<Talrelia.Data.ItemPicture> SaveItemPictures(List<Talrelia.Data.ItemPicture> itemPictures)
        {
            // itemPictures is forwarded whole, and the returned list comes from Invoke.
            return base.Invoke<List<Talrelia.Data.ItemPicture>>(System.Reflection.MethodBase.GetCurrentMethod().Name, itemPictures);
        }


        public void DeleteItemPictures(List<Talrelia.Data.ItemPicture> itemPictures)
        {
            // Void, so the non-generic Invoke is used, and the pictures are passed as whole
            // objects rather than as ids.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, itemPictures);
        }

        #endregion FundraiserItem

        #region Payment


        public List<Talrelia.Data.Payment> GetPayments(int sessionId)
        {
            // sessionId is passed without checks, and the result is typed as List<Payment>.
            return base.Invoke<List<Talrelia.Data.Payment>>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }

        public int GetMaxPaymentId()
        {
            // No arguments are passed, and the integer Invoke returns is handed back unchanged.
            return base.Invoke<int>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public List<Talrelia.Data.Payment> SavePayments(List<Talrelia.Data.Payment> payments)
        {
            // The payments list goes as a single argument after "SavePayments".
            return base.Invoke<List<Talrelia.Data.Payment>>(System.Reflection.MethodBase.GetCurrentMethod().Name, payments);
        }

        #endregion Payment
        #region Category

        public List<Talrelia.Data.Category> GetCategories()
        {
            // Parameterless, and the list returned is typed as List<Category>.
            return base.Invoke<List<Talrelia.Data.Category>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public List<Talrelia.Data.Category> SaveCategories(List<Talrelia.Data.Category> categories)
        {
            // categories is forwarded whole, and the caller receives the list from Invoke.
            return base.Invoke<List<Talrelia.Data.Category>>(System.Reflection.MethodBase.GetCurrentMethod().Name, categories);
        }

        public void DeleteCategories(List<int> categoryIds)
        {
            base.Invoke<List<int>>(System.Reflection.MethodBase.GetCurrentMethod().Name, categoryIds);
        }

        #region CategoryPicture
        public Talrelia.Data.Picture GetCategoryPicture(int categoryId)
        {
            // categoryId is the only argument, and the result is typed as Picture.
            return base.Invoke<Talrelia.Data.Picture>(System.Reflection.MethodBase.GetCurrentMethod().Name, categoryId);
        }

        public Talrelia.Data.Picture SaveCategoryPicture(Talrelia.Data.Picture picture, int categoryId)
        {
            // Order matters: the picture is passed first and categoryId second, matching the
            // parameter order.
            return base.Invoke<Talrelia.Data.Picture>(System.Reflection.MethodBase.GetCurrentMethod().Name, picture, categoryId);
        }

        public void DeleteCategoryPicture(int categoryId)
        {
            // Void, so the non-generic Invoke receives only the name and categoryId.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, categoryId);
        }

        #endregion CategoryPicture

        #endregion Category
        #region Watch List

        public List<Talrelia.Data.WatchListItem> GetWatchList(int sessionId)
        {
            // sessionId is forwarded unchanged after "GetWatchList".
            return base.Invoke<List<Talrelia.Data.WatchListItem>>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }

        public void SaveWatchListItems(List<Talrelia.Data.WatchListItem> watchList)
        {
            // The non-generic Invoke is used and no result is returned to the caller.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, watchList);
        }

        #endregion Watch List
        #endregion Fundraiser


        public int GetMaxIdentityId()
        {
            // Parameterless, and Invoke<int> supplies the value returned.
            return base.Invoke<int>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public int GetMaxPersonId()
        {
            // Same shape as GetMaxIdentityId, but the name passed is "GetMaxPersonId".
            return base.Invoke<int>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
        public List<Talrelia.Data.MessageAudienceDisplay> GetUnanimatedMessagesAudienceDisplayStatus(int sessionId)
        {
            // sessionId is the only argument, and the result is typed as
            // List<MessageAudienceDisplay>.
            return base.Invoke<List<Talrelia.Data.MessageAudienceDisplay>>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }

        public Talrelia.Data.MessageAudienceDisplay GetUnanimatedMessageAudienceDisplayStatus(int sessionId, int messageId)
        {
            // sessionId goes first and messageId second, following the parameter order.
            return base.Invoke<Talrelia.Data.MessageAudienceDisplay>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId, messageId);
        }

        public Talrelia.Data.MessageAudienceDisplayQueue GetAnimatedMessageAudienceDisplayQueue(int sessionId, int messageId)
        {
            // Same argument order as the unanimated variant, but T is MessageAudienceDisplayQueue.
            return base.Invoke<Talrelia.Data.MessageAudienceDisplayQueue>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId, messageId);
        }

        public void SaveUnanimatedMessagesAudienceDisplayStatus(List<Talrelia.Data.MessageAudienceDisplay> messageAudienceDisplayStatus)
        {
            // The status list is forwarded whole through the non-generic Invoke, with nothing
            // returned.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, messageAudienceDisplayStatus);
        }

        public List<Talrelia.Data.MessageAudienceDisplayQueue> GetAnimatedMessagesAudienceDisplayQueue(int sessionId)
        {
            // sessionId is forwarded, and the list is typed as List<MessageAudienceDisplayQueue>.
            return base.Invoke<List<Talrelia.Data.MessageAudienceDisplayQueue>>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }

        public void SaveAnimatedMessagesAudienceDisplayQueue(List<Talrelia.Data.MessageAudienceDisplayQueue> messageAudienceDisplayQueue)
        {
            // The queue list goes as a single argument, and no result is read.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, messageAudienceDisplayQueue);
        }
        

        public List<Talrelia.Data.Attendance> GetAttendance(int sessionId)
        {
            // sessionId is the sole argument after "GetAttendance".
            return base.Invoke<List<Talrelia.Data.Attendance>>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }


        public void OpenAttendance(int sessionId, List<uint> smartCardIds)
        {
            // sessionId goes first, then the whole list of unsigned card ids as one argument.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId, smartCardIds);
        }

        public void CloseAttendance(int sessionId, List<uint> smartCardIds)
        {
            // Uses the same argument order as OpenAttendance, differing only in the name passed.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId, smartCardIds);
        }

        public void CloseAllAttendanceForSession(int sessionId)
        {
            // Only sessionId follows the name, and no card ids are sent.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }
        #region Message Folder Methods

        public void SaveMessageFolders(List<Talrelia.Data.MessageFolder> messageFolders)
        {
            base.Invoke<List<Talrelia.Data.MessageFolder>>(System.Reflection.MethodBase.GetCurrentMethod().Name, messageFolders);
        }

        public void DeleteMessageFolder(int messageFolderId)
        {
            // messageFolderId is forwarded through the non-generic Invoke without checks.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, messageFolderId);
        }

        public List<Talrelia.Data.MessageFolder> GetMessageFolders()
        {
            // Parameterless, and the result is typed as List<MessageFolder>.
            return base.Invoke<List<Talrelia.Data.MessageFolder>>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public int GetMaxMessageFolderId()
        {
            // Returns the int from Invoke unchanged.
            return base.Invoke<int>(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        public bool IsMessageFolderEmpty(int messageFolderId)
        {
            // T is bool, so the answer comes straight from Invoke<bool>.
            return base.Invoke<bool>(System.Reflection.MethodBase.GetCurrentMethod().Name, messageFolderId);
        }

        #endregion Message Folder Methods

        public List<Talrelia.Data.VoteResponse> GetPersonVoteResponses(int sessionId)
        {
            // sessionId is forwarded unchanged, and the responses come back as List<VoteResponse>.
            return base.Invoke<List<Talrelia.Data.VoteResponse>>(System.Reflection.MethodBase.GetCurrentMethod().Name, sessionId);
        }

        public void MoveMessages(List<int> messageIds, int messageFolderId)
        {
            // The id list is passed first and the target folder id second, as declared.
            base.Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name, messageIds, messageFolderId);
        }

        public List<Talrelia.Data.Message> GetMessagesByMessageIds(List<int> messageIds)
        {
            // The whole id list goes as one argument, so an empty list is forwarded as it is.
            return base.Invoke<List<Talrelia.Data.Message>>(System.Reflection.MethodBase.GetCurrentMethod().Name, messageIds);
        }

        public List<Talrelia.Data.ResponseSummary> GetResponseSummariesForQuestion(int questionId, int? actionId)
        {
            // actionId may be null, and for GetResponseSummariesForQuestion(5, null) Invoke
            // receives 5 followed by that null.
            return base.Invoke<List<Talrelia.Data.ResponseSummary>>(System.Reflection.MethodBase.GetCurrentMethod().Name, questionId, actionId);
        }

        public List<Talrelia.Data.ValueBand> GetValueBandsForQuestion(int questionId)
        {
            // questionId is the only argument after "GetValueBandsForQuestion".
            return base.Invoke<List<Talrelia.Data.ValueBand>>(System.Reflection.MethodBase.GetCurrentMethod().Name, questionId);
        }

        public List<Talrelia.Data.ChoiceSet> GetChoiceSetsForQuestion(int questionId)
        {
            // questionId is forwarded unchanged, and the result is typed as List<ChoiceSet>.
            return base.Invoke<List<Talrelia.Data.ChoiceSet>>(System.Reflection.MethodBase.GetCurrentMethod().Name, questionId);
        }
    }
}
