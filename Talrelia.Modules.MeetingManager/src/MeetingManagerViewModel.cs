/*
 * Drives a stack-based wizard in which the user picks a server and then creates, joins, opens,
 * deletes, backs up, restores or mirrors a meeting database, and it broadcasts connect and
 * disconnect events so other modules follow the active meeting. Each user action pushes a
 * WizardState onto _wizardStack. ShowWizardPage and HideTopPage map the top state onto the list,
 * edit, message and summary child view models, and the Next, Back, Retry and ChangeHost events
 * walk that stack. Long operations run on thread-pool tasks that talk to the database manager
 * service through short-lived send-only proxies, and UI state is changed through the captured
 * dispatcher. Worker threads block on wait handles until a message panel is answered or live
 * backup setup reports back, and host edits stay in _tempServerName until CommitServerName saves
 * them.
 */
namespace Talrelia.Modules
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using Talrelia.CALExtensions;
    using Talrelia.Data;
    using Talrelia.Diagnostics;
    using Talrelia.Modules.View;
    using Talrelia.MVVM;
    using Talrelia.Services;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using Microsoft.Practices.Unity;
    using Microsoft.Win32;
    using Talrelia.Xaml;
    using System.Windows.Media;
    using global::LiveDatabaseBackup;

    /// <summary>
    /// Acts as the meeting manager view model, menu model and disposable owner of the live backup
    /// plugin. It must be built on the UI thread, because the constructor captures
    /// Dispatcher.CurrentDispatcher and every later UI change is marshalled through that
    /// dispatcher.
    /// </summary>
    public class MeetingManagerViewModel : ViewModelBase, IMeetingManagerViewModel, IMenuModel, IDisposable
    {
        #region Members

        /// <summary>
        /// Long-lived service used only to read the current database when modules connect.
        /// Individual operations create their own send-only proxies instead.
        /// </summary>
        private IDatabaseManagerService _databaseManagerService;
        /// <summary>
        /// Backs IsRequestingMeeting, which is true while the MeetingManager page is the shown top
        /// page.
        /// </summary>
        private bool _isRequestingMeeting;
        /// <summary>
        /// Non-generic stack of WizardState entries whose top entry is the visible page. Count &gt;
        /// 1 decides whether child views may offer Back. Methods that call Peek or Pop assume the
        /// stack is not empty.
        /// </summary>
        private Stack _wizardStack = new Stack();

        private IEventAggregator _eventAggregator;
        private IMeetingListViewModel _meetingListVM;
        private IMeetingEditViewModel _meetingEditVM;
        /// <summary>
        /// Dispatcher of the constructing thread. Background tasks use Invoke or BeginInvoke on it
        /// to change the loading panel, wizard and message state.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Meeting database currently in use. It is set when a meeting opens, when create or
        /// restore starts, or when the services report an open meeting. It is cleared when the
        /// database closes, or after the lost-connection message when the proxy faults.
        /// </summary>
        private Database _database;
        /// <summary>
        /// Helper that opens, deletes, restores and aborts against the chosen server. Its
        /// ServerName, and where needed DatabaseName, are set before each operation.
        /// </summary>
        private DatabaseHelper _dbHelper;
        private IUnityContainer _container;
        private LoadingPanel _loadingPanel;
        private IMeetingMessageViewModel _meetingMessageVM;
        private IMeetingSummaryViewModel _meetingSummaryVM;
        /// <summary>
        /// Handle returned by BackupDatabase. OnDatabaseBackupComplete ignores any completion
        /// payload whose handle differs, and a zero handle from the service is treated as a failed
        /// request.
        /// </summary>
        private int _backupDatabaseHandle;
        /// <summary>
        /// Delays showing the spinner by 500 ms, so short operations finish without the loading
        /// panel flashing. HideLoadingPanel stops it.
        /// </summary>
        private DispatcherTimer _loadingPanelTimer;
        private IMeetingManagerBehaviourModifier _behaviour;
        /// <summary>
        /// Server name being edited in the wizard. Each flow resets it from settings, a successful
        /// ChangeHost test replaces it, and only CommitServerName saves it.
        /// </summary>
        private string _tempServerName;
        /// <summary>
        /// Mirror host of the current mirroring request, used in the success or failure message.
        /// </summary>
        private string _mirroringServer;
        /// <summary>
        /// Auto-reset signal that a worker thread waits on inside ShowMessagePanel.
        /// OnNextButtonPressed sets it when an OKCancel or YesNo panel is answered, and one Set
        /// releases exactly one waiting call.
        /// </summary>
        private AutoResetEvent _messagePanelResponseAvailable = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset signal for live backup setup. It is reset before RequestLiveBackup and set
        /// by the failed or completed plugin callbacks. While it is unset, progress callbacks write
        /// to the loading panel.
        /// </summary>
        private ManualResetEvent _liveDatabaseBackupWaitEvent = new ManualResetEvent(false);

        /// <summary>
        /// Records that the timer has fired and the panel is due. This lets leaving silent mode
        /// reveal the spinner even though IsLoading was kept false meanwhile.
        /// </summary>
        bool _loadingPanelShouldBeDisplayed;
        /// <summary>
        /// Plugin used for mirroring and by the monitor popup. Its endpoint follows the connected
        /// server through ConnectUIs and DisconnectUIs, and Dispose disposes it.
        /// </summary>
        LiveDatabaseBackupPlugin _liveDBBackupPlugin;

        #endregion
        /// <summary>
        /// Wires the child view models, commands, menus, event subscriptions, spinner timer and
        /// live backup callbacks. The commands are created before SetupMenus because each
        /// MenuComponent stores the command reference it sees at that moment; reordering would put
        /// null commands into the menu.
        /// </summary>
        public MeetingManagerViewModel(
            IUnityContainer container, 
            IMeetingManagerView view, 
            IDatabaseManagerService databaseManagerService,
            IEventAggregator eventAggregator,
            IMeetingListViewModel meetingListVM,
            IMeetingEditViewModel meetingEditVM,
            LoadingPanel loadingPanel, 
            IMeetingMessageViewModel meetingMessageVM, 
            IMeetingManagerBehaviourModifier behaviour,
            IMeetingSummaryViewModel meetingSummaryVM)
        {
            // Guarantees a server is always configured. An empty setting falls back to
            // "localhost", which IsLocalMachine recognises as this machine.
            if (string.IsNullOrEmpty(Talrelia.Modules.Properties.Settings.Default.CurrentServer))
            {
                Talrelia.Modules.Properties.Settings.Default.CurrentServer = "localhost";
            }
            this.View = view;
            this.View.ViewModel = this;
            _meetingListVM = meetingListVM;
            _meetingEditVM = meetingEditVM;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _container = container;
            _loadingPanel = loadingPanel;
            _meetingMessageVM = meetingMessageVM;
            _behaviour = behaviour;
            _meetingSummaryVM = meetingSummaryVM;
            // Silent mode can toggle at any time, and the handler hides or re-shows the current
            // page and spinner without changing the stack.
            _behaviour.IsSilentModeChanged += MeetingManagerBehaviour_IsSilentModeChanged;
            _databaseManagerService = databaseManagerService;
            // One helper is created here and reused for every open, delete and restore. It
            // receives this view model and the dispatcher so it can report back on the UI thread.
            _dbHelper = new DatabaseHelper(this, _container, _dispatcher);

            CreateMeetingCommand = new DelegateCommand<Object>(new Action<Object>(this.ExecuteCreateMeeting));
            JoinMeetingCommand = new DelegateCommand<Object>(new Action<Object>(this.ExecuteJoinMeeting));
            OpenExistingMeetingCommand = new DelegateCommand<Object>(new Action<Object>(this.ExecuteOpenExistingMeeting));
            DeleteMeetingCommand = new DelegateCommand<Object>(new Action<Object>(this.ExecuteDeleteMeeting));
            BackupMeetingCommand = new DelegateCommand<Object>(new Action<Object>(this.ExecuteBackupMeeting));
            RestoreMeetingCommand = new DelegateCommand<Object>(new Action<Object>(this.ExecuteRestoreMeeting));
            MirrorMeetingCommand = new DelegateCommand<Object>(new Action<Object>(this.ExecuteMirrorMeeting));
            ShowLDBMonitorCommand = new DelegateCommand<Object>(new Action<Object>(this.ShowLDBMonitor));

            SetupMenus();

            _eventAggregator = eventAggregator;
            // These subscriptions route service notifications (meeting opened, closed,
            // inaccessible, backup done, proxy faulted or reconnected) to the handlers below.
            // Handlers that do real work hand it to a worker task or marshal through _dispatcher
            // themselves.
            _eventAggregator.GetEvent<ServicesHaveOpenedMeetingSuccessfullyEvent>().Subscribe(OnServicesHaveOpenedMeetingSuccessfully);
            _eventAggregator.GetEvent<DatabaseClosedEvent>().Subscribe(OnDatabaseClosed);
            _eventAggregator.GetEvent<DatabaseInaccessibleEvent>().Subscribe(OnDatabaseInaccessible);
            _eventAggregator.GetEvent<DatabaseBackupCompletedEvent>().Subscribe(OnDatabaseBackupComplete);
            _eventAggregator.GetEvent<DatabaseManagerServiceFaultedEvent>().Subscribe(OnDatabaseManagerProxyFaulted);
            _eventAggregator.GetEvent<DatabaseManagerServiceReconnectedEvent>().Subscribe(OnDatabaseManagerProxyReconnected);
            // Wizard navigation arrives as events from the child views. Each event carries a
            // string context, which the handlers treat as a database name or a host name depending
            // on the page.
            _eventAggregator.GetEvent<MeetingMgrNextButtonPressedEvent>().Subscribe(OnNextButtonPressed);
            _eventAggregator.GetEvent<MeetingMgrBackButtonPressedEvent>().Subscribe(OnBackButtonPressed);
            _eventAggregator.GetEvent<MeetingMgrRetryButtonPressedEvent>().Subscribe(OnRetryButtonPressed);
            _eventAggregator.GetEvent<MeetingMgrChangeHostButtonPressedEvent>().Subscribe(OnChangeHostButtonPressed);

            // Any component publishing this event with null makes the frame window visibility be
            // recomputed; the IsRequestingMeeting setter does so too.
            _eventAggregator.GetEvent<MeetingManagerFrameWindowVisibilityChangedEvent>().Subscribe(OnMeetingManagerFrameWindowVisibilityChanged);

            // Created on the constructing thread, so Tick runs on the UI thread. The 500 ms
            // interval is the grace period before the spinner appears.
            _loadingPanelTimer = new DispatcherTimer();
            _loadingPanelTimer.Interval = TimeSpan.FromMilliseconds(500);
            _loadingPanelTimer.Tick += LoadingPanelTimer_Tick;

            // The failure and completion callbacks both set _liveDatabaseBackupWaitEvent to
            // release a waiting mirroring worker, while the progress callback only updates the
            // panel text.
            _liveDBBackupPlugin = new LiveDatabaseBackupPlugin();
            _liveDBBackupPlugin.StartLiveBackupFailedEvent += new StartLiveBackupFailed(this.HandleStartLiveBackupFailedEvent);
            _liveDBBackupPlugin.InitialSetupProgressStatusEvent += new InitialSetupProgressStatus(this.HandleInitialSetupProgressStatusEvent);
            _liveDBBackupPlugin.InitialSetupCompleteEvent += new InitialSetupComplete(this.HandleStartLiveBackupCompletedEvent);

            // Close is always enabled because CanClose returns true.
            CloseCommand = new DelegateCommand<object>(new Action<object>(this.Close), new Func<object, bool>(this.CanClose));
        }



        #region Methods

        /// <summary>
        /// Initialise in a background thread.
        /// </summary>
        public void Initialise()
        {
            // Runs the connection attempt off the UI thread because ConnectToServices may loop
            // with 2-second sleeps. Any exception that escapes is logged and swallowed, so the
            // task never ends faulted.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ConnectToServices();
                }
                catch (Exception e)
                {
                    Log.Error("*-*-*-*- Exception in MeetingManagerViewModel: " + e.ToString());
                }
            });
        }

        /// <summary>
        /// See IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            // Clearing the flag makes the ConnectToServices retry loop exit at its next check. The
            // plugin is then disposed.
            _continueTryingToConnectToServices = false;
            _liveDBBackupPlugin.Dispose();
        }

        public DelegateCommand<object> CloseCommand { get; set; }
        public IMeetingManagerView View { get; set; }
        public ObservableCollection<MenuComponent> MenuItems { get; set; }

        public Database Database
        {
            get
            {
                return _database;
            }
        }

        #endregion
        public bool IsLocalMachine(string machineName)
        {
            try
            {
                machineName = machineName.ToLower();
                if (machineName == Dns.GetHostName().ToLower())
                {
                    return true;
                }
                if (machineName == "localhost")
                    return true;
                if (machineName == "127.0.0.1")
                    return true;
                // Dns.GetHostEntry with an empty string resolves the local host. Each local IP
                // address therefore counts as this machine when it matches the name's text
                // exactly.
                foreach (IPAddress address in Dns.GetHostEntry(string.Empty).AddressList)
                {
                    if (address.ToString() == machineName)
                        return true;
                }
            }
            catch { }
            return false;
        }

        public string GetServerDisplayName(string serverName)
        {
            if (IsLocalMachine(serverName))
            {
                serverName = serverName.ToLower();
                if (serverName == "localhost" || serverName == "127.0.0.1")
                {
                    serverName = Dns.GetHostName();
                }
                return serverName += " (" + Properties.Resources.ThisMachine + ")";
            }
            return serverName;
        }

        /// <summary>
        /// Returns an empty string when no database is current, so callers can always format it
        /// into a message.
        /// </summary>
        public string GetDatabaseDisplayName()
        {
            if (Database == null)
            {
                return string.Empty;
            }
            if (Database.DatabaseName.StartsWith("Talrelia_"))
            {
                return Database.DatabaseName.Substring("Talrelia_".Length);
            }
            return Database.DatabaseName;
        }

        /// <summary>
        /// Hides the current top page first, which resets its child view model and saves edited
        /// text into its WizardState, then pushes and shows the new page. The Count check avoids
        /// calling Peek on an empty stack, which would throw.
        /// </summary>
        public void MoveToNewPage(WizardState ws)
        {
            if (_wizardStack.Count > 0)
            {
                HideTopPage();
            }
            _wizardStack.Push(ws);
            ShowWizardPage();
        }

        /// <summary>
        /// Must be called immediately before deactivating any heavy-weight threads. This will block the current thread until the UI is ready
        /// to receive requests
        /// </summary>
        public void ShowLoadingPanel(string text, string subText = "")
        {
            // Invoke is synchronous, so the text is in place before the caller starts its heavy
            // work. When called from the UI thread the delegate simply runs inline.
            _dispatcher.Invoke(new Action(() =>
            {
                _loadingPanel.Message = text;
                _loadingPanel.SubMessage = subText;
                // The TransparentOverlay style uses white text and a white spinner over the
                // overlay. Every other style gets a fixed 350 by 100 white box with black text,
                // which the overlay branch never sets.
                if (_behaviour.SpinnerStyle == SpinnerStyleEnum.FullScreen)
                {
                    _loadingPanel.Alignment = "Center";
                    _loadingPanel.TextColour = "White";
                    _loadingPanel.SpinnerColour = "White";
                }
                else
                {
                    _loadingPanel.Alignment = "Center";
                    _loadingPanel.TextColour = "Black";
                    _loadingPanel.SpinnerColour = "Black";


                    _loadingPanel.BackgroundBrush = (SolidColorBrush)new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    _loadingPanel.Height = 100;
                    _loadingPanel.Width = 350;
                }
                

                // The panel only becomes visible when the timer ticks. If HideLoadingPanel runs
                // before that, the timer is stopped and the panel never appears.
                _loadingPanelTimer.Start();
            }), null);
        }

        /// <summary>
        /// Pushes a MessagePanel page on the UI thread. In OK mode, or in silent mode, it returns
        /// true at once and the page stays until Next or Back pops it. For OKCancel and YesNo it
        /// blocks the calling thread until Next signals, then removes its own page and returns the
        /// message view model's Response. A question must therefore be asked from a worker thread,
        /// because blocking the UI thread would stop the answer from arriving.
        /// </summary>
        public bool ShowMessagePanel(string title, string message, MeetingMessageViewModel.MeetingMessageMode mode = MeetingMessageViewModel.MeetingMessageMode.OK)
        {
            // Resetting first discards any leftover answer signal, so a Set from an earlier panel
            // cannot release this wait.
            _messagePanelResponseAvailable.Reset();
            _dispatcher.Invoke(new Action(() =>
            {
                MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.MessagePanel, Title = title, TextBoxText = message, Mode = mode });
            }), null);
            // Example: in silent mode an OKCancel question returns true without asking, so opening
            // a MirroringBehind database proceeds unconfirmed.
            if (mode != MeetingMessageViewModel.MeetingMessageMode.OK && _behaviour.IsSlientMode == false)
            {
                _messagePanelResponseAvailable.WaitOne();
                // The question page removes itself here, because OnNextButtonPressed only signals
                // for OKCancel and YesNo pages and leaves them on the stack.
                HideTopPage();
                _wizardStack.Pop();
                return _meetingMessageVM.Response;
            }
            return true;
        }

        public void SetLoadingPanelSubMessage(string subText)
        {
            // BeginInvoke lets the worker carry on without waiting for the UI. The text change is
            // queued behind any earlier dispatcher work, including a pending ShowLoadingPanel.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _loadingPanel.SubMessage = subText;
            }), null);
        }

        // Must be called when finished with the loading panel
        public void HideLoadingPanel()
        {
            // Runs asynchronously: it stops the timer, clears both the visible and the due state,
            // then re-evaluates frame visibility so the frame can hide if nothing else is shown.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                Talrelia.Diagnostics.Log.Verbose("      ====> LoadingPanel: false");
                _loadingPanelTimer.Stop();
                _loadingPanel.IsLoading = false;
                _loadingPanelShouldBeDisplayed = false;
                OnMeetingManagerFrameWindowVisibilityChanged(null);
            }), null);
        }

        /// <summary>
        /// Only the top page needs resetting, because lower pages were already hidden when they
        /// were covered. The stack is then emptied.
        /// </summary>
        public void HideWizard()
        {
            if (_wizardStack.Count > 0)
            {
                HideTopPage();
            }
            _wizardStack.Clear();
        }

        /// <summary>
        /// Reloads _tempServerName from settings, which discards uncommitted host edits, and pushes
        /// the mode's first page. It does not clear the stack, so several callers call HideWizard
        /// first. In FullyFunctionalButOnlyOnDemand mode nothing is shown unless userRequest is
        /// true, so automatic restarts after a fault or close leave the wizard hidden in that mode.
        /// </summary>
        public void DisplayWizardFromStart(bool userRequest = false)
        {
            _tempServerName = Talrelia.Modules.Properties.Settings.Default.CurrentServer;

            switch (_behaviour.Mode)
            {
                case MeetingManagerMode.FullyFunctional:
                    // In FullyFunctional mode the manager page cannot be closed, whereas on-demand
                    // mode allows closing it.
                    MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.MeetingManager, MeetingManagementViewClosable = false});
                    break;

                case MeetingManagerMode.FullyFunctionalButOnlyOnDemand:
                    if (userRequest == true)
                    {
                        MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.MeetingManager, MeetingManagementViewClosable = true });
                    }
                    break;

                case MeetingManagerMode.JoinOnly:
                    // JoinOnly mode starts directly on the Join list page. With a single entry on
                    // the stack there is nothing to go back to.
                    MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.Join });
                    break;
            }
        }


        /// <summary>
        /// UIs receive MeetingDisconnectedEvent first, and only then is the endpoint published as
        /// null so proxy modules drop their server.
        /// </summary>
        public void DisconnectUIsAndProxyModules()
        {
            lock (this)
            {
                DisconnectUIs();
                SendEndpointChanged(null);
            }
        }

        /// <summary>
        /// Publishes the new endpoint first so proxy modules target serverName before anything else
        /// happens, then reads the current database from the service and publishes
        /// MeetingConnectedEvent. If reading fails, the error is logged and the previous _database
        /// value is published instead.
        /// </summary>
        public void ConnectUIsAndProxyModules(string serverName)
        {
            lock (this)
            {
                SendEndpointChanged(serverName);

                try
                {
                    _database = _databaseManagerService.GetCurrentDatabase();
                }
                catch (Exception e)
                {
                    Log.Error("Could not determine database in ConnectUIsAndProxyModules :" + e);
                }

                ConnectUIs(serverName, _database);
            }
        }

        #region DataContexts
        /// <summary>
        /// Besides raising PropertyChanged, the setter publishes the frame visibility event with
        /// null, so the frame window is shown or hidden whenever the manager page appears or goes.
        /// </summary>
        public bool IsRequestingMeeting
        {
            get
            {
                return _isRequestingMeeting;
            }
            private set
            {
                Log.Verbose("      ====> IsRequestingMeeting: " + value);
                _isRequestingMeeting = value;
                base.OnPropertyChanged("IsRequestingMeeting");
                _eventAggregator.GetEvent<MeetingManagerFrameWindowVisibilityChangedEvent>().Publish(null);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Copied from the MeetingManager page's WizardState each time that page is shown.
        /// </summary>
        public bool IsMeetingManagementViewClosable
        {
            get
            {
                return _isMeetingManagementViewClosable;
            }
            private set
            {
                _isMeetingManagementViewClosable = value;
                base.OnPropertyChanged("IsMeetingManagementViewClosable");
            }
        }

        public DelegateCommand<Object> CreateMeetingCommand { get; set; }
        public DelegateCommand<Object> JoinMeetingCommand { get; set; }
        public DelegateCommand<Object> OpenExistingMeetingCommand { get; set; }
        public DelegateCommand<Object> DeleteMeetingCommand { get; set; }
        public DelegateCommand<Object> BackupMeetingCommand { get; set; }
        public DelegateCommand<Object> RestoreMeetingCommand { get; set; }
        public DelegateCommand<Object> MirrorMeetingCommand { get; set; }
        public DelegateCommand<Object> ShowLDBMonitorCommand { get; set; }

        /// <summary>
        /// JoinOnly mode exposes only the join entry, while every other mode lists all actions.
        /// Each entry's Items holds two resource strings, the Meeting heading followed by the
        /// action label. The LDB monitor entry is the only one without a Parameter.
        /// </summary>
        private void SetupMenus()
        {
            if (_behaviour.Mode == MeetingManagerMode.JoinOnly)
            {
                MenuItems = new ObservableCollection<MenuComponent>
                {
                    new MenuComponent 
                    { 
                        Items = new[] { Talrelia.Modules.Properties.Resources.Meeting, Talrelia.Modules.Properties.Resources.JoinActive },
                        Command = JoinMeetingCommand, Parameter = string.Empty
                    }
                };
            }
            else
            {
                MenuItems = new ObservableCollection<MenuComponent> 
                {
                    new MenuComponent 
                    { 
                        Items = new[] { Talrelia.Modules.Properties.Resources.Meeting, Talrelia.Modules.Properties.Resources.CreateNew },
                        Command = CreateMeetingCommand, Parameter = string.Empty
                    },
                    new MenuComponent 
                    { 
                        Items = new[] { Talrelia.Modules.Properties.Resources.Meeting, Talrelia.Modules.Properties.Resources.JoinActive },
                        Command = JoinMeetingCommand, Parameter = string.Empty
                    },
                    new MenuComponent 
                    { 
                        Items = new[] { Talrelia.Modules.Properties.Resources.Meeting, Talrelia.Modules.Properties.Resources.OpenExisting },
                        Command = OpenExistingMeetingCommand, Parameter = string.Empty
                    },
                    new MenuComponent 
                    { 
                        Items = new[] { Talrelia.Modules.Properties.Resources.Meeting, Talrelia.Modules.Properties.Resources.Delete },
                        Command = DeleteMeetingCommand, Parameter = string.Empty
                    },
                    new MenuComponent 
                    { 
                        Items = new[] { Talrelia.Modules.Properties.Resources.Meeting, Talrelia.Modules.Properties.Resources.Backup },
                        Command = BackupMeetingCommand, Parameter = string.Empty
                    },
                    new MenuComponent 
                    { 
                        Items = new[] { Talrelia.Modules.Properties.Resources.Meeting, Talrelia.Modules.Properties.Resources.Restore },
                        Command = RestoreMeetingCommand, Parameter = string.Empty
                    },
                    new MenuComponent 
                    { 
                        Items = new[] { Talrelia.Modules.Properties.Resources.Meeting, Talrelia.Modules.Properties.Resources.Mirror },
                        Command = MirrorMeetingCommand, Parameter = string.Empty
                    },
                    new MenuComponent 
                    { 
                        Items = new[] { Talrelia.Modules.Properties.Resources.Meeting, Talrelia.Modules.Properties.Resources.LDBMonitor },
                        Command = ShowLDBMonitorCommand
                    }
                };
            }
        }

        /// <summary>
        /// Acts as a one-shot: it stops itself, marks the panel as due, and shows the spinner
        /// unless silent mode is on. Frame visibility is then recomputed because IsLoading may have
        /// changed.
        /// </summary>
        private void LoadingPanelTimer_Tick(object sender, EventArgs e)

        {
            _loadingPanelTimer.Stop();
            Talrelia.Diagnostics.Log.Verbose("      ====> LoadingPanel: true");
            _loadingPanelShouldBeDisplayed = true;
            if (_behaviour.IsSlientMode == false)
            {
                _loadingPanel.IsLoading = true;
            }
            OnMeetingManagerFrameWindowVisibilityChanged(null);
        }

        /// <summary>
        /// Each Execute* command starts its flow from the saved server, discarding any host change
        /// not yet committed.
        /// </summary>
        public void ExecuteCreateMeeting(object param)
        {
            _tempServerName = Talrelia.Modules.Properties.Settings.Default.CurrentServer;
            MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.CreateNew });
        }

        public void ExecuteJoinMeeting(object param)
        {
            _tempServerName = Talrelia.Modules.Properties.Settings.Default.CurrentServer;
            MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.Join });
        }

        public void ExecuteOpenExistingMeeting(object param)
        {
            _tempServerName = Talrelia.Modules.Properties.Settings.Default.CurrentServer;
            MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.OpenExisting });
        }

        public void ExecuteDeleteMeeting(object param)
        {
            _tempServerName = Talrelia.Modules.Properties.Settings.Default.CurrentServer;
            MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.Delete });
        }

        /// <summary>
        /// Kept as a field because the chosen path is used later in OnDatabaseBackupComplete, on
        /// another thread after the service reports that the backup finished.
        /// </summary>
        SaveFileDialog saveDialog;
        /// <summary>
        /// Asks for a target path on the UI thread, then requests the backup from a worker task.
        /// The request only starts the backup on the service. The file is fetched when
        /// DatabaseBackupCompletedEvent arrives with the same handle.
        /// </summary>
        public void ExecuteBackupMeeting(object param)
        {
            _tempServerName = Talrelia.Modules.Properties.Settings.Default.CurrentServer;

            saveDialog = new SaveFileDialog();
            saveDialog.Title = Properties.Resources.SelectAFileToSaveBackup;
            saveDialog.Filter = Properties.Resources.FilterDatabaseBackup;
            saveDialog.FileName = "";
            bool? saveDialogResult = saveDialog.ShowDialog();

            // ShowDialog returns a nullable bool; null or false means the user cancelled, and then
            // nothing happens.
            if (saveDialogResult.HasValue && saveDialogResult.Value)
            {
                // Serivce will not overwrite existing files (even if they are not Meetings)
                if (File.Exists(saveDialog.FileName))
                {
                    File.Delete(saveDialog.FileName);
                }

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ShowLoadingPanel(Talrelia.Modules.Properties.Resources.BackingUpMeeting, Properties.Resources.GeneratingBackup);

                        using (DatabaseManagerServiceProxy databaseManagerProxy = new DatabaseManagerServiceSendOnlyProxy("DatabaseManagerServiceClient", "net.tcp://" + Properties.Settings.Default.CurrentServer))
                        {
                            // Checks run in a fixed order: service initialised, then major version
                            // 3, then exclusive access. Each failure shows a message panel and is
                            // logged.
                            if (databaseManagerProxy.GetServiceInitialisationStatus() == ServiceInitialisationStatus.Complete)
                            {
                                Version serviceVersion = databaseManagerProxy.GetServiceVersion();
                                if (serviceVersion.Major == 3)
                                {
                                    try
                                    {
                                        // With RetryOpen false, an unreachable host fails quickly
                                        // into the catch block instead of retrying.
                                        databaseManagerProxy.RetryOpen = false;
                                        // Exclusive access must be held while the backup is
                                        // requested. The finally block yields it and unsubscribes
                                        // whether or not access was granted.
                                        if (databaseManagerProxy.GetExclusiveAccess(null) == false)
                                        {
                                            Log.Error("Backup meeting failed: Service Busy");
                                            HideLoadingPanel();
                                            ShowMessagePanel(Properties.Resources.DatabaseBackup, Properties.Resources.ServiceBusy);
                                        }
                                        else
                                        {
                                            // A non-zero handle identifies this backup in the
                                            // later completion event.
                                            _backupDatabaseHandle = databaseManagerProxy.BackupDatabase();
                                            if (_backupDatabaseHandle == 0)
                                            {
                                                HideLoadingPanel();
                                                ShowMessagePanel(Properties.Resources.DatabaseBackup, Properties.Resources.ServiceBusy);
                                                Log.Error("Backup meeting failed: Service Not reserved");
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        databaseManagerProxy.YieldExclusiveAccess(null);
                                        databaseManagerProxy.UnsubscribeFromAllTopics();
                                        databaseManagerProxy.Dispose();
                                    }

                                }
                                else
                                {
                                    HideLoadingPanel();
                                    ShowMessagePanel(Properties.Resources.DatabaseBackup, Properties.Resources.ServiceWrongVersion);
                                    Log.Error("Backup meeting failed: Service wrong version. Service version is : " + serviceVersion);
                                }
                            }
                            else
                            {
                                HideLoadingPanel();
                                ShowMessagePanel(Properties.Resources.DatabaseBackup, Properties.Resources.ServiceNotReady);
                                Log.Error("Backup meeting failed: Service not yet initialised");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        HideLoadingPanel();
                        // On failure the message panel is shown through Invoke on the UI thread.
                        // It uses OK mode, so ShowMessagePanel does not block there.
                        _dispatcher.Invoke(new Action(() =>
                        {
                            ShowMessagePanel(Talrelia.Modules.Properties.Resources.DatabaseBackup, string.Format(Properties.Resources.ErrorConnectingToHost, Properties.Settings.Default.CurrentServer));
                            Log.Error(string.Format("Could not backup meeting on host '{0}. Exception is: {1}", Properties.Settings.Default.CurrentServer, e.Message));
                        }), null);
                    }
                });
            }
        }

        /// <summary>
        /// Lets the user pick an existing backup file, starting in the backup directory. Only the
        /// Restore page is pushed here, carrying the file name; the restore itself runs when Next
        /// is pressed on that page with the new meeting name.
        /// </summary>
        public void ExecuteRestoreMeeting(object param)
        {
            _tempServerName = Talrelia.Modules.Properties.Settings.Default.CurrentServer;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = Properties.Resources.SelectFileToRestore;
            openFileDialog.CheckFileExists = true;
            openFileDialog.InitialDirectory = DBUtils.GetDatabaseBackupDirectory();
            openFileDialog.Filter = Properties.Resources.FilterDatabaseBackup;
            openFileDialog.FileName = String.Empty;
            bool? openFileDialogResult = openFileDialog.ShowDialog();

            if (openFileDialogResult.HasValue && openFileDialogResult.Value)
            {
                MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.Restore, BackupFileName = openFileDialog.FileName });
            }
        }

        /// <summary>
        /// Allows mirroring only when the plugin reports the backup service as accessible.
        /// Inaccessible and unlicensed states show an explanation instead, and any other state
        /// value does nothing.
        /// </summary>
        public void ExecuteMirrorMeeting(object param)
        {
            switch (_liveDBBackupPlugin.ServiceState)
            {
                case LiveDatabaseBackupServiceState.Inaccessible:
                    ShowMessagePanel(Properties.Resources.MirroringFailed, Properties.Resources.LiveDBBackupNotAccessibleMessage);
                    break;
                case LiveDatabaseBackupServiceState.Unlicensed:
                    ShowMessagePanel(Properties.Resources.MirroringFailed, Properties.Resources.LiveDBBackupNotLicensedMessage);
                    break;
                case LiveDatabaseBackupServiceState.Accessible:
                    // The flow starts from the saved server, which becomes the principal named in
                    // the result message.
                    _tempServerName = Talrelia.Modules.Properties.Settings.Default.CurrentServer;
                    MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.Mirror });
                    break;
            }


        }

        /// <summary>
        /// Keeps at most one monitor window. An open window is activated; otherwise a new one is
        /// built for the current server, and OnPopupClosed clears the field so the next call
        /// creates a fresh window. No window opens when the server setting is empty.
        /// </summary>
        public void ShowLDBMonitor(object param)
        {
            if (_ldbMonitorPopup != null)
            {
                _ldbMonitorPopup.Activate();
            }
            else
            {
                string hostname = Properties.Settings.Default.CurrentServer;
                if (!String.IsNullOrEmpty(hostname))
                {
                    _ldbMonitorPopup = new View.LDBPopupShellWindow(hostname, String.Format("net.tcp:\\\\{0}", hostname), _liveDBBackupPlugin);
                    _ldbMonitorPopup.PopupClosedEvent += new LDBPopupShellWindow.PopupClosed(OnPopupClosed);
                    _ldbMonitorPopup.Show();
                }
            }
        }

        /// <summary>
        /// Called by the popup when it closes, so ShowLDBMonitor no longer activates a closed
        /// window.
        /// </summary>
        public void OnPopupClosed()
        {
            _ldbMonitorPopup = null;
        }



        /// <summary>
        /// Pushes the Summary page for the saved server; ShowWizardPage then turns on the summary
        /// view.
        /// </summary>
        public void ExecuteSummaryMeeting(object param)
        {
            _tempServerName = Talrelia.Modules.Properties.Settings.Default.CurrentServer;
            MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.Summary });
        }

        #endregion

        #region privates

        /// <summary>
        /// Saves the chosen host, then reconnects every module to it. The service decides which
        /// meeting is current, so no database name is involved.
        /// </summary>
        private void JoinMeetingNextButtonPressed()
        {
            Log.Info("Join Meeting");

            CommitServerName();

            ConnectAllModulesToServices();
        }

        /// <summary>
        /// Runs on a worker task and asks the helper how accessible the named database is on the
        /// committed server. An accessible database opens directly. MirroringBehind opens only
        /// after the user confirms the warning. Anything else, including a null result, shows the
        /// MeetingInfo error text and aborts the helper.
        /// </summary>
        private void OpenExistingNextButtonPressed(string databaseName)
        {
            Log.Info("Open Existing Meeting");

            CommitServerName();

            try
            {
                _dbHelper.ServerName = Properties.Settings.Default.CurrentServer;
                _dbHelper.DatabaseName = databaseName;

                DatabaseAccessibility? dbAccessiblity = _dbHelper.GetDatabaseAccessibility();

                if (dbAccessiblity.HasValue && dbAccessiblity.Value == DatabaseAccessibility.ExistsAndIsAccessible)
                {
                    _database = _dbHelper.Database;
                    _dbHelper.Open();
                }
                else if (dbAccessiblity.HasValue && dbAccessiblity.Value == DatabaseAccessibility.MirroringBehind)
                {
                    // This worker blocks until the OKCancel panel is answered, and Cancel leaves
                    // the database unopened.
                    if (ShowMessagePanel(Talrelia.Modules.Properties.Resources.Open, Talrelia.Modules.Properties.Resources.MirrorRestoreWarning, MeetingMessageViewModel.MeetingMessageMode.OKCancel))
                    {
                        _database = _dbHelper.Database;
                        _dbHelper.Open();
                    }
                }
                else
                {
                    // Error reporting runs on the UI thread via Invoke. MeetingInfo is resolved
                    // from the container, then given the database and host so it can build the
                    // error text.
                    _dispatcher.Invoke(new Action(() =>
                    {
                        MeetingInfo mi = _container.Resolve<MeetingInfo>();
                        mi.Database = _dbHelper.Database;
                        mi.MeetingHost = Properties.Settings.Default.CurrentServer;
                        ShowMessagePanel(Talrelia.Modules.Properties.Resources.Open, mi.GetErrorString());
                        _dbHelper.Abort();
                    }), null);
                }
            }
            catch (Exception e)
            {
                _dispatcher.Invoke(new Action(() =>
                {
                    ShowMessagePanel(Talrelia.Modules.Properties.Resources.Open, string.Format(Properties.Resources.ErrorConnectingToHost, Properties.Settings.Default.CurrentServer));
                    Log.Error(string.Format("Could not open meeting '{0}' on host '{1}. Exception is: {2}", databaseName, Properties.Settings.Default.CurrentServer,  e.Message));
                    _dbHelper.Abort();
                }), null);
            }
        }

        /// <summary>
        /// Deletes every meeting checked in the list view model on the committed server. Connection
        /// failures hide the spinner, show a message, log, and abort the helper.
        /// </summary>
        private void DeleteNextButtonPressed()
        {
            CommitServerName();
            try
            {
                _dbHelper.ServerName = Properties.Settings.Default.CurrentServer;
                _dbHelper.Delete(_meetingListVM.CheckedItems);
            }
            catch (Exception e)
            {
                _dispatcher.Invoke(new Action(() =>
                {
                    HideLoadingPanel();
                    ShowMessagePanel(Talrelia.Modules.Properties.Resources.DeleteMeeting, string.Format(Properties.Resources.ErrorConnectingToHost, Properties.Settings.Default.CurrentServer));
                    Log.Error(string.Format("Could not delete meetings on host '{0}. Exception is: {1}", Properties.Settings.Default.CurrentServer, e.Message));
                    _dbHelper.Abort();
                }), null);
            }
        }

        /// <summary>
        /// Shared by CreateNew and Restore: both restore a backup file into a new database name
        /// using the page's BackupFileName. The title argument only changes the message box titles,
        /// so Restore pages show RestoreMeeting and create pages show CreateNewMeeting.
        /// </summary>
        private void CreateNewNextButtonPressed(string messageBoxTitle, string databaseName, string bakFilename)
        {
            CommitServerName();
            try
            {
                // The spinner goes up before the accessibility query, because reading
                // Database.Accessibility contacts the server.
                ShowLoadingPanel(Talrelia.Modules.Properties.Resources.ConnectingToHost, "");
                _dbHelper.ServerName = Properties.Settings.Default.CurrentServer;
                _dbHelper.DatabaseName = databaseName;
                // Only DoesNotExist proceeds, so an existing database is never overwritten.
                // Example: if "Q3Review" already exists, accessible or not, the
                // DatabaseAlreadyExists message names it and the helper is aborted.
                switch (_dbHelper.Database.Accessibility)
                {
                    case DatabaseAccessibility.DoesNotExist:
                        // _database is set before Restore starts, so later events and mirroring
                        // refer to the new database.
                        _database = _dbHelper.Database;
                        _dbHelper.Restore(bakFilename);
                        break;

                    case DatabaseAccessibility.ConnectionToServerFailed:
                        _dispatcher.Invoke(new Action(() =>
                        {
                            HideLoadingPanel();
                            ShowMessagePanel(messageBoxTitle, string.Format(Talrelia.Modules.Properties.Resources.ErrorConnectingToDatabaseOnHost, Properties.Settings.Default.CurrentServer));
                            // Logs both the database error and the accessibility error message,
                            // because either may explain why the server instance could not be
                            // reached.
                            Log.Error("Error: Could not open SQL instance on server " + Properties.Settings.Default.CurrentServer + ". Errors are: " + _dbHelper.Database.Error + "    and    " + _dbHelper.Database.AccessibilityErrorMessage);
                            _dbHelper.Abort();
                        }), null);
                        break;

                    case DatabaseAccessibility.ExistsAndIsAccessible:
                    case DatabaseAccessibility.ExistsAndIsNotAccessible:
                        _dispatcher.Invoke(new Action(() =>
                        {
                            HideLoadingPanel();
                            ShowMessagePanel(messageBoxTitle, string.Format(Talrelia.Modules.Properties.Resources.DatabaseAlreadyExists, databaseName));
                            _dbHelper.Abort();
                        }), null);
                        break;
                }
            }
            catch (Exception e)
            {
                _dispatcher.Invoke(new Action(() =>
                {
                    HideLoadingPanel();
                    ShowMessagePanel(messageBoxTitle, string.Format(Talrelia.Modules.Properties.Resources.ErrorConnectingToHost, Properties.Settings.Default.CurrentServer));
                    Log.Error(string.Format("Could not create meeting '{0}' on host '{1}. Exception is: {2}", databaseName, Properties.Settings.Default.CurrentServer, e.Message));
                    _dbHelper.Abort();
                }), null);
            }
        }

        /// <summary>
        /// Checks the mirror host from a worker task, then asks the plugin to set up live backup
        /// and waits for its completion or failure callback. It does nothing when the plugin is not
        /// accessible at the moment Next is pressed.
        /// </summary>
        private void MirrorMeetingOKButtonPressed(string mirroringServerName)
        {
            string messageString = string.Empty;
            if (_liveDBBackupPlugin.ServiceState == LiveDatabaseBackupServiceState.Accessible)
            {
                Task.Factory.StartNew(() =>
                {
                    // First check that the servers are on the same major version
                    DBUtils.MirroringAvailableEnum mirroringAvailable = DBUtils.MirroringAvailableEnum.MirroringNotAvailable;

                    try
                    {
                        // The spinner text stays visible through the whole request; the
                        // sub-message is updated as steps finish and by plugin progress.
                        ShowLoadingPanel(Talrelia.Modules.Properties.Resources.ConnectionToMirroringHost, "");
                        using (DatabaseManagerServiceProxy mirrorDBProxy = new DatabaseManagerServiceSendOnlyProxy("DatabaseManagerServiceClient", "net.tcp://" + mirroringServerName))
                        {
                            mirrorDBProxy.RetryOpen = false;
                            // The "master" database info is read only to learn the mirror server's
                            // version and its server name, which the plugin request needs.
                            Database mirrorDB = mirrorDBProxy.GetDatabaseInfo("master");

                            SetLoadingPanelSubMessage(string.Format(Talrelia.Modules.Properties.Resources.MirroringHostFound, mirroringServerName));

                            // Principal and mirror must share major and minor version, and the
                            // principal must be major 11 or higher. Example: 11.0 against 10.50
                            // gives the mismatch message, 10.50 against 10.50 gives the
                            // minimum-version message, and 11.0 against 11.0 is available.
                            if (_database.Version.Major != mirrorDB.Version.Major ||
                                _database.Version.Minor != mirrorDB.Version.Minor)
                            {
                                messageString = string.Format(CultureInfo.CurrentCulture, Properties.Resources.principleAndMirrorMustBeSameMajorVersion);
                            }
                            else if (_database.Version.Major < 11)
                            {
                                messageString = string.Format(CultureInfo.CurrentCulture, Properties.Resources.mirroringMinimumSQLVersionWarning, 11, _database.Version, mirrorDB.Version);
                            }
                            else
                            {
                                messageString = string.Empty;
                                mirroringAvailable = DBUtils.MirroringAvailableEnum.Available;
                            }

                            if (mirroringAvailable == DBUtils.MirroringAvailableEnum.Available)
                            {
                                _mirroringServer = mirroringServerName;
                                // The reset comes before the request so a signal from an earlier
                                // run cannot release this wait. The worker then blocks until a
                                // plugin callback sets the event.
                                _liveDatabaseBackupWaitEvent.Reset();
                                _liveDBBackupPlugin.RequestLiveBackup(_database.ServerName, mirroringServerName, mirrorDB.ServerName, _database.DatabaseName);
                                _liveDatabaseBackupWaitEvent.WaitOne();

                                HideLoadingPanel();
                                HideWizard();
                                // _mirroringCompletionError is null after the completed callback
                                // and holds the reason after the failed one.
                                if (_mirroringCompletionError == null)
                                {
                                    ShowMessagePanel(Properties.Resources.MirroringSuccessful, string.Format(CultureInfo.CurrentCulture, Properties.Resources.messageMirrorDatabaseSuccess, _database.DatabaseName, _tempServerName, _mirroringServer));
                                }
                                else
                                {
                                    ShowMessagePanel(Properties.Resources.MirroringFailed, string.Format(CultureInfo.CurrentCulture, Properties.Resources.exceptionMirrorDatabaseFailed, _database.DatabaseName, _tempServerName, _mirroringServer, _mirroringCompletionError));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the proxy or plugin becomes the panel text, prefixed
                        // so the user sees that an exception occurred.
                        mirroringAvailable = DBUtils.MirroringAvailableEnum.MirroringNotAvailable;
                        messageString = "Exception occured : " + ex.Message;
                        Log.Error("Exception occured in MirrorMeetingOKButtonPressed method: " + ex.ToString());
                    }
                    // On the failure path the spinner is hidden and the edit view is set back to
                    // Mirroring mode before the reason is shown.
                    if (mirroringAvailable != DBUtils.MirroringAvailableEnum.Available)
                    {
                        HideLoadingPanel();
                        _meetingEditVM.Mode = MeetingEditMode.Mirroring;
                        if (mirroringAvailable == DBUtils.MirroringAvailableEnum.MirroringNotAvailable && messageString == string.Empty)
                        {
                            messageString = string.Format(CultureInfo.CurrentCulture, Properties.Resources.NoDNSEntries, mirroringServerName);
                        }
                        else if (mirroringAvailable == DBUtils.MirroringAvailableEnum.LiveDatabaseBackupFailed)
                        {
                            messageString = string.Format(CultureInfo.CurrentCulture, Properties.Resources.LiveDatabaseBackupFailed);
                        }
                        ShowMessagePanel(Talrelia.Modules.Properties.Resources.MirroringFailed, messageString);
                    }
                    
                });
            }
        }

        /// <summary>
        /// Handles only the completion matching _backupDatabaseHandle, so unrelated backups are
        /// ignored. For a local server the produced file, payload.FileId used as a path, is moved
        /// straight to the chosen path. For a remote server it is pulled in chunks into a temp file
        /// that is then moved. Work runs on a task because the transfer can be long.
        /// </summary>
        private void OnDatabaseBackupComplete(DatabaseBackupCompletedEventPayload payload)
        {
            if (payload.BackupHandle == this._backupDatabaseHandle)
            {
                Task.Factory.StartNew(() =>
                {
                    if (payload.Success == true)
                    {
                        try
                        {
                            ShowLoadingPanel(Properties.Resources.BackingUpMeeting, Properties.Resources.TransferringFile);

                            // The saved server decides the route. A local server shares the file
                            // system, so no transfer over the proxy is needed.
                            if (IsLocalMachine(Properties.Settings.Default.CurrentServer))
                            {
                                System.IO.File.Move(payload.FileId, saveDialog.FileName);
                                HideLoadingPanel();
                                ShowMessagePanel(Talrelia.Modules.Properties.Resources.DatabaseBackup, Properties.Resources.BackupComplete);
                            }
                            else
                            {
                                // The remote route repeats the initialisation and version 3 checks
                                // before reading any bytes.
                                using (DatabaseManagerServiceProxy databaseManagerProxy = new DatabaseManagerServiceSendOnlyProxy("DatabaseManagerServiceClient", "net.tcp://" + Properties.Settings.Default.CurrentServer))
                                {
                                    databaseManagerProxy.RetryOpen = false;
                                    if (databaseManagerProxy.GetServiceInitialisationStatus() == ServiceInitialisationStatus.Complete)
                                    {
                                        Version serviceVersion = databaseManagerProxy.GetServiceVersion();
                                        if (serviceVersion.Major == 3)
                                        {
                                            // Bytes go to a temp file first, and it is moved to
                                            // the user's path only after the loop finishes. A
                                            // failed transfer therefore leaves no partial file at
                                            // the chosen location.
                                            string tempFileName = Path.GetTempFileName();
                                            using (FileStream tempFileStream = new FileStream(tempFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                                            {
                                                BinaryWriter bw = new BinaryWriter(tempFileStream);
                                                long offsetIntmpFile = 0;
                                                // Each call asks for the bytes at the running
                                                // offset, and an empty chunk ends the loop. Example:
                                                // if the service returns 1 MB chunks, a 2.5 MB file
                                                // is read at offsets 0, 1 MB and 2 MB, and the read
                                                // at 2.5 MB comes back empty.
                                                while (true)
                                                {
                                                    byte[] readBuffer = databaseManagerProxy.ReadFileChunk(payload.FileId, offsetIntmpFile);
                                                    if (readBuffer == null || readBuffer.Length == 0)
                                                        break;
                                                    offsetIntmpFile += readBuffer.Length;
                                                    bw.Write(readBuffer);
                                                }
                                            }
                                            // The move happens after the using block has closed
                                            // the stream, so the temp file is no longer locked.
                                            File.Move(tempFileName, saveDialog.FileName);
                                            HideLoadingPanel();
                                            ShowMessagePanel(Talrelia.Modules.Properties.Resources.DatabaseBackup, Properties.Resources.BackupComplete);
                                        }
                                        else
                                        {
                                            HideLoadingPanel();
                                            ShowMessagePanel(Properties.Resources.DatabaseBackup, Properties.Resources.ServiceWrongVersion);
                                            Log.Error("Backup failed: Service wrong version. Service version is : " + serviceVersion);
                                        }
                                    }
                                    else
                                    {
                                        HideLoadingPanel();
                                        ShowMessagePanel(Talrelia.Modules.Properties.Resources.DatabaseBackup, Properties.Resources.ServiceNotReady);
                                        Log.Error("Backup failed: Service not yet initialised");
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            HideLoadingPanel();
                            ShowMessagePanel(Properties.Resources.DatabaseBackup, string.Format(Properties.Resources.BackupFailed, Properties.Settings.Default.CurrentServer, e.Message));
                            if (e != null)
                            {
                                Talrelia.Diagnostics.Log.Error("Exception occured in OnDatabaseBackupComplete - " + e.Message);
                            }
                        }
                    }
                    else
                    {
                        HideLoadingPanel();
                        // A failed backup reports the service's own error text in the BackupFailed
                        // message.
                        ShowMessagePanel(Properties.Resources.DatabaseBackup, string.Format(Properties.Resources.BackupFailed, Properties.Settings.Default.CurrentServer, payload.Error));
                    }
                });
            }
        }

        /// <summary>
        /// Aborts the helper and, on a worker task, tears down the UIs, restarts the wizard and
        /// reports the lost meeting with its display name and host. _database is cleared only after
        /// the message, because GetDatabaseDisplayName reads it.
        /// </summary>
        private void OnDatabaseManagerProxyFaulted(object o)
        {
            Talrelia.Diagnostics.Log.Info("MeetingManagerViewModel - OnDatabaseManagedProxyFaulted");

            // Only send if database is not null - this is to prevent this from happening when the service first opens
            if (_database != null)
            {
                _dbHelper.Abort();
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The wizard is emptied first, so DisplayWizardFromStart begins from a
                        // clean stack.
                        HideWizard();
                        DisconnectUIs();
                        HideLoadingPanel();

                        DisplayWizardFromStart(); // will display before the message box appears

                        ShowMessagePanel(Properties.Resources.LostConnectionToMeeting, string.Format(Properties.Resources.LostConnectionText, GetDatabaseDisplayName(), Properties.Settings.Default.CurrentServer));

                        _database = null;
                    }
                    catch (Exception e)
                    {
                        Log.Error("*-*-*-*- PRISM Modules - Service UI.OnDatabaseManagerProxyFaulted: " + e.ToString());
                    }
                });
            }
        }

        /// <summary>
        /// Calls ConnectToServices directly, not through Initialise. It therefore runs on the
        /// thread that delivered the event, including any 2-second retry sleeps.
        /// </summary>
        private void OnDatabaseManagerProxyReconnected(object o)
        {
            ConnectToServices();
        }

        /// <summary>
        /// Another party opened a meeting, so any local helper operation is aborted. The reported
        /// database is adopted, and all modules reconnect to the saved server on a worker task.
        /// </summary>
        private void OnServicesHaveOpenedMeetingSuccessfully(Database database)
        {
            _dbHelper.Abort();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ShowLoadingPanel(Properties.Resources.OpeningMeeting, Properties.Resources.MeetingChangedRemotely);

                    _database = database;
                    HideWizard();
                    ConnectAllModulesToServices();
                    HideLoadingPanel();
                }
                catch (Exception e)
                {
                    Talrelia.Diagnostics.Log.Error("*-*-*-*- Exception in OnServicesHaveOpenedMeetingSuccessfully: " + e.ToString());
                }
            });
        }

        /// <summary>
        /// A null payload only aborts the helper. Otherwise the database is adopted so the error
        /// text describes it, the UIs are disconnected, the wizard restarts, and the MeetingInfo
        /// error is shown.
        /// </summary>
        private void OnDatabaseInaccessible(Database database)
        {
            _dbHelper.Abort();
            if (database != null)
            {
                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            ShowLoadingPanel(Properties.Resources.OpeningMeeting, Properties.Resources.MeetingChangedRemotely);

                            _database = database;

                            HideWizard();
                            DisconnectUIs();
                            HideLoadingPanel();

                            DisplayWizardFromStart(); // will display before the message box appears

                            // Unlike the open path, MeetingInfo is built directly from the event
                            // aggregator rather than resolved from the container.
                            MeetingInfo mi = new MeetingInfo(_eventAggregator) { Database = _database, MeetingHost = Properties.Settings.Default.CurrentServer };
                            ShowMessagePanel(Talrelia.Modules.Properties.Resources.ActionFailed, mi.GetErrorString());
                        }
                        catch (Exception e)
                        {
                            Log.Error("*-*-*-*- PRISM Modules - Service UI.OnDatabaseInaccessible: " + e.ToString());
                        }
                    });
            }
        }
        
        /// <summary>
        /// Clears the current database, disconnects the UIs and restarts the wizard, without
        /// showing any message.
        /// </summary>
        private void OnDatabaseClosed(object o)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ShowLoadingPanel(Properties.Resources.OpeningMeeting, Properties.Resources.MeetingChangedRemotely);

                    _database = null;

                    HideWizard();
                    DisconnectUIs();
                    HideLoadingPanel();

                    DisplayWizardFromStart(); // will display before the message box appears
                }
                catch (Exception e)
                {
                    Log.Error("*-*-*-*- Exception in OnDatabaseClosed: " + e.ToString());
                }
            });
        }

        /// <summary>
        /// Clears the wizard, then disconnects and reconnects all modules to the saved server,
        /// which also refreshes _database. If that database is accessible it returns with the
        /// wizard hidden. Otherwise it restarts the wizard and shows the MeetingInfo error for the
        /// database. The lock on this is re-entered by the nested helpers, which is allowed because
        /// Monitor locks are reentrant.
        /// </summary>
        private void ConnectAllModulesToServices()
        {
            lock (this)
            {
                HideWizard();
                DisconnectUIsAndProxyModules();
                ConnectUIsAndProxyModules(Properties.Settings.Default.CurrentServer);

                string messageBoxText = string.Empty;

                try
                {
                    // Only an ExistsAndIsAccessible database counts as connected. A null or other
                    // state falls through to the error message.
                    if (_database != null && _database.Accessibility == DatabaseAccessibility.ExistsAndIsAccessible)
                    {
                        HideWizard();
                        return;
                    }
                    MeetingInfo mi = new MeetingInfo(_eventAggregator) { Database = _database, MeetingHost = Properties.Settings.Default.CurrentServer };

                    messageBoxText = mi.GetErrorString();
                }
                catch (Exception e)
                {
                    // If building the error text throws, messageBoxText stays empty, and the
                    // wizard still restarts and shows an empty OK panel.
                    Log.Error("ERROR during ConnectAllModulesToServices(2) : " + e);
                }

                // Make sure we pop the wizard back to the top
                HideLoadingPanel();
                DisplayWizardFromStart();
                // Shown after the restart, so the message sits on top of the first page. It uses
                // OK mode and does not block while the lock is held.
                ShowMessagePanel(Talrelia.Modules.Properties.Resources.Open, messageBoxText);
            }
        }

        /// <summary>
        /// Hides the current page, then dispatches on it while it is still on the stack, using Peek
        /// rather than Pop. Open, delete, create and restore run on worker tasks with the context
        /// as the database name, while ChangeHost and Mirror take it as a host name. For a message
        /// panel, OK behaves like Back, while question modes release the waiting worker, which pops
        /// the page itself.
        /// </summary>
        private void OnNextButtonPressed(string context)
        {
            HideTopPage();
            
            // topPage is captured for the lambdas, so its BackupFileName stays reachable even if
            // the stack changes before the task runs.
            WizardState topPage = (WizardState)_wizardStack.Peek();
            switch (topPage.WizardPage)
            {
                case WizardState.WizardPageEnum.Join: 
                    // The stack is cleared before connecting, because ConnectAllModulesToServices
                    // may restart the wizard from its first page.
                    _wizardStack.Clear();
                    JoinMeetingNextButtonPressed();
                    break;

                case WizardState.WizardPageEnum.OpenExisting:
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            OpenExistingNextButtonPressed(context);
                        }
                        catch (Exception e)
                        {
                            Log.Error("*-*-*-*- Exception in OnNextButtonPressed: " + e.ToString());
                        }
                    });
                    break;

                case WizardState.WizardPageEnum.Delete:
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            DeleteNextButtonPressed();
                        }
                        catch (Exception e)
                        {
                            Log.Error("*-*-*-*- Exception in OnNextButtonPressed: " + e.ToString());
                        }
                    });
                    break;

                case WizardState.WizardPageEnum.CreateNew:
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            CreateNewNextButtonPressed(Talrelia.Modules.Properties.Resources.CreateNewMeeting, context, topPage.BackupFileName);
                        }
                        catch (Exception e)
                        {
                            Log.Error("*-*-*-*- Exception in OnNextButtonPressed: " + e.ToString());
                        }
                    });
                    break;

                case WizardState.WizardPageEnum.Restore:
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            CreateNewNextButtonPressed(Talrelia.Modules.Properties.Resources.RestoreMeeting, context, topPage.BackupFileName);
                        }
                        catch (Exception e)
                        {
                            Log.Error("*-*-*-*- Exception in OnNextButtonPressed: " + e.ToString());
                        }
                    });
                    break;

                // ChangeHost only tests the host. _tempServerName changes only on success, and
                // nothing is saved until a later Next commits it.
                case WizardState.WizardPageEnum.ChangeHost: TryToConnectToHost(context);
                    break;

                case WizardState.WizardPageEnum.MessagePanel:
                    switch (_meetingMessageVM.Mode)
                    {
                        case MeetingMessageViewModel.MeetingMessageMode.OK:
                            OnBackButtonPressed(context);
                            break;
                        case MeetingMessageViewModel.MeetingMessageMode.OKCancel:
                        case MeetingMessageViewModel.MeetingMessageMode.YesNo:
                            // This only signals. The page is removed by the ShowMessagePanel call
                            // that is waiting for the answer.
                            _messagePanelResponseAvailable.Set();
                            break;
                    }
                    break;

                case WizardState.WizardPageEnum.Mirror:
                    MirrorMeetingOKButtonPressed(context);
                    break;
            }
        }

        /// <summary>
        /// For a list page on top, assigns that page's list mode to the list view model again;
        /// every other page is ignored. An empty stack does nothing.
        /// </summary>
        private void OnRetryButtonPressed(string context)
        {
            if (_wizardStack.Count > 0)
            {
                switch (((WizardState)_wizardStack.Peek()).WizardPage)
                {
                    case WizardState.WizardPageEnum.Join:
                        _meetingListVM.Mode = MeetingListMode.Join;
                        break;

                    case WizardState.WizardPageEnum.OpenExisting:
                        _meetingListVM.Mode = MeetingListMode.OpenExisting;
                        break;

                    case WizardState.WizardPageEnum.Delete:
                        _meetingListVM.Mode = MeetingListMode.Delete;
                        break;

                    default:
                        break;
                }
            }
        }

         /// <summary>
         /// Pushes ChangeHost over the current page, so Back, or a successful host test, returns to
         /// that page.
         /// </summary>
         private void OnChangeHostButtonPressed(string context)
         {
             MoveToNewPage(new WizardState { WizardPage = WizardState.WizardPageEnum.ChangeHost });
         }

        /// <summary>
        /// Pops the top page and re-shows the one below. It assumes a non-empty stack, since Peek
        /// and Pop on an empty Stack throw InvalidOperationException.
        /// </summary>
        private void OnBackButtonPressed(string context)
        {
            HideTopPage();
            _wizardStack.Pop();
            ShowWizardPage();
        }

        /// <summary>
        /// Projects the top WizardState onto its child view model. In silent mode nothing is shown
        /// but the stack is kept, and leaving silent mode calls this again. List pages are only set
        /// up when the list is not already in that mode. Edit pages copy back the text HideTopPage
        /// saved, so returning to a page keeps what the user typed.
        /// </summary>
        private void ShowWizardPage()
        {
            if (_wizardStack.Count > 0 && _behaviour.IsSlientMode == false)
            {
                WizardState ws = (WizardState)_wizardStack.Peek();
                // Back is offered only when a page lies below. Example: Join opened from the
                // manager page gives a stack of two, so it can go back, whereas Join as the
                // JoinOnly start page cannot.
                bool canGoBack = _wizardStack.Count > 1;

                switch (ws.WizardPage)
                {
                    case WizardState.WizardPageEnum.MeetingManager: 
                        IsRequestingMeeting = true;
                        // The manager page's closability travels in its WizardState, so the same
                        // page can be closable in one mode and not in another.
                        IsMeetingManagementViewClosable = ws.MeetingManagementViewClosable;
                        break;

                    case WizardState.WizardPageEnum.Join:
                        if (_meetingListVM.Mode != MeetingListMode.Join)
                        {
                            _meetingListVM.ServerName = _tempServerName;
                            _meetingListVM.Mode = MeetingListMode.Join;
                            _meetingListVM.CanGoBack = canGoBack;
                        }
                        break;

                    case WizardState.WizardPageEnum.OpenExisting:
                        if (_meetingListVM.Mode != MeetingListMode.OpenExisting)
                        {
                            _meetingListVM.ServerName = _tempServerName;
                            _meetingListVM.Mode = MeetingListMode.OpenExisting;
                            _meetingListVM.CanGoBack = canGoBack;
                        }
                        break;

                    case WizardState.WizardPageEnum.Delete:
                        if (_meetingListVM.Mode != MeetingListMode.Delete)
                        {
                            _meetingListVM.ServerName = _tempServerName;
                            _meetingListVM.Mode = MeetingListMode.Delete;
                            _meetingListVM.CanGoBack = canGoBack;
                        }
                        break;

                    case WizardState.WizardPageEnum.ChangeHost:
                        _meetingEditVM.ServerName = _tempServerName;
                        _meetingEditVM.Mode = MeetingEditMode.MeetingHost;
                        _meetingEditVM.TextBoxText = ws.TextBoxText;
                        _meetingEditVM.CanGoBack = canGoBack;
                        break;

                    case WizardState.WizardPageEnum.CreateNew:
                        _meetingEditVM.ServerName = _tempServerName;
                        _meetingEditVM.Mode = MeetingEditMode.CreateMeeting;
                        _meetingEditVM.TextBoxText = ws.TextBoxText;
                        // Create, Restore and Mirror never offer Back, whatever the stack depth.
                        _meetingEditVM.CanGoBack = false;
                        break;
                    case WizardState.WizardPageEnum.Restore:
                        _meetingEditVM.ServerName = _tempServerName;
                        _meetingEditVM.Mode = MeetingEditMode.RestoreMeeting;
                        _meetingEditVM.TextBoxText = ws.TextBoxText;
                        _meetingEditVM.CanGoBack = false;
                        // Only the Restore page changes the Next button text, setting it to OK.
                        _meetingEditVM.NextButtonText = Properties.Resources.OK;
                        break;

                    case WizardState.WizardPageEnum.MessagePanel:
                        // The message view model's Mode is taken from the page, and
                        // OnNextButtonPressed later reads it to decide between going back and
                        // signalling an answer.
                        _meetingMessageVM.IsShowingMessage = true;
                        _meetingMessageVM.Title = ws.Title;
                        _meetingMessageVM.MessageText = ws.TextBoxText;
                        _meetingMessageVM.Mode = ws.Mode;
                        break;

                    case WizardState.WizardPageEnum.Mirror:
                        _meetingEditVM.ServerName = _tempServerName;
                        _meetingEditVM.Mode = MeetingEditMode.Mirroring;
                        _meetingEditVM.TextBoxText = ws.TextBoxText;
                        _meetingEditVM.CanGoBack = false;
                        break;

                    case WizardState.WizardPageEnum.Summary:
                        _meetingSummaryVM.ServerName = _tempServerName;
                        _meetingSummaryVM.IsShowingSummary = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Resets the child view model of the top page without popping it, and copies the edit text
        /// into the WizardState so ShowWizardPage can restore it. Callers push or pop afterwards.
        /// Setting modes to None also feeds the frame visibility check.
        /// </summary>
        private void HideTopPage()
        {
            WizardState ws = (WizardState)_wizardStack.Peek();

            switch (ws.WizardPage)
            {
                case WizardState.WizardPageEnum.MeetingManager: 
                    IsRequestingMeeting = false;
                    break;

                case WizardState.WizardPageEnum.Join:
                case WizardState.WizardPageEnum.OpenExisting:
                case WizardState.WizardPageEnum.Delete:
                    _meetingListVM.Mode = MeetingListMode.None;
                    break;

                case WizardState.WizardPageEnum.ChangeHost:
                case WizardState.WizardPageEnum.CreateNew:
                case WizardState.WizardPageEnum.Restore:
                case WizardState.WizardPageEnum.Mirror:
                    // The WizardState entry is a reference held by the stack, so this saved text
                    // survives until the page is shown again.
                    ws.TextBoxText = _meetingEditVM.TextBoxText;
                    _meetingEditVM.Mode = MeetingEditMode.None;
                    break;
                case WizardState.WizardPageEnum.MessagePanel:
                    _meetingMessageVM.IsShowingMessage = false;
                    break;
                case WizardState.WizardPageEnum.Summary:
                    _meetingSummaryVM.IsShowingSummary = false;
                    break;
            }
        }

        /// <summary>
        /// Tests a host from a worker task: the service must be initialised, report major version
        /// 3, and answer GetCurrentDatabase. On success the host becomes _tempServerName on the UI
        /// thread and the wizard goes back to the previous page. Any failure shows a message about
        /// the host.
        /// </summary>
        private void TryToConnectToHost(string hostname)
        {
            // The spinner is started on the calling thread before the task, so its text is in
            // place before the proxy call begins.
            ShowLoadingPanel(Talrelia.Modules.Properties.Resources.ConnectingToHost, "");
            Task.Factory.StartNew(() =>
            {
                try
                {
                    using(DatabaseManagerServiceProxy databaseManagerProxy = new DatabaseManagerServiceSendOnlyProxy("DatabaseManagerServiceClient", "net.tcp://" + hostname))
                    {
                        databaseManagerProxy.RetryOpen = false;
                        if (databaseManagerProxy.GetServiceInitialisationStatus() == ServiceInitialisationStatus.Complete)
                        {
                            Version serviceVersion = databaseManagerProxy.GetServiceVersion();
                            if (serviceVersion.Major == 3)
                            {
                                databaseManagerProxy.GetCurrentDatabase(); // This will throw an exception if the connection was unsuccessful
                                HideLoadingPanel();
                                _dispatcher.Invoke(new Action(() =>
                                {
                                    // Both the assignment and the Back navigation run on the UI
                                    // thread, so the page below is shown with the new host name.
                                    _tempServerName = hostname;
                                    OnBackButtonPressed(null);
                                }), null);
                            }
                            else
                            {
                                HideLoadingPanel();
                                ShowMessagePanel(Properties.Resources.ConnectToHost, Properties.Resources.ServiceWrongVersion);
                                Talrelia.Diagnostics.Log.Error("connect to meeting failed: Service wrong version. Service version is : " + serviceVersion);
                            }
                        }
                        else
                        {
                            HideLoadingPanel();
                            ShowMessagePanel(Talrelia.Modules.Properties.Resources.ConnectToHost, Talrelia.Modules.Properties.Resources.ServiceNotReady);
                            Log.Error("connect to failed: Service not yet initialised");
                        }
                    }
                }
                catch
                {
                    HideLoadingPanel();
                    _meetingEditVM.Mode = MeetingEditMode.MeetingHost;
                    ShowMessagePanel(Talrelia.Modules.Properties.Resources.ConnectToHost, string.Format(Properties.Resources.ErrorConnectingToHost, hostname));
                }
            });
        }

        /// <summary>
        /// Saves the wizard's host into user settings. Every Next handler for an operation calls
        /// this first, because the helper and proxies read the server from settings.
        /// </summary>
        private void CommitServerName()
        {
            Properties.Settings.Default.CurrentServer = _tempServerName;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Stops any running ConnectToServices retry loop and publishes MeetingDisconnectedEvent.
        /// It then clears the plugin endpoint outside the lock.
        /// </summary>
        private void DisconnectUIs()
        {
            lock (this)
            {
                _continueTryingToConnectToServices = false;

                Log.Info("...Sending MeetingDisconnectedEvent");
                SetLoadingPanelSubMessage(Properties.Resources.DetatchingFromOldMeeting);
                _eventAggregator.GetEvent<MeetingDisconnectedEvent>().Publish(null);
            }
            _liveDBBackupPlugin.SetEndpointAddress(string.Empty);
        }

        /// <summary>
        /// A null server means there is no endpoint, and subscribers receive the value exactly as
        /// passed.
        /// </summary>
        private void SendEndpointChanged(string server)
        {
            lock (this)
            {
                Log.Info("...Sending EndpointAddressChangedEvent (" + server + ")");
                SetLoadingPanelSubMessage(Properties.Resources.DisconnectingFromMeetingHost);
                _eventAggregator.GetEvent<EndpointAddressChangedEvent>().Publish(server);
            }
        }

        private void ConnectUIs(string serverName, Database db)
        {
            lock (this)
            {
                SetLoadingPanelSubMessage(Properties.Resources.OpeningUI);
                _eventAggregator.GetEvent<MeetingConnectedEvent>().Publish(new MeetingConnectedData { ServerName = serverName, Database =  db } );
            }
            _liveDBBackupPlugin.SetEndpointAddress(String.Format("net.tcp://{0}", serverName));
        }

        /// <summary>
        /// Tries to connect only when the startup mode is Always, or AttemptConnectionIfLocal with
        /// a local saved server. It then polls every 2 seconds until the service is initialised,
        /// reports major version 3 and has an accessible current database, and then connects all
        /// modules. A wrong version or an inaccessible database stops the loop. Connection errors
        /// and an uninitialised service are retried, except in PromptIfNotConnected mode, which
        /// makes one attempt and then shows the wizard.
        /// </summary>
        private void ConnectToServices()
        {
            if (_behaviour.StartupMode == MeetingManagerStartupModeEnum.Always ||
            (_behaviour.StartupMode == MeetingManagerStartupModeEnum.AttemptConnectionIfLocal &&
             IsLocalMachine(Properties.Settings.Default.CurrentServer)))
            {
                try
                {
                    // Only the prompting mode shows a spinner, since other modes keep retrying in
                    // the background without one.
                    if (_behaviour.StartupPromptMode == MeetingManagerStartupPromptModeEnum.PromptIfNotConnected)
                    {
                        ShowLoadingPanel(Properties.Resources.ConnectingToHost, "");
                    }

                    _continueTryingToConnectToServices = true;
                    // The flag is also cleared by Dispose and DisconnectUIs, which ends the loop
                    // at the next check after the current sleep.
                    while (_continueTryingToConnectToServices)
                    {
                        using (DatabaseManagerServiceProxy databaseManagerProxy = new DatabaseManagerServiceSendOnlyProxy("DatabaseManagerServiceClient", "net.tcp://" + Properties.Settings.Default.CurrentServer))
                        {
                            databaseManagerProxy.RetryOpen = false;
                            try
                            {
                                if (databaseManagerProxy.GetServiceInitialisationStatus() == ServiceInitialisationStatus.Complete)
                                {
                                    if (databaseManagerProxy.GetServiceVersion().Major == 3)
                                    {
                                        Database db = databaseManagerProxy.GetCurrentDatabase();
                                        if (db.Accessibility == DatabaseAccessibility.ExistsAndIsAccessible)
                                        {
                                            _database = db;
                                            ConnectAllModulesToServices();
                                            HideLoadingPanel();
                                            // Success returns before the final prompt block, so no
                                            // wizard is shown after a connection.
                                            return;
                                        }
                                        else
                                        {
                                            Log.Error("Meeting Mgmt: Database NOT accessible. Will not retry");
                                            _continueTryingToConnectToServices = false;
                                        }
                                    }
                                    else
                                    {
                                        Log.Error("Meeting Mgmt: Services wrong version. Will not retry.");
                                        _continueTryingToConnectToServices = false;
                                    }
                                }
                                else
                                {
                                    // An uninitialised service leaves the flag set, so the loop
                                    // tries again after the sleep unless prompting mode stops it.
                                    Log.Error("Meeting Mgmt: Services are not yet initialised.");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error("Meeting Mgmt: Can't connect to services : " + e.Message);
                            }
                        }
                        // Prompting mode allows exactly one attempt, so the user is asked promptly
                        // instead of waiting on retries.
                        if (_behaviour.StartupPromptMode == MeetingManagerStartupPromptModeEnum.PromptIfNotConnected)
                        {
                            _continueTryingToConnectToServices = false;
                        }
                        if (_continueTryingToConnectToServices == false)
                        {
                            Log.Verbose("Exiting ConnectToServices thread.");
                            break;
                        }
                        Thread.Sleep(2000);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Exception in ConnectToServices : " + e);
                }
            }
            // This block is reached after a failure, after the loop ends, or when the startup mode
            // skipped connecting. In PromptIfNotConnected mode the wizard then opens at its first
            // page.
            if (_behaviour.StartupPromptMode == MeetingManagerStartupPromptModeEnum.PromptIfNotConnected)
            {
                HideLoadingPanel();
                DisplayWizardFromStart();
            }
        }

        /// <summary>
        /// Entering silent mode hides the top page and the spinner but keeps the stack and
        /// _loadingPanelShouldBeDisplayed. Leaving silent mode re-shows the top page and, if it is
        /// still due, the spinner.
        /// </summary>
        private void MeetingManagerBehaviour_IsSilentModeChanged(object sender, System.EventArgs e)
        {
            _dispatcher.Invoke(new Action(() =>
            {
                if (_behaviour.IsSlientMode == true)
                {
                    if (_wizardStack.Count > 0)
                    {
                        HideTopPage();
                    }
                    if (_loadingPanelShouldBeDisplayed == true)
                    {
                        _loadingPanel.IsLoading = false;
                    }
                }
                else
                {
                    ShowWizardPage();
                    if (_loadingPanelShouldBeDisplayed == true)
                    {
                        _loadingPanel.IsLoading = true;
                    }
                }
            }), null);
        }

        /// <summary>
        /// Decides whether the frame window should be visible: true while any wizard part or the
        /// spinner is showing, false otherwise, and publishes the result. It runs through Invoke
        /// because it reads view model state owned by the UI thread.
        /// </summary>
        private void OnMeetingManagerFrameWindowVisibilityChanged(object param)
        {
            _dispatcher.Invoke(new Action(() =>
            {
                if (IsRequestingMeeting ||
                    _meetingEditVM.Mode != MeetingEditMode.None ||
                    _meetingListVM.Mode != MeetingListMode.None ||
                    _meetingMessageVM.IsShowingMessage ||
                    _meetingSummaryVM.IsShowingSummary ||
                    _loadingPanel.IsLoading)
                {
                    _eventAggregator.GetEvent<MeetingMgrFrameWindowVisibilityChanged>().Publish(true);
                }
                else
                {
                    _eventAggregator.GetEvent<MeetingMgrFrameWindowVisibilityChanged>().Publish(false);
                }
            }), null);
        }


         /// <summary>
         /// Hides the top page and empties the whole stack, like HideWizard but assuming the stack
         /// is not empty.
         /// </summary>
         private void Close(object o)
         {
            HideTopPage();
            _wizardStack.Clear();
        }
        
        private bool CanClose(object o)
        {
            return true;
        }

        /// <summary>
        /// Set true at the start of ConnectToServices. It is cleared by Dispose, DisconnectUIs,
        /// non-retryable failures and prompting mode.
        /// </summary>
        private bool _continueTryingToConnectToServices = false;
        private bool _isMeetingManagementViewClosable;



        /// <summary>
        /// The reason is recorded before the event is set, so the mirroring worker sees it as soon
        /// as WaitOne returns.
        /// </summary>
        private void HandleStartLiveBackupFailedEvent(string reason)
        {
            _mirroringCompletionError = reason;
            _liveDatabaseBackupWaitEvent.Set();
        }

        /// <summary>
        /// WaitOne(0) checks the event without blocking. While it is unset a mirroring request is
        /// in progress and progress text goes to the loading panel; once it is set, late progress
        /// is ignored.
        /// </summary>
        private void HandleInitialSetupProgressStatusEvent(string progress)
        {
            if (!_liveDatabaseBackupWaitEvent.WaitOne(0))
            {
                // We must be running the possible transfer of DB file - update the msg text
                SetLoadingPanelSubMessage(progress);
            }
        }

        /// <summary>
        /// Clears any earlier error before releasing the worker, so a previous failure is not
        /// reported again.
        /// </summary>
        private void HandleStartLiveBackupCompletedEvent()
        {
            _mirroringCompletionError = null;
            _liveDatabaseBackupWaitEvent.Set();
        }

        /// <summary>
        /// Result of the last live backup setup: null on success, otherwise the failure reason.
        /// </summary>
        private string _mirroringCompletionError = null;
        /// <summary>
        /// Single monitor window instance, or null when none is open.
        /// </summary>
        LDBPopupShellWindow _ldbMonitorPopup = null;

        #endregion
    }
}
