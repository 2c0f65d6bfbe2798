/*
 * Gives the application a client for the live database backup service on the current host, over a
 * WCF duplex channel. GetService builds the factory and channel on first need and reuses them
 * while the channel stays Opened. CloseService aborts them, and SetEndpointAddress calls it before
 * storing a new address. An empty address makes GetService return null, which ServiceState,
 * RequestLiveBackup and GetPluginControl each handle. Calls that come back from the service are
 * forwarded unchanged to this class's public events.
 */
using System;
using System.ServiceModel;
using System.Windows;
using Talrelia.LiveDatabaseBackup.Plugin;
using Talrelia.LiveDatabaseBackup.ServiceContract;

namespace LiveDatabaseBackup
{
    /// <summary>
    /// Inaccessible covers no address, a channel that cannot open and any failing call; Unlicensed
    /// means the service answered IsLicensed with false.
    /// </summary>
    public enum LiveDatabaseBackupServiceState { Inaccessible, Unlicensed, Accessible }

    /// <summary>
    /// Raised locally when no service is reachable, and also when the service reports a failure
    /// through its callback.
    /// </summary>
    public delegate void StartLiveBackupFailed(string reason);

    public delegate void InitialSetupProgressStatus(string progress);

    public delegate void InitialSetupComplete();

    /// <summary>
    /// Client of the Live Database Backup service on the current meeting host. The channel is opened on first use
    /// and dropped when the endpoint changes or the channel fails; service callbacks are raised as the three events
    /// on the WCF thread.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LiveDatabaseBackupPlugin : ILiveDatabaseBackupServiceEvents, IDisposable
    {
        /// <summary>
        /// Guards the address, factory and channel. Monitors are reentrant, so the nested locks in
        /// CloseService do not block.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Empty means no host, and GetService then returns null without building anything.
        /// </summary>
        private string _endpointAddress = string.Empty;
        /// <summary>
        /// Owns the channel in _service, so aborting the factory also tears the channel down.
        /// </summary>
        private DuplexChannelFactory<ILiveDatabaseBackupService> _factory;
        private ILiveDatabaseBackupService _service;

        /// <summary>
        /// The empty delegates let these events be raised with no subscribers without a null check.
        /// </summary>
        public event StartLiveBackupFailed StartLiveBackupFailedEvent = delegate { };
        public event InitialSetupProgressStatus InitialSetupProgressStatusEvent = delegate { };
        public event InitialSetupComplete InitialSetupCompleteEvent = delegate { };

        /// <summary>
        /// Asks the service on each read, so it follows the host and its licence.
        /// </summary>
        public LiveDatabaseBackupServiceState ServiceState
        {
            get
            {
                try
                {
                    // Opening the channel can throw here, and that is caught below as well.
                    ILiveDatabaseBackupService service = GetService();
                    if (service == null)
                    {
                        return LiveDatabaseBackupServiceState.Inaccessible;
                    }
                    return service.IsLicensed() ? LiveDatabaseBackupServiceState.Accessible : LiveDatabaseBackupServiceState.Unlicensed;
                }
                catch (Exception)
                {
                    // Drops the broken channel, so the next read builds a new one.
                    CloseService();
                    return LiveDatabaseBackupServiceState.Inaccessible;
                }
            }
        }

        /// <summary>
        /// "net.tcp://host", or empty when no meeting host is connected.
        /// </summary>
        public void SetEndpointAddress(string endpointAddress)
        {
            lock (_lock)
            {
                // Closes first so a channel to the old host is never reused under the new address.
                CloseService();
                _endpointAddress = endpointAddress ?? string.Empty;
            }
        }

        public void RequestLiveBackup(string principalServer, string mirrorHost, string mirrorSqlServerName, string databaseName)
        {
            // Unlike ServiceState, exceptions from opening or calling the channel reach the
            // caller.
            ILiveDatabaseBackupService service = GetService();
            if (service == null)
            {
                StartLiveBackupFailedEvent("The live database backup service is not accessible");
                return;
            }
            // The call is one-way; its progress and any failure come back through the callbacks.
            // Status is left unset.
            service.RequestLiveBackup(new MirroringSession { PrincipalServer = principalServer, MirrorHost = mirrorHost, MirrorSqlServerName = mirrorSqlServerName, DatabaseName = databaseName });
        }

        public UIElement GetPluginControl()
        {
            ILiveDatabaseBackupService service = GetService();
            // The monitor gets null when no host is set.
            return new LiveDatabaseBackupMonitor(service == null ? null : service.GetMirroringSessions());
        }

        public void Dispose()
        {
            // An empty address aborts the channel, and GetService returns null until a new address
            // is set.
            SetEndpointAddress(string.Empty);
        }

        void ILiveDatabaseBackupServiceEvents.InitialSetupProgressStatus(string progress)
        {
            InitialSetupProgressStatusEvent(progress);
        }

        void ILiveDatabaseBackupServiceEvents.InitialSetupComplete()
        {
            InitialSetupCompleteEvent();
        }

        void ILiveDatabaseBackupServiceEvents.StartLiveBackupFailed(string reason)
        {
            StartLiveBackupFailedEvent(reason);
        }

        private ILiveDatabaseBackupService GetService()
        {
            lock (_lock)
            {
                // A Faulted or Closed channel falls through and is replaced.
                if (_service != null && ((ICommunicationObject)_service).State == CommunicationState.Opened)
                {
                    return _service;
                }
                CloseService();
                if (_endpointAddress.Length == 0)
                {
                    return null;
                }
                _factory = new DuplexChannelFactory<ILiveDatabaseBackupService>(new InstanceContext(this), "LiveDatabaseBackupServiceClient", new EndpointAddress(_endpointAddress + "/LiveDatabaseBackupService"));
                _service = _factory.CreateChannel();
                ((ICommunicationObject)_service).Open();
                return _service;
            }
        }

        private void CloseService()
        {
            lock (_lock)
            {
                if (_factory != null)
                {
                    // Abort ends the channel at once, without a close handshake.
                    _factory.Abort();
                }
                _factory = null;
                _service = null;
            }
        }
    }
}
