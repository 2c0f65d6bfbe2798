// Stand-in: the DatabaseManager server (the meeting databases on the services' machine), held only as a contract and proxy.
// Its meetings are kept in memory; backups and uploads are temporary files on this machine, named by their file id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using Talrelia.Data;
using Talrelia.Services;

namespace TalreliaServicesStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DatabaseManagerStandIn : SubscriptionStandIn<IDatabaseManagerServiceEvents>, IDatabaseManagerSubscriptionStandIn
    {
        private const string BackupHeader = "Talrelia meeting backup: ";
        private const int ChunkSize = 64 * 1024;

        private readonly List<Database> _databases = new List<Database>();
        // the services that take part in opening and closing a meeting (those subscribed to DatabaseClosing), by session
        private readonly Dictionary<string, KeyValuePair<string, ICommunicationObject>> _services = new Dictionary<string, KeyValuePair<string, ICommunicationObject>>();
        private readonly HashSet<string> _awaited = new HashSet<string>();
        private readonly HashSet<string> _files = new HashSet<string>();
        // the backups started under the exclusive access held now, written and announced when the holder yields it
        private readonly List<Action> _backupsAwaitingYield = new List<Action>();
        private Database _currentDatabase;
        private Database _opening;
        private bool _closePending;
        private Guid? _exclusiveHolder;
        private int _lastHandle;

        public void Subscribe(DatabaseManagerServiceSubscriptionTopics topic, string subscriberName)
        {
            Subscribers.Subscribe(topic, subscriberName);
            if (topic == DatabaseManagerServiceSubscriptionTopics.DatabaseClosing)
            {
                _services[OperationContext.Current.SessionId] = new KeyValuePair<string, ICommunicationObject>(subscriberName,
                    (ICommunicationObject)OperationContext.Current.GetCallbackChannel<IDatabaseManagerServiceEvents>());
            }
        }

        public new void UnsubscribeFromAllTopics()
        {
            _services.Remove(OperationContext.Current.SessionId);
            base.UnsubscribeFromAllTopics();
        }

        public List<Database> GetDatabases() { return _databases; }

        public Database GetCurrentDatabase()
        {
            return _currentDatabase ?? new Database { DatabaseName = string.Empty, Accessibility = DatabaseAccessibility.DoesNotExist };
        }

        public Database GetDatabaseInfo(string databaseName)
        {
            return _databases.FirstOrDefault(d => d.DatabaseName == databaseName) ?? new Database { DatabaseName = databaseName, Accessibility = DatabaseAccessibility.DoesNotExist };
        }

        public Database RestoreDatabase(string databaseName, bool openNow, string fileId)
        {
            if (fileId != null)
            {
                // a backup file: the one the client uploaded (StartFileWrite) or copied to this machine
                string content = File.ReadAllText(fileId, Encoding.UTF8);
                File.Delete(fileId);
                _files.Remove(fileId);
                if (!content.StartsWith(BackupHeader))
                {
                    return new Database { DatabaseName = databaseName, Accessibility = DatabaseAccessibility.AccessibleFailed, AccessibilityErrorMessage = "The file is not a meeting backup" };
                }
            }
            _databases.RemoveAll(d => d.DatabaseName == databaseName);
            _databases.Add(new Database { DatabaseName = databaseName, ServerName = Environment.MachineName, Accessibility = DatabaseAccessibility.Ok, Version = new Version(ServicesInterfaceVersion.MajorVersion, 0) });
            return openNow ? OpenDatabase(databaseName) : GetDatabaseInfo(databaseName);
        }

        /// <summary>
        /// Announces DatabaseOpened; when every service has answered DatabaseOpenedActionsComplete the meeting is open
        /// and ServicesHaveOpenedMeetingSuccessfully is announced.
        /// </summary>
        public Database OpenDatabase(string connection)
        {
            Database database = GetDatabaseInfo(connection);
            if (database.Accessibility == DatabaseAccessibility.Ok)
            {
                database.Accessibility = DatabaseAccessibility.Initialising;
                _currentDatabase = _opening = database;
                Subscribers.Publish(DatabaseManagerServiceSubscriptionTopics.DatabaseOpened, c => c.DatabaseOpened(database));
                AwaitServices();
                CompleteWhenAllAnswered();
            }
            return database;
        }

        public void DatabaseOpenedActionsComplete(string subscriberName)
        {
            _awaited.Remove(subscriberName);
            CompleteWhenAllAnswered();
        }

        /// <summary>
        /// Announces DatabaseClosing; when every service has answered DatabaseClosingActionsComplete the meeting is
        /// closed and DatabaseClosed is announced.
        /// </summary>
        public void CloseDatabase()
        {
            Database closing = _currentDatabase;
            _opening = null;
            _closePending = true;
            if (closing != null)
            {
                Subscribers.Publish(DatabaseManagerServiceSubscriptionTopics.DatabaseClosing, c => c.DatabaseClosing(closing));
                AwaitServices();
            }
            else
            {
                _awaited.Clear();
            }
            CompleteWhenAllAnswered();
        }

        public void DatabaseClosingActionsComplete(string subscriberName)
        {
            _awaited.Remove(subscriberName);
            CompleteWhenAllAnswered();
        }

        /// <summary>Called after the announcement, which drops a subscriber that has gone.</summary>
        private void AwaitServices()
        {
            _awaited.Clear();
            foreach (KeyValuePair<string, ICommunicationObject> service in _services.Values.Where(s => s.Value.State == CommunicationState.Opened))
            {
                _awaited.Add(service.Key);
            }
        }

        private void CompleteWhenAllAnswered()
        {
            if (_awaited.Count > 0)
            {
                return;
            }
            if (_opening != null)
            {
                Database opened = _opening;
                _opening = null;
                opened.Accessibility = DatabaseAccessibility.Ok;
                Subscribers.Publish(DatabaseManagerServiceSubscriptionTopics.DatabaseOpened, c => c.ServicesHaveOpenedMeetingSuccessfully(opened));
            }
            else if (_closePending)
            {
                // also when nothing was open: the closer waits for DatabaseClosed
                _currentDatabase = null;
                _closePending = false;
                Subscribers.Publish(DatabaseManagerServiceSubscriptionTopics.DatabaseClosed, c => c.DatabaseClosed());
            }
        }

        /// <summary>Deletes the meetings that are not open; the caller hears the outcome under the handle returned.</summary>
        public int DeleteDatabases(List<string> databaseNames)
        {
            int handle = ++_lastHandle, deleted = 0;
            var errors = new List<string>();
            foreach (string name in databaseNames)
            {
                if (_currentDatabase != null && _currentDatabase.DatabaseName == name)
                {
                    errors.Add(name + " is open");
                }
                else if (_databases.RemoveAll(d => d.DatabaseName == name) == 0)
                {
                    errors.Add(name + " does not exist");
                }
                else
                {
                    deleted++;
                }
            }
            OperationContext.Current.GetCallbackChannel<IDatabaseManagerServiceEvents>().DatabaseDeleteCompleted(handle, deleted, errors.Count, errors);
            return handle;
        }

        /// <summary>
        /// Starts a backup of the open meeting while exclusive access is held; 0 when it cannot. The call returns the handle at
        /// once; the backup is written, and DatabaseBackupCompleted announced under the handle, in the background once the holder
        /// yields its exclusive access. The caller keeps the handle only once the call returns and yields only after that, so
        /// the announcement cannot reach it first (Mono raises no OperationCompleted that would mark the reply as sent).
        /// </summary>
        public int BackupDatabase()
        {
            if (_currentDatabase == null || _exclusiveHolder == null)
            {
                return 0;
            }
            int handle = ++_lastHandle;
            string meeting = _currentDatabase.DatabaseName;
            _backupsAwaitingYield.Add(() =>
            {
                string fileId = NewFile();
                File.WriteAllText(fileId, BackupHeader + meeting, Encoding.UTF8);
                Subscribers.Publish(DatabaseManagerServiceSubscriptionTopics.DatabaseBackupCompleted, c => c.DatabaseBackupCompleted(handle, true, null, fileId));
            });
            return handle;
        }

        public string StartFileWrite()
        {
            return NewFile();
        }

        public void WriteChunk(string fileId, byte[] chunk)
        {
            if (_files.Contains(fileId))
            {
                using (var file = new FileStream(fileId, FileMode.Append, FileAccess.Write))
                {
                    file.Write(chunk, 0, chunk.Length);
                }
            }
        }

        public byte[] ReadFileChunk(string fileId, long position)
        {
            if (!_files.Contains(fileId))
            {
                return new byte[0];
            }
            using (var file = File.OpenRead(fileId))
            {
                file.Position = Math.Min(position, file.Length);
                var chunk = new byte[Math.Min(ChunkSize, file.Length - file.Position)];
                file.Read(chunk, 0, chunk.Length);
                return chunk;
            }
        }

        public void FinishFileRead(string fileId)
        {
            if (_files.Remove(fileId))
            {
                File.Delete(fileId);
            }
        }

        private string NewFile()
        {
            string fileId = Path.GetTempFileName();
            _files.Add(fileId);
            return fileId;
        }

        public bool GetExclusiveAccess(Guid? g)
        {
            if (_exclusiveHolder != null && _exclusiveHolder != g)
            {
                return false;
            }
            _exclusiveHolder = g;
            return true;
        }

        public void YieldExclusiveAccess(Guid? g)
        {
            if (_exclusiveHolder == g)
            {
                _exclusiveHolder = null;
                Action[] backups = _backupsAwaitingYield.ToArray();
                _backupsAwaitingYield.Clear();
                Task.Run(() => Array.ForEach(backups, backup => backup()));
            }
        }

        /// <summary>Forgets the exclusive access, the backups started under it, and an open or close still waiting for the services.</summary>
        public void InitialiseState()
        {
            _exclusiveHolder = null;
            _backupsAwaitingYield.Clear();
            _awaited.Clear();
            CompleteWhenAllAnswered();
        }
    }
}
