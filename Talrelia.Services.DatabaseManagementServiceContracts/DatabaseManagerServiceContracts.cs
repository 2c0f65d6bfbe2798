/*
 * Declares the WCF contracts for database management: the request operations, the one-way callback
 * events, and a subscription contract that joins them. IDatabaseManagerSubscriptionService
 * combines the operations with ISubscriptionService and IServiceStatus and names
 * IDatabaseManagerServiceEvents as its callback contract, so a duplex client receives the events
 * on the same channel it calls through. Subscribe is one-way and takes a topic from
 * DatabaseManagerServiceSubscriptionTopics plus a subscriber name.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract]
    public interface IDatabaseManagerService
    {
        [OperationContract]
        List<Database> GetDatabases();

        [OperationContract]
        Database RestoreDatabase(string databaseName, bool openNow, string fileId);

        [OperationContract]
        Database OpenDatabase(string connection);

        [OperationContract]
        void CloseDatabase();

        [OperationContract]
        Database GetCurrentDatabase();

        [OperationContract]
        int DeleteDatabases(List<string> databaseNames);

        [OperationContract]
        void DatabaseClosingActionsComplete(string subscriberName);

        [OperationContract]
        void DatabaseOpenedActionsComplete(string subscriberName);

        [OperationContract]
        Database GetDatabaseInfo(string databaseName);

        [OperationContract]
        int BackupDatabase();

        /// <summary>
        /// File transfer goes in chunks keyed by a string file id; RestoreDatabase takes the same
        /// kind of id and DatabaseBackupCompleted reports one.
        /// </summary>
        [OperationContract]
        string StartFileWrite();

        [OperationContract]
        void WriteChunk(string fileId, byte[] chunk);

        /// <summary>
        /// The caller passes the byte position it has reached; the contract leaves the chunk length
        /// to the service.
        /// </summary>
        [OperationContract]
        byte[] ReadFileChunk(string fileId, long position);

        [OperationContract]
        void FinishFileRead(string fileId);

        /// <summary>
        /// The Guid is nullable, so callers may pass null; YieldExclusiveAccess takes the same kind
        /// of value.
        /// </summary>
        [OperationContract]
        bool GetExclusiveAccess(Guid? g);

        [OperationContract]
        void YieldExclusiveAccess(Guid? g);

        [OperationContract]
        void InitialiseState();
    }

    [ServiceContract]
    public interface IDatabaseManagerServiceEvents : IServiceStatusEvents
    {
        /// <summary>
        /// Events are one-way, so the service does not wait for a subscriber to handle them and
        /// gets nothing back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DatabaseClosing(Database database);

        [OperationContract(IsOneWay = true)]
        void DatabaseInaccessible(Database database);

        [OperationContract(IsOneWay = true)]
        void DatabaseOpened(Database database);

        [OperationContract(IsOneWay = true)]
        void ServicesHaveOpenedMeetingSuccessfully(Database database);

        [OperationContract(IsOneWay = true)]
        void DatabaseClosed();

        /// <summary>
        /// The int handle lets a subscriber match this event to an earlier call; DeleteDatabases
        /// and BackupDatabase both return an int.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DatabaseDeleteCompleted(int handle, int numDeleted, int numFailed, List<string> errorMessages);

        [OperationContract(IsOneWay = true)]
        void DatabaseBackupCompleted(int handle, bool succeeded, string errorMessage, string fileId);
    }

    [ServiceContract(CallbackContract = typeof(IDatabaseManagerServiceEvents))]
    public interface IDatabaseManagerSubscriptionService : IDatabaseManagerService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(DatabaseManagerServiceSubscriptionTopics topic, string subscriberName);
    }

    /// <summary>
    /// Not every event has a topic of the same name: ServicesHaveOpenedMeetingSuccessfully and
    /// DatabaseDeleteCompleted have none here.
    /// </summary>
    public enum DatabaseManagerServiceSubscriptionTopics
    {
        DatabaseClosing,
        DatabaseOpened,
        DatabaseClosed,
        DatabaseInaccessible,
        DatabaseBackupCompleted
    }
}
