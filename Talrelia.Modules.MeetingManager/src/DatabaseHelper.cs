/*
 * Carries out open, create, restore-from-backup and delete of meeting databases against a host's
 * database manager service, for the manager view model. Setting ServerName must come first: it
 * resets all state, builds a new proxy, checks that the service is ready and at the right version,
 * and subscribes to its topics. DatabaseName then looks up the target database, and Open, Restore
 * or Delete do the work while holding the helper's lock. Service callbacks arrive through the two
 * events interfaces. The completion handlers run on worker tasks: they update the parent's panels
 * and drop the proxy. An AutoResetEvent pairs each CloseDatabase request with its DatabaseClosed
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Talrelia.CALExtensions;
using Talrelia.Data;
using Talrelia.Diagnostics;
using Talrelia.LiveDatabaseBackup.Plugin;
using Talrelia.LiveDatabaseBackup.ServiceContract;
using Talrelia.Modules.DatabaseManagerServiceProxyModule;
using Talrelia.Modules.Properties;
using Talrelia.MVVM;
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Unity;

namespace Talrelia.Modules
{
    /// <summary>
    /// Each operation needs the proxy built by the ServerName setter. CleanUpProxy sets the proxy
    /// to null when an operation ends or fails, so ServerName must be set again before the next
    /// operation.
    /// </summary>
    public class DatabaseHelper : IDisposable, IDatabaseManagerServiceEvents,IServiceStatusEvents
    {
        #region Enums

        /// <summary>
        /// Picks the loading message and the final service call in DoAction. Restore covers both a
        /// blank new database (no backup path) and a restore from a backup file.
        /// </summary>
        private enum DatabaseAction
        {
            None,
            Open,
            Restore
        }

        #endregion

        #region Fields

        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Null before the first ServerName set and after every CleanUpProxy. Locked callers read
        /// it while holding lock(this).
        /// </summary>
        private DatabaseManagerServiceProxy _proxy;
        private Database _database;
        /// <summary>
        /// The prefixed, trimmed name produced by the DatabaseName setter; Open and Restore both
        /// use it.
        /// </summary>
        private string _newDatabaseName;
        private IMeetingManagerViewModel _parent;
        private Dispatcher _dispatcher;
        /// <summary>
        /// Null asks Restore to create a blank database; a path asks it to restore from that backup
        /// file.
        /// </summary>
        private String _databaseBackupFilePath;
        /// <summary>
        /// Signalled by the DatabaseClosed callback, or set directly when no database is open.
        /// WaitOne consumes the signal and resets it automatically, so each wait needs a new Set.
        /// </summary>
        readonly AutoResetEvent _databaseClosed = new AutoResetEvent(false);
        private IMeetingMessageViewModel _meetingMessageVM;
        /// <summary>
        /// Set only after the user confirms deleting the open database. DatabaseDeleteCompleted
        /// reads it to decide whether the wizard restarts from the beginning.
        /// </summary>
        private bool _deletingCurrentDB;

        private String _serverName;

        #endregion

        #region Constructor

        /// <summary>
        /// No proxy is created here; the first ServerName set does that.
        /// </summary>
        public DatabaseHelper(MeetingManagerViewModel parent, IUnityContainer container, Dispatcher dispatcher)
        {
            _parent = parent;
            _dispatcher = dispatcher;
            _eventAggregator = container.Resolve<IEventAggregator>();
            _meetingMessageVM = container.Resolve<IMeetingMessageViewModel>();
        }

        #endregion

        public String ServerName
        {
            set
            {
                // Uses the same monitor as Open, Restore, Delete and CleanUpProxy, so the proxy
                // cannot be replaced in the middle of an operation. Monitors are reentrant, so the
                // nested lock in CleanUpProxy does not block.
                lock (this)
                {
                    _database = null;
                    _newDatabaseName = null;
                    _databaseBackupFilePath = null;
                    // Clears any stale close signal, so a later WaitOne waits for a close that
                    // really belongs to the new host.
                    _databaseClosed.Reset();
                    _deletingCurrentDB = false;
                    _serverName = value;

                    // Releases the previous proxy, its exclusive access and its subscriptions
                    // before a new one is built. This also hides the loading panel.
                    CleanUpProxy();
                    _proxy = new DatabaseManagerServiceProxy(this, "DatabaseManagerServiceClient", "net.tcp://" + _serverName);
                    _proxy.RetryOpen = false;

                    var serviceStatus = _proxy.GetServiceInitialisationStatus();

                    // Either exception reaches the caller before any topic is subscribed, so no
                    // callbacks arrive from this proxy.
                    if (serviceStatus != ServiceInitialisationStatus.Ready)
                    {
                        throw new Exception(Resources.ServiceNotReady);
                    }

                    var version = _proxy.GetServiceVersion();
                    if (version.Major != 3)
                    {
                        throw new Exception(Resources.ServiceWrongVersion);
                    }

                    // These subscriptions are what route service callbacks, such as
                    // DatabaseClosed, to this object.
                    _proxy.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseClosed, "DatabaseHelper");
                    _proxy.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseOpened, "DatabaseHelper");
                    _proxy.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseInaccessible, "DatabaseHelper");
                    _proxy.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseBackupCompleted, "DatabaseHelper");
                }
            }
            
        }

        public String DatabaseName
        {
            set
            {
                lock (this)
                {
                    // A null or empty value leaves the earlier name and database info unchanged.
                    if (!String.IsNullOrEmpty(value))
                    {
                        // The prefix check is case-sensitive. For example, "  Sales " trims to
                        // "Sales" and gains the prefix, while a name that already starts with the
                        // exact prefix is kept as it is. Whitespace-only input trims to "" and
                        // becomes the bare prefix.
                        _newDatabaseName = value.Trim();
                        if (!_newDatabaseName.StartsWith("Talrelia_"))
                        {
                            _newDatabaseName = "Talrelia_" + _newDatabaseName;
                        }

                        Log.Verbose("DatabaseHelper: opening " + _newDatabaseName);

                        // The looked-up info becomes what Database and GetDatabaseAccessibility
                        // return.
                        _database = !String.IsNullOrEmpty(_newDatabaseName) ? _proxy.GetDatabaseInfo(_newDatabaseName) : null;
                    }

                }
            }
        }

        public Database Database
        {
            get
            {
                return _database;
            }
        }

        public DatabaseAccessibility? GetDatabaseAccessibility()
        {
            // Null when no database has been looked up since the last ServerName set.
            return _database != null ? _database.Accessibility : default(DatabaseAccessibility?);
        }

        #region Open

        /// <summary>
        /// Runs synchronously: it returns only after the close wait and the open request in
        /// DoAction finish. ServerName and DatabaseName must be set first.
        /// </summary>
        public void Open()
        {
            // If I don't lock the parent then when I ask the user for
            // confirmation the automatic restart of proxy modules can
            // be invoked before the resolution.
            lock (this)
            {
                DoAction(DatabaseAction.Open);
            }
        }


        #endregion

        #region Restore

        /// <summary>
        /// Leaving the argument null creates a blank database. The path is stored under the lock so
        /// DoAction reads the value set by this call.
        /// </summary>
        public void Restore(String backupFileName = null)
        {
            // If I don't lock the parent then when I ask the user for
            // confirmation the automatic restart of proxy modules can
            // be invoked before the resolution.
            lock (this)
            {
                _databaseBackupFilePath = backupFileName;
                DoAction(DatabaseAction.Restore);
            }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Gets exclusive access first. If the open database is in the list, it asks the user to
        /// confirm and closes that database before sending the delete request. The outcome arrives
        /// later through DatabaseDeleteCompleted, so the proxy stays alive until then.
        /// </summary>
        public void Delete(List<MeetingInfo> databasesToDelete)
        {
            lock (this)
            {
                if (!_proxy.GetExclusiveAccess(null))
                {
                    Talrelia.Diagnostics.Log.Error("ERROR: Could not delete databases because the service is busy.");
                    CleanUpProxy();

                    _parent.HideLoadingPanel();
                    _parent.ShowMessagePanel(Resources.ActionFailed, Resources.ServiceBusy, MeetingMessageViewModel.MeetingMessageMode.OK);
                    return;
                }

                // Determine if the current db is amongst those to be deleted.  If so we must
                // close it beforehand and repopulate the whole GUI after the change.
                _deletingCurrentDB = false;
                // With no open database the name compared is "", so only an entry with an empty
                // name would match.
                var currentDBName = _parent.Database == null ? "" : _parent.Database.DatabaseName;
                // Find returns the first matching entry, so at most one confirmation is asked for.
                var databaseInfo = databasesToDelete.Find(e => e.Database.DatabaseName == currentDBName);
                if (databaseInfo != null)
                {
                    // The panel's return value is the user's answer. Choosing No drops the proxy,
                    // which yields exclusive access, and deletes nothing.
                    if (_parent.ShowMessagePanel(Resources.DeleteMeeting, string.Format(Resources.AreYouSureDeleteCurrentMeeting, databaseInfo.DatabaseName), MeetingMessageViewModel.MeetingMessageMode.YesNo))
                    {
                        _deletingCurrentDB = true;
                    }
                    else
                    {
                        CleanUpProxy();
                        return;
                    }
                }

                _parent.ShowLoadingPanel(Resources.DeletingDatabases, "");

                if (_deletingCurrentDB)
                {
                    _parent.SetLoadingPanelSubMessage(Resources.ClosingOldMeeting);
                    Log.Verbose("DatabaseHelper: closing db");
                    _proxy.CloseDatabase();
                    // Blocks, still holding lock(this), until the DatabaseClosed callback signals.
                    // That callback takes no lock, so it can still release this wait.
                    _databaseClosed.WaitOne();
                    Log.Verbose("DatabaseHelper: Databse closed");
                }

                // Only the database names are sent to the service.
                _proxy.DeleteDatabases(databasesToDelete.ConvertAll(e => e.Database.DatabaseName));
            }
        }

        #endregion

        public void Abort()
        {
            // Drops the proxy, giving up exclusive access and subscriptions; ServerName must be
            // set again before further use.
            CleanUpProxy();
        }

        #region Service Events

        public void DatabaseClosed()
        {
            // Takes no lock on purpose, so it can release a thread that waits in Delete or
            // DoAction while holding the lock.
            _databaseClosed.Set();
        }

        public void DatabaseClosing(Database database)
        {
        }

        public void DatabaseInaccessible(Database database)
        {
            // Work moves to a task so the callback thread returns at once. Panels are updated
            // first, and the proxy is released last.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _parent.HideLoadingPanel();
                    _parent.DisplayWizardFromStart(false);

                    // A MeetingInfo is built only to produce the error text for this database and
                    // host.
                    var meetingInfo = new MeetingInfo(_eventAggregator) { Database = database, MeetingHost = _serverName };
                    _parent.ShowMessagePanel(Resources.ActionFailed, meetingInfo.GetErrorString(), MeetingMessageViewModel.MeetingMessageMode.OK);

                    CleanUpProxy();
                }
                catch (Exception e)
                {
                    Log.Error("Exception in DatabaseInaccessible : " + e);
                }
            });
        }

        public void DatabaseOpened(Database database)
        {
        }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
        }

        public void ServicesHaveOpenedMeetingSuccessfully(Database database)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Reconnects the UIs and proxy modules to this host before the panels are
                    // hidden. Releasing the proxy afterwards ends this operation's exclusive
                    // access.
                    ConnectUIsAndProxyModules(_serverName);

                    _parent.HideLoadingPanel();
                    _parent.HideWizard();

                    CleanUpProxy();
                }
                catch (Exception e)
                {
                    Log.Error("Exception in ServicesHaveOpenedMeetingSuccessfully : " + e);
                }
            });

        }

        public void DatabaseDeleteCompleted(int handle, int numDeleted, int numFailed, List<string> errorMessages)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The lock keeps this handler from overlapping another operation on the
                    // helper. The dispatcher call below runs on the UI thread after the lock is
                    // released.
                    bool deletingCurrentDB;
                    lock (this)
                    {
                        Log.Verbose("DatabaseDeleteCompleted");
                        _parent.HideLoadingPanel();
                        _parent.HideWizard();
                        CleanUpProxy();
                        deletingCurrentDB = _deletingCurrentDB;
                    }
                    _dispatcher.Invoke(new Action(() =>
                    {
                        // CleanUpProxy does not reset this flag, so the copy holds the value
                        // set by Delete.
                        if (deletingCurrentDB)
                        {
                            _parent.DisplayWizardFromStart(false);
                        }

                        String message = String.Empty;
                        // Examples: 1 deleted and 0 failed gives the single message; 3 deleted
                        // and 0 failed formats AllDatabasesDeleted with 3; 2 deleted and 1
                        // failed joins the error messages with newlines into the third
                        // message.
                        if (numFailed == 0)
                        {
                            if (numDeleted == 1)
                            {
                                message = Resources.OneDatabaseDeleted;
                            }
                            else
                            {
                                message = String.Format(Resources.AllDatabasesDeleted, numDeleted);
                            }
                        }
                        else
                        {
                            string allErrors = String.Join("\n", errorMessages);
                            message = String.Format(Resources.SomeDatabasesFailedToDelete, numDeleted, numFailed, allErrors);
                        }

                        _parent.ShowMessagePanel(Resources.DeleteMeeting, message, MeetingMessageViewModel.MeetingMessageMode.OK);
                    }), null);
                }
                catch (Exception e)
                {
                    Log.Error("Exception in DatabaseDeleteCompleted : " + e);
                }
            });
        }

        public void DatabaseBackupCompleted(int handle, bool succeeded, string errorMessage, String fileId)
        {
            // A backup completion only ends the operation by releasing the proxy.
            CleanUpProxy();
        }

        #endregion


        /// <summary>
        /// Called with lock(this) held by Open or Restore. The order is: get exclusive access, note
        /// the current database, disconnect the UIs, close and wait, then open or restore. Any
        /// exception cleans up and brings the wizard back with the error text.
        /// </summary>
        private void DoAction(DatabaseAction action)
        {
            try
            {
                var message = String.Empty;
                switch (action)
                {
                    case DatabaseAction.Open:
                        message = Resources.OpeningMeeting;
                        break;
                    case DatabaseAction.Restore:
                        // An empty or null backup path counts as creating a new meeting for the
                        // loading message.
                        if (String.IsNullOrEmpty(_databaseBackupFilePath))
                        {
                            message = Resources.CreatingMeeting;
                        }
                        else
                        {
                            message = Resources.RestoringMeeting;
                        }
                        break;
                }
                // Shown before exclusive access is requested, so the busy path has to hide it
                // again.
                _parent.ShowLoadingPanel(message, Resources.ConnectingToHostSubText);
                lock (_parent)
                {
                    // Lock the database manager exclusively
                    if (!_proxy.GetExclusiveAccess(null))
                    {
                        Talrelia.Diagnostics.Log.Error("ERROR: Could not complete action because the service is busy.");
                        CleanUpProxy();
                        // Remove the loading panel and show a the error dialog
                        _parent.HideLoadingPanel();
                        _parent.ShowMessagePanel(Resources.ActionFailed, Resources.ServiceBusy, MeetingMessageViewModel.MeetingMessageMode.OK);
                        return;
                    }

                    // Get the currently open database
                    var currentDatabase = _proxy.GetCurrentDatabase();
                    Log.Verbose("DatabaseHelper: current db is " + (currentDatabase == null ? "<null>" : currentDatabase.DatabaseName));

                    // Dispose all connections and unsubscribe the proxies
                    DisconnectUIsAndProxyModules();

                    // If the database is already open then close it down first.
                    if (currentDatabase != null)
                    {
                        _parent.SetLoadingPanelSubMessage(Resources.ClosingOldMeeting);
                        Log.Verbose("DatabaseHelper: closing db");
                        _proxy.CloseDatabase();
                    }
                    else
                    {
                        // With nothing open there is no DatabaseClosed callback to wait for, so
                        // the signal is set here and the WaitOne below returns at once.
                        _databaseClosed.Set();
                    }
                    _databaseClosed.WaitOne();

                    Log.Verbose("DatabaseHelper: Databse closed");

                    // Now do the actual open or restore
                    Database database = null;
                    switch (action)
                    {
                        case DatabaseAction.Open:
                            Log.Verbose("DatabaseHelper: opening database " + _newDatabaseName);
                            _parent.SetLoadingPanelSubMessage(Resources.LoadingMeetingData);
                            // The returned database isn't checked in this case, and the proxy and
                            // loading panel stay in place when DoAction returns.
                            database = _proxy.OpenDatabase(_newDatabaseName);
                            break;
                        case DatabaseAction.Restore:
                            Log.Verbose("DatabaseHelper: restoring database " + _newDatabaseName);
                            String fileId = null;
                            if (_databaseBackupFilePath != null)
                            {
                                // For a local host the service reads the file from disk, so fileId
                                // becomes a local temp path instead of an upload handle.
                                if (_parent.IsLocalMachine(_serverName))
                                {
                                    // GetTempFileName creates an empty file, which the copy then
                                    // overwrites.
                                    fileId = Path.GetTempFileName();
                                    File.Copy(_databaseBackupFilePath, fileId, true);

                                    // The setting of ACL is to allow the root to access to the  
                                    //  backup file that is created using the file dialog  
                                    FileSecurity fileSecurity = File.GetAccessControl(fileId);
                                    // Everyone is given Read and Delete on the temp copy, without
                                    // inheritance.
                                    var everyone = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                                    fileSecurity.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.Read | FileSystemRights.Delete, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
                                    File.SetAccessControl(fileId, fileSecurity);
                                }
                                else
                                {
                                    _parent.SetLoadingPanelSubMessage(Resources.TransferringFile);
                                    // For a remote host the file is uploaded, and fileId is the
                                    // handle returned by StartFileWrite.
                                    fileId = _proxy.StartFileWrite();
                                    using (var fs = File.OpenRead(_databaseBackupFilePath))
                                    {
                                        var br = new BinaryReader(fs);
                                        while (true)
                                        {
                                            // For example, a 10,000-byte file is sent as chunks of
                                            // 4000, 4000 and 2000 bytes; the next read returns
                                            // zero bytes and ends the loop.
                                            byte[] chunk = br.ReadBytes(4000);
                                            if (chunk.Length == 0)
                                            {
                                                break;
                                            }
                                            _proxy.WriteChunk(fileId, chunk);
                                        }
                                    }
                                }
                            }
                            // Now restore the database  
                            if (_databaseBackupFilePath == null)
                            {
                                _parent.SetLoadingPanelSubMessage(Resources.GeneratingBlankDB);
                            }
                            else
                            {
                                _parent.SetLoadingPanelSubMessage(Resources.RestoringMeetingSubText);
                            }

                            // With no backup path, fileId is still null and the service is asked
                            // for a blank database.
                            database = _proxy.RestoreDatabase(_newDatabaseName, true, fileId);

                            // On AccessibleFailed the proxy is dropped and the error is shown. In
                            // every other result the proxy stays, so later callbacks can finish
                            // the operation.
                            if (database.Accessibility == DatabaseAccessibility.AccessibleFailed)
                            {
                                CleanUpProxy();
                                // Bring back the wizard and show an error
                                _parent.HideLoadingPanel();
                                _parent.DisplayWizardFromStart(false);
                                _parent.ShowMessagePanel(Resources.ActionFailed, database.AccessibilityErrorMessage, MeetingMessageViewModel.MeetingMessageMode.OK);
                                return;
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Covers file, ACL and service failures alike, and shows the exception's message
                // to the user.
                CleanUpProxy();

                // Bring back the wizard and show an error
                _parent.HideLoadingPanel();
                _parent.DisplayWizardFromStart(false);
                _parent.ShowMessagePanel(Resources.ActionFailed, e.Message, MeetingMessageViewModel.MeetingMessageMode.OK);
            }
        }

        public void Dispose()
        {
            CleanUpProxy();
        }

        /// <summary>
        /// Safe to call again: a null proxy returns at once and leaves the loading panel as it is.
        /// A failure while yielding, unsubscribing or disposing is logged, and the proxy is still
        /// set to null.
        /// </summary>
        private void CleanUpProxy()
        {
            lock (this)
            {
                if (_proxy == null)
                {
                    return;
                }
                try
                {
                    _proxy.YieldExclusiveAccess(null);
                    _proxy.UnsubscribeFromAllTopics();
                    _proxy.Dispose();
                }
                catch (Exception e)
                {
					Log.Error("Exception during CleanUpProxy : " + e);
                }
                _proxy = null;

                _parent.HideLoadingPanel();
            }
        }

        private void DisconnectUIsAndProxyModules()
        {

            // Pass-through, so this class only decides when the parent disconnects, not how.
            _parent.DisconnectUIsAndProxyModules();
        }

        private void ConnectUIsAndProxyModules(string serverName)
        {
            // Pass-through that reconnects the parent to the given host.
            _parent.ConnectUIsAndProxyModules(serverName);
        }
    }

}
