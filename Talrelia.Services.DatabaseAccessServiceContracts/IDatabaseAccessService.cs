/*
 * Request/reply contract for reading and saving the meeting records: audio and vote actions,
 * sessions, agendas, questions and poll rounds, messages and their folders, people and identities,
 * fundraiser items, payments and categories, watch lists, audience display state and attendance.
 * No operation is one-way, so each call, void ones included, waits for the reply and receives
 * service faults. Arguments and results cross the channel serialized, so each result is a new copy
 * and the caller's arguments are not updated in place.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Request/reply access to the meeting database (the operations DatabaseAccessServiceProxy calls).
    /// </summary>
    [ServiceContract]
    public interface IDatabaseAccessService
    {
        /// <summary>
        /// Every operation name in this interface is unique, as WCF requires unless
        /// OperationContract.Name is set; an overload would also make Type.GetMethod by name, as
        /// OperationInvoker.Find uses, throw AmbiguousMatchException.
        /// </summary>
        [OperationContract]
        Talrelia.Data.AudioAction GetCurrentAudioAction();

        [OperationContract]
        List<Talrelia.Data.AudioAction> GetAudioActions();

        [OperationContract]
        Talrelia.Data.AudioAction GetMicrophoneQueueAudioAction();

        /// <summary>
        /// Audio usages, payments, messages, the watch list and attendance are each fetched with an
        /// int sessionId.
        /// </summary>
        [OperationContract]
        List<Talrelia.Data.AudioUsage> GetAudioUsages(int sessionId);

        /// <summary>
        /// The saved object comes back as the result; values the service sets reach the caller only
        /// through it, not through the argument.
        /// </summary>
        [OperationContract]
        Talrelia.Data.AudioAction SaveAudioAction(Talrelia.Data.AudioAction audioAction);

        [OperationContract]
        Talrelia.Data.VoteAction GetAction(int actionId);

        [OperationContract]
        List<Talrelia.Data.Agenda> GetAllAgendas();

        [OperationContract]
        List<Talrelia.Data.Session> GetAllSessions();

        [OperationContract]
        Talrelia.Data.Session GetSession(int sessionId);

        [OperationContract]
        Talrelia.Data.Session SaveSession(Talrelia.Data.Session session);

        /// <summary>
        /// SaveSessions sends a batch in one call and returns a list of the same kind, read like
        /// SaveSession's result.
        /// </summary>
        [OperationContract]
        List<Talrelia.Data.Session> SaveSessions(List<Talrelia.Data.Session> sessions);

        [OperationContract]
        Talrelia.Data.AudioOptionDefault GetAudioOptionDefault();

        [OperationContract]
        Talrelia.Data.VoteOptionDefault GetVoteOptionDefault();

        [OperationContract]
        Talrelia.Data.Question GetQuestion(int questionId);

        /// <summary>
        /// Finds a question by its Guid rather than by the int id GetQuestion takes.
        /// </summary>
        [OperationContract]
        Talrelia.Data.Question GetQuestionByGuid(Guid questionGuid);

        /// <summary>
        /// Returns an int rather than the saved Question, so unlike SaveAgenda or SaveSession the
        /// caller gets no updated copy of the object back.
        /// </summary>
        [OperationContract]
        int SaveQuestion(Talrelia.Data.Question question);

        [OperationContract]
        Talrelia.Data.PollRound GetPollRound(int pollRoundId);

        /// <summary>
        /// Same form as SaveQuestion: an int comes back, not the PollRound.
        /// </summary>
        [OperationContract]
        int SavePollRound(Talrelia.Data.PollRound pollRound);

        [OperationContract]
        int GetMaxPollRound();

        [OperationContract]
        Talrelia.Data.Agenda SaveAgenda(Talrelia.Data.Agenda agenda);

        [OperationContract]
        Talrelia.Data.VoteAction GetCurrentVoteAction();

        [OperationContract]
        Talrelia.Data.VoteAction SaveVoteAction(Talrelia.Data.VoteAction voteAction);

        [OperationContract]
        List<Talrelia.Data.VoteResponse> SaveVoteResponses(List<Talrelia.Data.VoteResponse> responses);

        [OperationContract]
        List<Talrelia.Data.ResponseSummary> SaveResponseSummaries(List<Talrelia.Data.ResponseSummary> responseSummaries);

        [OperationContract]
        Talrelia.Data.MessageAction GetCurrentMessageAction();

        [OperationContract]
        Talrelia.Data.MessageAction SaveMessageAction(Talrelia.Data.MessageAction messageAction);

        [OperationContract]
        List<Talrelia.Data.Message> GetMessages(int sessionId);

        [OperationContract]
        List<Talrelia.Data.Message> GetAllMessagesInFolder(int messageFolderId);

        /// <summary>
        /// Takes only ids, while DeleteItemPictures sends the whole ItemPicture objects across the
        /// channel.
        /// </summary>
        [OperationContract]
        void DeleteMessages(List<int> messageIds);

        [OperationContract]
        List<Talrelia.Data.Message> SaveMessages(List<Talrelia.Data.Message> messages);

        [OperationContract]
        Talrelia.Data.Message GetMessage(int messageId);

        [OperationContract]
        Talrelia.Data.AudioUsage SaveAudioUsage(Talrelia.Data.AudioUsage audioUsage);

        /// <summary>
        /// Both take an action id and then a session id; swapping them still compiles, as both are
        /// int.
        /// </summary>
        [OperationContract]
        List<Talrelia.Data.AudioUsage> GetMicrophoneQueue(int actionId, int sessionId);

        [OperationContract]
        List<Talrelia.Data.AudioUsage> GetPreviousSpeakers(int actionId, int sessionId);

        [OperationContract]
        Talrelia.Data.Poll SavePoll(Talrelia.Data.Poll poll);

        [OperationContract]
        void SetConnectionString(string connectionString);

        [OperationContract]
        string GetConnectionString();

        [OperationContract]
        List<Talrelia.Data.DatabaseCompatibility> GetDatabaseCompatibility(string applicationName);

        [OperationContract]
        List<Talrelia.Data.RegistrationAction> GetRegistrationActions();

        [OperationContract]
        Talrelia.Data.RegistrationAction SaveRegistrationAction(Talrelia.Data.RegistrationAction registrationAction);

        [OperationContract]
        List<Talrelia.Data.Person> GetPeople();

        [OperationContract]
        List<Talrelia.Data.Identity> GetIdentities();

        [OperationContract]
        Talrelia.Data.Person GetPerson(int personId);

        [OperationContract]
        List<Talrelia.Data.Person> SavePeople(List<Talrelia.Data.Person> people);

        /// <summary>
        /// Both identity operations take and return a list; BulkInsertIdentites and SaveIdentites
        /// are separate operations with the same signature.
        /// </summary>
        [OperationContract]
        List<Talrelia.Data.Identity> BulkInsertIdentites(List<Talrelia.Data.Identity> identities);

        [OperationContract]
        List<Talrelia.Data.Identity> SaveIdentites(List<Talrelia.Data.Identity> identities);

        [OperationContract]
        List<Talrelia.Data.FundraiserAction> GetFundraiserActions();

        [OperationContract]
        Talrelia.Data.FundraiserAction SaveFundraiserAction(Talrelia.Data.FundraiserAction fundraiserAction);

        [OperationContract]
        List<Talrelia.Data.FundraiserItem> GetItems(int actionId);

        [OperationContract]
        List<Talrelia.Data.ItemPicture> GetItemPictures(int itemId);

        [OperationContract]
        List<Talrelia.Data.FundraiserItem> SaveItems(List<Talrelia.Data.FundraiserItem> items);

        [OperationContract]
        Talrelia.Data.FundraiserItem GetItem(int itemId);

        [OperationContract]
        List<Talrelia.Data.ItemPicture> SaveItemPictures(List<Talrelia.Data.ItemPicture> itemPictures);

        [OperationContract]
        void DeleteItemPictures(List<Talrelia.Data.ItemPicture> itemPictures);

        [OperationContract]
        List<Talrelia.Data.Payment> GetPayments(int sessionId);

        [OperationContract]
        int GetMaxPaymentId();

        [OperationContract]
        List<Talrelia.Data.Payment> SavePayments(List<Talrelia.Data.Payment> payments);

        [OperationContract]
        List<Talrelia.Data.Category> GetCategories();

        [OperationContract]
        List<Talrelia.Data.Category> SaveCategories(List<Talrelia.Data.Category> categories);

        [OperationContract]
        void DeleteCategories(List<int> categoryIds);

        [OperationContract]
        Talrelia.Data.Picture GetCategoryPicture(int categoryId);

        /// <summary>
        /// The category is named by the separate categoryId argument.
        /// </summary>
        [OperationContract]
        Talrelia.Data.Picture SaveCategoryPicture(Talrelia.Data.Picture picture, int categoryId);

        [OperationContract]
        void DeleteCategoryPicture(int categoryId);

        [OperationContract]
        List<Talrelia.Data.WatchListItem> GetWatchList(int sessionId);

        /// <summary>
        /// Void, unlike most list saves here, so nothing comes back for the caller to read; the
        /// same holds for the audience display and message folder saves.
        /// </summary>
        [OperationContract]
        void SaveWatchListItems(List<Talrelia.Data.WatchListItem> watchList);

        [OperationContract]
        int GetMaxIdentityId();

        [OperationContract]
        int GetMaxPersonId();

        [OperationContract]
        List<Talrelia.Data.MessageAudienceDisplay> GetUnanimatedMessagesAudienceDisplayStatus(int sessionId);

        /// <summary>
        /// A single status is found by the pair of session and message ids; the plural form takes
        /// only the session id.
        /// </summary>
        [OperationContract]
        Talrelia.Data.MessageAudienceDisplay GetUnanimatedMessageAudienceDisplayStatus(int sessionId, int messageId);

        /// <summary>
        /// The animated form returns a queue entry where the unanimated one returns a status, for
        /// the same session and message pair.
        /// </summary>
        [OperationContract]
        Talrelia.Data.MessageAudienceDisplayQueue GetAnimatedMessageAudienceDisplayQueue(int sessionId, int messageId);

        [OperationContract]
        void SaveUnanimatedMessagesAudienceDisplayStatus(List<Talrelia.Data.MessageAudienceDisplay> messageAudienceDisplayStatus);

        [OperationContract]
        List<Talrelia.Data.MessageAudienceDisplayQueue> GetAnimatedMessagesAudienceDisplayQueue(int sessionId);

        [OperationContract]
        void SaveAnimatedMessagesAudienceDisplayQueue(List<Talrelia.Data.MessageAudienceDisplayQueue> messageAudienceDisplayQueue);

        /// <summary>
        /// Same signature as IAttendanceService.GetAttendance.
        /// </summary>
        [OperationContract]
        List<Talrelia.Data.Attendance> GetAttendance(int sessionId);

        /// <summary>
        /// OpenAttendance and CloseAttendance both take a session id and a batch of smart card ids
        /// as List&lt;uint&gt;, the type the attendance events carry.
        /// </summary>
        [OperationContract]
        void OpenAttendance(int sessionId, List<uint> smartCardIds);

        [OperationContract]
        void CloseAttendance(int sessionId, List<uint> smartCardIds);

        /// <summary>
        /// Takes only the session, with no card list.
        /// </summary>
        [OperationContract]
        void CloseAllAttendanceForSession(int sessionId);

        [OperationContract]
        void SaveMessageFolders(List<Talrelia.Data.MessageFolder> messageFolders);

        [OperationContract]
        void DeleteMessageFolder(int messageFolderId);

        [OperationContract]
        List<Talrelia.Data.MessageFolder> GetMessageFolders();

        [OperationContract]
        int GetMaxMessageFolderId();

        [OperationContract]
        bool IsMessageFolderEmpty(int messageFolderId);

        [OperationContract]
        List<Talrelia.Data.VoteResponse> GetPersonVoteResponses(int sessionId);

        /// <summary>
        /// Takes the message ids and the folder id in one call.
        /// </summary>
        [OperationContract]
        void MoveMessages(List<int> messageIds, int messageFolderId);

        [OperationContract]
        List<Talrelia.Data.Message> GetMessagesByMessageIds(List<int> messageIds);

        /// <summary>
        /// actionId is nullable, so callers may send null; the serializer carries it as nil.
        /// </summary>
        [OperationContract]
        List<Talrelia.Data.ResponseSummary> GetResponseSummariesForQuestion(int questionId, int? actionId);

        [OperationContract]
        List<Talrelia.Data.ValueBand> GetValueBandsForQuestion(int questionId);

        [OperationContract]
        List<Talrelia.Data.ChoiceSet> GetChoiceSetsForQuestion(int questionId);
    }
}
