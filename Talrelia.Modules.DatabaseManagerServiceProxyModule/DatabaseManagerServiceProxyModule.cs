/*
 * Stands in for the database manager service on whichever host EndpointAddressChangedEvent names.
 * Each address change closes the current proxy. A non-empty address then gets a new proxy that
 * subscribes to four topics, plus a two-second timer that compares the proxy's state with the last
 * state seen and publishes faulted or reconnected events. Service calls go straight to the current
 * proxy. Callbacks are posted to the dispatcher captured at construction and published as Prism
 * events; the closing, opened and delete-completed callbacks are ignored. Module registers the
 * class as a single container-wide instance.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Windows.Threading;
using Talrelia.Data;
using Talrelia.Diagnostics;
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;

namespace Talrelia.Modules.DatabaseManagerServiceProxyModule
{
    /// <summary>
    /// The client-side IDatabaseManagerService: forwards calls to the DatabaseManagerService on the host named by
    /// EndpointAddressChangedEvent, relays its callbacks as Prism events and reports a failed or restored channel.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    public class DatabaseManagerServiceProxyModule : IDatabaseManagerService, IDatabaseManagerServiceEvents, IServiceStatusEvents, IDisposable
    {
        #region fields

        /// <summary>
        /// Used both to learn of address changes and to publish the relayed events.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private DatabaseManagerServiceProxy _proxy;
        /// <summary>
        /// The dispatcher of the constructing thread; every relayed event is published there.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Replaced along with each proxy; its ticks run on thread-pool threads.
        /// </summary>
        private Timer _proxyStateTimer;
        /// <summary>
        /// Starts at Opened for each new proxy, so only later changes are reported.
        /// </summary>
        private CommunicationState _lastProxyState;

        #endregion

        public DatabaseManagerServiceProxyModule(IEventAggregator eventAggregator)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
        }

        #region Proxy

        private void CreateProxy(string endpointAddress)
        {
            Log.Info("DatabaseManagerServiceProxyModule - CreateProxy " + endpointAddress);
            _proxy = new DatabaseManagerServiceProxy(this, "DatabaseManagerServiceClient", endpointAddress);
            // The subscriber name is the class name.
            _proxy.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseClosed, GetType().Name);
            _proxy.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseOpened, GetType().Name);
            _proxy.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseInaccessible, GetType().Name);
            _proxy.Subscribe(DatabaseManagerServiceSubscriptionTopics.DatabaseBackupCompleted, GetType().Name);
            // For example, if the first tick already sees Faulted, it publishes
            // DatabaseManagerServiceFaultedEvent.
            _lastProxyState = CommunicationState.Opened;
            // The proxy renews a failed channel by itself; its state is watched to tell the UIs.
            _proxyStateTimer = new Timer(CheckProxyState, _proxy, 2000, 2000);
            Log.Info("DatabaseManagerServiceProxyModule - CreateProxy finished");
        }

        private void CloseProxy()
        {
            if (_proxyStateTimer != null)
            {
                // Disposing the timer does not wait for a tick already running, so CheckProxyState
                // checks which proxy it was given.
                _proxyStateTimer.Dispose();
                _proxyStateTimer = null;
            }
            if (_proxy != null)
            {
                // A host that has gone is not waited for.
                _proxy.RetryOpen = false;
                try
                {
                    // A failure here is logged, so the proxy is still disposed and cleared.
                    _proxy.UnsubscribeFromAllTopics();
                }
                catch (Exception e)
                {
                    Log.Error("DatabaseManagerServiceProxyModule - CloseProxy : " + e.Message);
                }
                _proxy.Dispose();
                _proxy = null;
            }
        }

        private void EndpointAddressChanged(string newAddress)
        {
            // Closes even when the address is unchanged, so every change rebuilds the proxy.
            CloseProxy();
            if (!string.IsNullOrEmpty(newAddress))
            {
                CreateProxy("net.tcp://" + newAddress);
            }
        }

        private void CheckProxyState(object proxy)
        {
            CommunicationState state = ((DatabaseManagerServiceProxy)proxy).State;
            // Skips ticks from a replaced proxy and ticks with no state change.
            if (proxy != _proxy || state == _lastProxyState)
            {
                return;
            }
            // For example, Opened to Faulted publishes the faulted event, Faulted to Opening
            // publishes nothing, and Opening to Opened publishes the reconnected event.
            if (state == CommunicationState.Opened)
            {
                _eventAggregator.GetEvent<DatabaseManagerServiceReconnectedEvent>().Publish(null);
            }
            else if (_lastProxyState == CommunicationState.Opened)
            {
                _eventAggregator.GetEvent<DatabaseManagerServiceFaultedEvent>().Publish(null);
            }
            // Recorded even when nothing is published, so only a later return to Opened counts as
            // a reconnect.
            _lastProxyState = state;
        }

        /// <summary>
        /// The proxy to the meeting host; while no host is named (the modules are disconnected) a call fails as one
        /// to a closed channel does.
        /// </summary>
        private DatabaseManagerServiceProxy Proxy
        {
            get
            {
                // Reads the field once, so a proxy cleared at the same moment cannot cause a null
                // dereference after the check.
                DatabaseManagerServiceProxy proxy = _proxy;
                if (proxy == null)
                {
                    // Callers then see the same exception type as for an aborted channel.
                    throw new CommunicationObjectAbortedException("No meeting host is connected");
                }
                return proxy;
            }
        }

        private void Relay(Action publish)
        {
            // BeginInvoke queues the publish and returns, so the service callback does not wait
            // for subscribers.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, publish);
        }

        #endregion

        #region IDatabaseManagerService Members

        /// <summary>
        /// Each member below forwards to the current proxy, and its exceptions reach the caller.
        /// </summary>
        public List<Database> GetDatabases()
        {
            return Proxy.GetDatabases();
        }

        public Database RestoreDatabase(string databaseName, bool openNow, string fileId = null)
        {
            return Proxy.RestoreDatabase(databaseName, openNow, fileId);
        }

        public Database OpenDatabase(string connection)
        {
            return Proxy.OpenDatabase(connection);
        }

        public void CloseDatabase()
        {
            Proxy.CloseDatabase();
        }

        public Database GetCurrentDatabase()
        {
            return Proxy.GetCurrentDatabase();
        }

        public int DeleteDatabases(List<string> databaseNames)
        {
            return Proxy.DeleteDatabases(databaseNames);
        }

        public void DatabaseClosingActionsComplete(string subscriberName)
        {
            Proxy.DatabaseClosingActionsComplete(subscriberName);
        }

        public void DatabaseOpenedActionsComplete(string subscriberName)
        {
            Proxy.DatabaseOpenedActionsComplete(subscriberName);
        }

        public Database GetDatabaseInfo(string databaseName)
        {
            return Proxy.GetDatabaseInfo(databaseName);
        }

        public int BackupDatabase()
        {
            return Proxy.BackupDatabase();
        }

        public string StartFileWrite()
        {
            return Proxy.StartFileWrite();
        }

        public void WriteChunk(string fileId, byte[] chunk)
        {
            Proxy.WriteChunk(fileId, chunk);
        }

        public byte[] ReadFileChunk(string fileId, long position)
        {
            return Proxy.ReadFileChunk(fileId, position);
        }

        public void FinishFileRead(string fileId)
        {
            Proxy.FinishFileRead(fileId);
        }

        public bool GetExclusiveAccess(Guid? g = null)
        {
            return Proxy.GetExclusiveAccess(g);
        }

        public void YieldExclusiveAccess(Guid? g = null)
        {
            Proxy.YieldExclusiveAccess(g);
        }

        public void InitialiseState()
        {
            Proxy.InitialiseState();
        }

        #endregion

        #region IDatabaseManagerServiceEvents Members

        public void DatabaseClosed()
        {
            Relay(() => _eventAggregator.GetEvent<DatabaseClosedEvent>().Publish(null));
        }

        public void DatabaseClosing(Database database)
        {
        }

        public void DatabaseInaccessible(Database database)
        {
            Relay(() => _eventAggregator.GetEvent<DatabaseInaccessibleEvent>().Publish(database));
        }

        public void DatabaseOpened(Database database)
        {
        }

        public void ServicesHaveOpenedMeetingSuccessfully(Database database)
        {
            Relay(() => _eventAggregator.GetEvent<ServicesHaveOpenedMeetingSuccessfullyEvent>().Publish(database));
        }

        /// <summary>
        /// Delete completions are not relayed.
        /// </summary>
        public void DatabaseDeleteCompleted(int handle, int numDeleted, int numFailed, List<string> errorMessages)
        {
        }

        public void DatabaseBackupCompleted(int handle, bool succeeded, string errorMessage, string fileId)
        {
            // The payload is built on the callback thread, before the publish is queued.
            var payload = new DatabaseBackupCompletedEventPayload { BackupHandle = handle, Success = succeeded, Error = errorMessage, FileId = fileId };
            Relay(() => _eventAggregator.GetEvent<DatabaseBackupCompletedEvent>().Publish(payload));
        }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            // Every status change publishes ServicesOpenedEvent with null, whatever the status or
            // service name.
            Relay(() => _eventAggregator.GetEvent<ServicesOpenedEvent>().Publish(null));
        }

        #endregion

        public void Dispose()
        {
            CloseProxy();
        }
    }

    public class Module : IModule
    {
        private readonly IUnityContainer _container;

        public Module(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            // All resolvers share one instance, and therefore one proxy and one timer.
            _container.RegisterType<IDatabaseManagerService, DatabaseManagerServiceProxyModule>(new ContainerControlledLifetimeManager());
        }
    }
}
