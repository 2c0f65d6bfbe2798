/*
 * Keeps a live picture of the handsets, base stations and satellites reported by a connector hub
 * and sends the user's commands back to it through a management proxy. A hub connection event with
 * a valid state builds the proxy, which then pushes subscribed events into OnEvent; these are
 * marshalled to the UI dispatcher and merged into observable collections under a shared lock.
 * After each merge the statistics, index warnings and command availability are recomputed. All
 * command handlers and most display properties depend on the _connected flag, which only the
 * subscribed and faulted events change. Modal dialogs handle network ID, radio sequence,
 * reindexing and satellite address entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using ConnectorManagementAPI;
using ConnectorManagementAPIProxy;
using Talrelia.CALExtensions;
using Talrelia.Modules.Shared.Events;
using Talrelia.MultiSelectCollectionView;
using Talrelia.MVVM;
using Talrelia.SystemManager.HandsetManager.Properties;
using Talrelia.SystemManager.HandsetManager.View;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using SatelliteConnectionManager;
using SubscriptionServices;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    /// <summary>
    /// Serves as the shared view model of the main view, both handset views, both base station
    /// views and the satellites view, and acts as the event sink handed to the proxy, which is why
    /// it implements the subscription callback and disposes the proxy.
    /// </summary>
    public class HandsetManagerViewModel : ViewModelBase, IHandsetManagerViewModel, IMenuModel, ISubscriptionEvent, IDisposable
    {
        private const string ThisModule = "HandsetManager";
        /// <summary>
        /// Set by HandleConnected and cleared by HandleDisconnected; while false, the counters read
        /// 0, the alarm message reads null, ErrorText becomes visible, and every command's
        /// CanExecute returns false.
        /// </summary>
        private bool _connected;
        private bool _advancedViewShown;
        private string _errorMessage;
        private IRegionManager _regionManager;
        private IUnityContainer _container;
        private IEventAggregator _eventAggregator;
        private ConnectorManagementProxy _connectorManagementProxy;
        private DelegateCommand<object> _purgeDisconnectedHandsetsCommand;
        private DelegateCommand<object> _cancelFindCommand;
        private DelegateCommand<object> _findAllHandsetsCommand;
        private DelegateCommand<object> _alarmsOffCommand;
        private DelegateCommand<object> _alarmsWhenOutOfRangeCommand;
        private DelegateCommand<object> _powerOffCommand;
        private DelegateCommand<object> _findHandsetByBuzzCommand;
        private DelegateCommand<object> _findHandsetByFlashCommand;
        private DelegateCommand<object> _findHandsetByFlashAndBuzzCommand;
        private DelegateCommand<object> _setNetworkIDCommand;
        private DelegateCommand<object> _setRadioSequenceCommand;
        private DelegateCommand<object> _reindexHandsetsCommand;
        private DelegateCommand<object> _analyzeIndexesCommand;
        private DelegateCommand<object> _configureSatellitesCommand;
        /// <summary>
        /// Guards the handset and base station collections during merges, index scans and analysis;
        /// OnEvent also takes it around each dispatched update, and the nested locks below re-enter
        /// it on the same thread.
        /// </summary>
        private readonly object listLockObject = new object();
        private string _alarmsStatusMessage;
        private bool _showDuplicateIndexesMessage;
        private bool _showUnsetIndexesMessage;
        /// <summary>
        /// Raw counters written by the statistics methods; the public getters return 0 instead of
        /// these while disconnected.
        /// </summary>
        private int _totalBaseStationsCount;
        private int _connectedBaseStationsCount;
        private int _disconnectedBaseStationsCount;
        private IdentificationMode _identificationMode;
        private int _totalHandsetsCount;
        private int _connectedHandsetsCount;
        private int _disconnectedHandsetsCount;
        /// <summary>
        /// Maps a device UID to its view model so handset updates find their entry without
        /// scanning; it must hold exactly the items in _handsetCollection, so RemoveHandset,
        /// AddOrUpdateHandset and HandleDisconnected change both together.
        /// </summary>
        private Dictionary<string, HandsetViewModel> _handsetLookup;
        /// <summary>
        /// Source list for the multi-select view; its BeginEdit/EndEdit/CancelEdit calls bracket
        /// each handset merge.
        /// </summary>
        private BetterObservableCollection<HandsetViewModel> _handsetCollection;
        private ObservableCollection<HandsetViewModel> _basestationCollection;
        private ListCollectionView _basestationsCollectionView;
        /// <summary>
        /// Wraps _handsetCollection; its SelectedItems drive the per-handset find commands and its
        /// Count drives the handset statistics.
        /// </summary>
        private MultiSelectCollectionView<HandsetViewModel> _handsetsCollectionView;
        private ObservableCollection<SatelliteViewModel> _satelliteCollection;
        private ListCollectionView _satelliteCollectionView;
        private bool _showSatellites;
        private bool _showDisconnectedSatellitesWarning;
        /// <summary>
        /// Last alarm state reported by the hub; the alarm on/off commands enable only for
        /// AlarmState.On or AlarmState.Off respectively, so any other state disables both.
        /// </summary>
        private AlarmState _alarmMode;
        /// <summary>
        /// Dispatcher of the thread that constructed this object; proxy callbacks and the
        /// default-sort request are posted to it.
        /// </summary>
        private Dispatcher _dispatcher;

        /// <summary>
        /// Resolves the named child views, binds them all to this instance, builds the collections
        /// and menu, and finally subscribes to hub connection events, which start the whole
        /// connection sequence.
        /// </summary>
        public HandsetManagerViewModel(IHandsetManagerView view, IEventAggregator eventAggregator, IRegionManager regionManager, IUnityContainer container)
        {
            // Captured here, so the constructor must run on the UI thread whose dispatcher should
            // receive the proxy's events.
            _dispatcher = Dispatcher.CurrentDispatcher;

            _container = container;
            _regionManager = regionManager;
            // Goes through the property setter so the initial empty text raises a change
            // notification.
            ErrorText = string.Empty;

            // Each command pairs an action with a CanExecute predicate; the predicates are only
            // re-checked when RaiseCanExecuteChanged is called, mainly from UpdateButtons and the
            // selection-changed handlers.
            _findAllHandsetsCommand = new DelegateCommand<object>(FindAllHandsets, CanFindHandset);
            _alarmsOffCommand = new DelegateCommand<object>(AlarmsOff, CanSwitchAlarmsOff);
            _alarmsWhenOutOfRangeCommand = new DelegateCommand<object>(AlarmWhenOutOfRange, CanArmAlarmsWhenOutOfRange);
            _cancelFindCommand = new DelegateCommand<object>(CancelFind, CanFindHandset);
            _findHandsetByBuzzCommand = new DelegateCommand<object>(FindHandsetByBuzz, CanFindHandset);
            _findHandsetByFlashCommand = new DelegateCommand<object>(FindHandsetByFlash, CanFindHandset);
            _findHandsetByFlashAndBuzzCommand = new DelegateCommand<object>(FindHandsetByFlashAndBuzz, CanFindHandset);
            _findAllHandsetsCommand = new DelegateCommand<object>(FindAllHandsets, CanFindAllHandsets);
            _cancelFindCommand = new DelegateCommand<object>(CancelFind, CanFindAllHandsets);
            _purgeDisconnectedHandsetsCommand = new DelegateCommand<object>(PurgeDisconnectedHandsets, CanPurgeDisconnectedHandsets);
            _powerOffCommand = new DelegateCommand<object>(PowerOff, CanPowerOff);
            _setNetworkIDCommand = new DelegateCommand<object>(SetNetworkID, CanSetNetworkID);
            _setRadioSequenceCommand = new DelegateCommand<object>(SetRadioSequence, CanSetRadioSequence);
            _reindexHandsetsCommand = new DelegateCommand<object>(ReindexHandsets, CanReindexHandsets);
            _analyzeIndexesCommand = new DelegateCommand<object>(AnalyzeIndexes, CanReindexHandsets);
            _configureSatellitesCommand = new DelegateCommand<object>(ConfigureSatellites, CanConfigureSatellites);

            // The container supplies two handset views and two base station views under distinct
            // registration names; SwitchViews later toggles which of each pair is active.
            View = view;
            HandsetsViewAdvanced = _container.Resolve<IHandsetsView>("AdvancedHandsetView");
            HandsetsViewSimple = _container.Resolve<IHandsetsView>("SimpleHandsetView");
            BaseStationsViewAdvanced  = _container.Resolve<IBaseStationsView>("AdvancedBSView");
            BaseStationsViewSimple = _container.Resolve<IBaseStationsView>("SimpleBSView");
            SatellitesView = _container.Resolve<ISatellitesView>();

            // All six views receive this same instance, so selection, collections and commands are
            // shared between the simple and advanced layouts.
            View.ViewModel = this;
            HandsetsViewAdvanced.ViewModel = this;
            HandsetsViewSimple.ViewModel = this;
            BaseStationsViewAdvanced.ViewModel = this;
            BaseStationsViewSimple.ViewModel = this;
            SatellitesView.ViewModel = this;

            // Handsets and base stations share the HandsetViewModel type but live in separate
            // collections; only handsets have a UID lookup, while base stations are found by
            // scanning.
            _handsetLookup = new Dictionary<string, HandsetViewModel>();
            _handsetCollection = new BetterObservableCollection<HandsetViewModel>();
            _handsetsCollectionView = new MultiSelectCollectionView<HandsetViewModel>(_handsetCollection);
            _handsetsCollectionView.CurrentChanged += HandsetsCollectionViewCurrentChanged;
            _basestationCollection = new ObservableCollection<HandsetViewModel>();
            _basestationsCollectionView = new ListCollectionView(_basestationCollection);
            _basestationsCollectionView.CurrentChanged += BasestationCollectionViewCurrentChanged;

            _handsetsCollectionView = new MultiSelectCollectionView<HandsetViewModel>(_handsetCollection);
            _handsetsCollectionView.CurrentChanged += HandsetsCollectionViewCurrentChanged;
            _satelliteCollection = new ObservableCollection<SatelliteViewModel>();
            _satelliteCollectionView = new ListCollectionView(_satelliteCollection);

            // Each entry's Items array is the resource-string path through the menu hierarchy,
            // ending at the leaf that runs the given command; for example, the first entry places
            // the turn-on-alarms command under Commands, then Alarms.
            MenuItems = new ObservableCollection<MenuComponent>
                {
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                   Resources.Commands, Resources.Alarms,Resources.TurnOnAlarms
                                },
                            Command = _alarmsWhenOutOfRangeCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                    Resources.Commands,Resources.Alarms,Resources.TurnOffAlarms
                                },
                            Command = _alarmsOffCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                   Resources.Commands,Resources.FindHandsets,Resources.BeepSelected
                                },
                            Command = _findHandsetByBuzzCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                    Resources.Commands,Resources.FindHandsets,Resources.FlashSelected
                                },
                            Command = _findHandsetByFlashCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                   Resources.Commands,Resources.FindHandsets,Resources.FlashAndBeepSelected
                                },
                            Command = _findHandsetByFlashAndBuzzCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                   Resources.Commands,Resources.FindHandsets,Resources.FlashAndBeepAll
                                },
                            Command = _findAllHandsetsCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                   Resources.Commands,Resources.FindHandsets,Resources.TurnOffFlashingandBeeping
                                },
                            Command = _cancelFindCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                   Resources.Commands,Resources.NetworkSettings,Resources.SetNetworkID
                                },
                            Command = _setNetworkIDCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                     Resources.Commands,Resources.NetworkSettings,Resources.SetRadioSequence
                                },
                            Command = _setRadioSequenceCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                     Resources.Commands,Resources.IndexSequentially
                                },
                            Command = _reindexHandsetsCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                    Resources.Commands,Resources.AnalyzeIndexes
                                },
                            Command = _analyzeIndexesCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                    Resources.Commands,Resources.PowerOffAll
                                },
                            Command = _powerOffCommand
                        },
                    new MenuComponent
                        {
                            Items = new[]
                                {
                                    Resources.Satellites,Resources.Configure
                                },
                            Command = _configureSatellitesCommand
                        }
                };

            // Subscribed last, once every field the handler touches exists; a Valid state leads to
            // SubscribeToFeature and the proxy.
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<HubConnectionEvent>().Subscribe(OnHubConnectionStatus);
        }

        public IHandsetManagerView View { get; set; }

        public IHandsetsView HandsetsViewAdvanced { get; set; }

        public IHandsetsView HandsetsViewSimple { get; set; }

        public IBaseStationsView BaseStationsViewAdvanced { get; set; }

        public IBaseStationsView BaseStationsViewSimple { get; set; }

        public ISatellitesView SatellitesView { get; set; }

        public ObservableCollection<MenuComponent> MenuItems { get; set; }

        #region Properties

        /// <summary>
        /// The setter stores the flag, swaps the active region views through SwitchViews, then
        /// raises the notification, so bindings see the new value only after the views are
        /// switched.
        /// </summary>
        public bool IsAdvancedView
        {
            get { return _advancedViewShown; }
            set
            {
                _advancedViewShown = value;
                SwitchViews();
                OnPropertyChanged("IsAdvancedView");
            }
        }

        /// <summary>
        /// Advanced view can be toggled only while connected; RefreshUI raises its notification
        /// when the connection state flips.
        /// </summary>
        public bool IsAdvancedViewEnabled
        {
            get { return _connected; }
        }

        /// <summary>
        /// The setter always stores the message, but the getter hides it while connected, so text
        /// set during connection attempts appears only if the connection is later lost or never
        /// made.
        /// </summary>
        public string ErrorText
        {
            get
            {
                return _connected ? string.Empty : _errorMessage;
            }

            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Returns null while disconnected; the setter also notifies AlarmsStatusMessageVisible
        /// because that property derives from this one.
        /// </summary>
        public string AlarmsStatusMessage
        {
            get
            {
                return _connected ? _alarmsStatusMessage : null;
            }
            set { 
                _alarmsStatusMessage = value;
                OnPropertyChanged("AlarmsStatusMessage");
                OnPropertyChanged("AlarmsStatusMessageVisible");
            }
        }

        /// <summary>
        /// True only when connected and an alarm message has been set, since the disconnected
        /// getter yields null.
        /// </summary>
        public bool AlarmsStatusMessageVisible
        {
            get { return !string.IsNullOrEmpty(AlarmsStatusMessage); }
        }

        /// <summary>
        /// Written by UpdateDuplicatesStatusString after each merge and cleared by
        /// HandleDisconnected.
        /// </summary>
        public bool ShowDuplicateIndexesMessage
        {
            get { return _showDuplicateIndexesMessage; }
            set
            {
                _showDuplicateIndexesMessage = value;
                OnPropertyChanged("ShowDuplicateIndexesMessage");
            }
        }

        /// <summary>
        /// True when any handset reports index 0, as determined in UpdateDuplicatesStatusString.
        /// </summary>
        public bool ShowUnsetIndexesMessage
        {
            get { return _showUnsetIndexesMessage; }
            set
            {
                _showUnsetIndexesMessage = value;
                OnPropertyChanged("ShowUnsetIndexesMessage");
            }
        }

        /// <summary>
        /// Setting the total also refreshes BaseStationsHeader, which embeds the count.
        /// </summary>
        public int TotalBaseStationsCount
        {
            get { return _connected ? _totalBaseStationsCount : 0; }
            set
            {
                _totalBaseStationsCount = value;
                OnPropertyChanged("TotalBaseStationsCount");
                OnPropertyChanged("BaseStationsHeader");
            }
        }

        /// <summary>
        /// Reads the raw field rather than the connection-gated getter, so the header shows the
        /// last computed total, e.g. the localized label followed by "(3)" for three stations.
        /// </summary>
        public string BaseStationsHeader
        {
            get { return Resources.BaseStations + @" (" + _totalBaseStationsCount + @")"; }
        }

        public int ConnectedBaseStationsCount
        {
            get { return _connected ? _connectedBaseStationsCount : 0; }
            set { _connectedBaseStationsCount = value; OnPropertyChanged("ConnectedBaseStationsCount"); }
        }

        public int DisconnectedBaseStationsCount
        {
            get { return _connected ? _disconnectedBaseStationsCount : 0; }
            set { _disconnectedBaseStationsCount = value; OnPropertyChanged("DisconnectedBaseStationsCount"); }
        }

        public ListCollectionView BaseStations
        {
            get { return _basestationsCollectionView; }
        }

        /// <summary>
        /// Written by UpdateHandsetStatistics; reads 0 when disconnected.
        /// </summary>
        public int TotalHandsetsCount 
        { 
            get { return _connected ? _totalHandsetsCount : 0; } 
            set { _totalHandsetsCount = value; OnPropertyChanged("TotalHandsetsCount"); } 
        }

        public int ConnectedHandsetsCount
        {
            get { return _connected ? _connectedHandsetsCount : 0; }
            set { _connectedHandsetsCount = value; OnPropertyChanged("ConnectedHandsetsCount"); } 
        }

        public int DisconnectedHandsetsCount
        {
            get { return _connected ? _disconnectedHandsetsCount : 0; }
            set { _disconnectedHandsetsCount = value; OnPropertyChanged("DisconnectedHandsetsCount"); } 
        }

        /// <summary>
        /// The multi-select view bound by both handset views; commands read its SelectedItems.
        /// </summary>
        public MultiSelectCollectionView<HandsetViewModel> Handsets
        {
            get { return _handsetsCollectionView; }
        }

        public ListCollectionView Satellites
        {
            get { return _satelliteCollectionView; }
        }

        /// <summary>
        /// Set by UpdateSatelliteList to true only when the hub reports at least one satellite.
        /// </summary>
        public bool ShowSatellites
        {
            get { return _showSatellites; }
            set
            {
                _showSatellites = value;
                OnPropertyChanged("ShowSatellites");
            }
        }

        public bool ShowDisconnectedSatellitesWarning
        {
            get { return _showDisconnectedSatellitesWarning; }
            set
            {
                _showDisconnectedSatellitesWarning = value;
                OnPropertyChanged("ShowDisconnectedSatellitesWarning");
            }
        }

        /// <summary>
        /// Uses the collection view's Count, and is re-notified by UpdateSatelliteList and
        /// RefreshUI.
        /// </summary>
        public string SatellitesHeader
        {
            get { return Resources.Satellites + " (" + _satelliteCollectionView.Count + ")"; }
        }

        public IdentificationMode IdentificationMode
        {
            get { return _identificationMode; }
            set { _identificationMode = value; OnPropertyChanged("IdentificationMode"); }
        }

        public DelegateCommand<object> FindAllHandsetsCommand
        {
            get { return _findAllHandsetsCommand; }
        }

        public DelegateCommand<object> AlarmsOffCommand
        {
            get { return _alarmsOffCommand; }
        }

        public DelegateCommand<object> AlarmsWhenOutOfRangeCommand
        {
            get { return _alarmsWhenOutOfRangeCommand; }
        }

        public DelegateCommand<object> CancelFindCommand
        {
            get { return _cancelFindCommand; }
        }

        public DelegateCommand<object> FindHandsetByBuzzCommand
        {
            get { return _findHandsetByBuzzCommand; }
        }

        public DelegateCommand<object> FindHandsetByFlashCommand
        {
            get { return _findHandsetByFlashCommand; }
        }

        public DelegateCommand<object> FindHandsetByFlashAndBuzzCommand
        {
            get { return _findHandsetByFlashAndBuzzCommand; }
        }

        public DelegateCommand<object> PurgeDisconnectedHandsetsCommand
        {
            get { return _purgeDisconnectedHandsetsCommand; }
        }

        public DelegateCommand<object> PowerOffCommand
        {
            get { return _powerOffCommand; }
        }

        /// <summary>
        /// Exposes the network ID command under this property name.
        /// </summary>
        public DelegateCommand<object> SetSystemIDCommand
        {
            get { return _setNetworkIDCommand; }
        }

        /// <summary>
        /// Exposes the radio sequence command under this property name.
        /// </summary>
        public DelegateCommand<object> SetRadioChannelCommand
        {
            get { return _setRadioSequenceCommand; }
        }

        public DelegateCommand<object> ReindexHandsetsCommand
        {
            get { return _reindexHandsetsCommand; }
        }

        public DelegateCommand<object> AnalyzeIndexesCommand
        {
            get { return _analyzeIndexesCommand; }
        }

        #endregion Properties

        /// <summary>
        /// Keeps selection exclusive between the lists: focusing base stations clears handset
        /// selection in both layouts, and HandsetsGotFocus does the reverse.
        /// </summary>
        public void BaseStationsGotFocus()
        {
            HandsetsViewAdvanced.DeselectAll();
            HandsetsViewSimple.DeselectAll();
        }

        public void HandsetsGotFocus()
        {
            BaseStationsViewAdvanced.DeselectAll();
            BaseStationsViewSimple.DeselectAll();
        }

        /// <summary>
        /// Aborts rather than closes the proxy, so no graceful shutdown exchange is attempted; a
        /// null proxy means no subscription was ever made.
        /// </summary>
        public void Dispose()
        {
            if (_connectorManagementProxy != null)
                _connectorManagementProxy.Abort();
        }

        /// <summary>
        /// Called by the proxy for each subscribed event; the work is posted to the UI dispatcher
        /// so collections bound to the views change only on that thread.
        /// </summary>
        public void OnEvent(EventBase payload)
        {
            // The type name is taken before posting, so the queued action switches on a plain
            // string.
            var eventType = payload.GetType().FullName;
            // BeginInvoke queues without waiting, so the proxy's calling thread is not blocked by
            // UI work and events are processed in arrival order on the dispatcher.
            _dispatcher.BeginInvoke(new Action(() =>
                                                    {
                                                        // Monitor locks are re-entrant, so the update
                                                        // methods below can take the same lock again on this
                                                        // thread.
                                                        lock (listLockObject)
                                                        {
                                                            // These literal names must match the types in
                                                            // wantedEvents in SubscribeToFeature; a renamed type
                                                            // would fall through the switch and be silently
                                                            // ignored.
                                                            switch (eventType)
                                                            {
                                                                case "ConnectorManagementAPI.ConnectedHandsetStatusListUpdateEvent":
                                                                    ConnectedHandsetStatusListUpdate(
                                                                        payload as ConnectedHandsetStatusListUpdateEvent);
                                                                    break;
                                                                case "ConnectorManagementAPI.ConnectedBasestationStatusListUpdateEvent":
                                                                    ConnectedBasestationStatusListUpdate(
                                                                        payload as
                                                                        ConnectedBasestationStatusListUpdateEvent);
                                                                    break;
                                                                case "ConnectorManagementAPI.AlarmStateEvent":
                                                                    UpdateAlarmMode(
                                                                        (payload as AlarmStateEvent).Mode);
                                                                    break;
                                                                case "ConnectorManagementAPI.SatelliteListEvent":
                                                                    UpdateSatelliteList(
                                                                        payload as SatelliteListEvent);
                                                                    break;
                                                                case "SubscriptionServices.SubscribedEvent":
                                                                    HandleConnected();
                                                                    break;
                                                                case "SubscriptionServices.FaultedEvent":
                                                                    HandleDisconnected();
                                                                    break;
                                                            }

                                                        }
                                                    }));
        }

        /// <summary>
        /// Public entry point that applies an alarm state directly, with the same effect as an
        /// AlarmStateEvent.
        /// </summary>
        public void AlarmModeChangedEvent(AlarmState mode)
        {
            UpdateAlarmMode(mode);
        }

        /// <summary>
        /// Forwards straight to the proxy with no connection check, so it must only be called after
        /// SubscribeToFeature has created the proxy.
        /// </summary>
        public void RequestChangeNetworkID(uint basestationUID, int networkID)
        {
            _connectorManagementProxy.RequestChangeNetworkID(basestationUID, networkID);
        }

        /// <summary>
        /// Forwards straight to the proxy with no connection check, like RequestChangeNetworkID.
        /// </summary>
        public void RequestChangeRadioSequence(uint basestationUID, int radioSequence)
        {
            _connectorManagementProxy.RequestChangeRadioSequence(basestationUID, radioSequence);
        }

        /// <summary>
        /// Forwards straight to the proxy with no connection check, like RequestChangeNetworkID.
        /// </summary>
        public void RequestReindex(uint basestationUID, int startIndex)
        {
            _connectorManagementProxy.RequestReindex(basestationUID, startIndex);
        }

        #region Event Handlers

        /// <summary>
        /// Network ID and radio sequence both need a current base station, so their availability is
        /// re-evaluated whenever it changes.
        /// </summary>
        void BasestationCollectionViewCurrentChanged(object sender, EventArgs e)
        {
            _setRadioSequenceCommand.RaiseCanExecuteChanged();
            _setNetworkIDCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The three find-selected commands depend on the handset selection, so they are
        /// re-evaluated when the current item changes.
        /// </summary>
        void HandsetsCollectionViewCurrentChanged(object sender, EventArgs e)
        {
            _findHandsetByBuzzCommand.RaiseCanExecuteChanged();
            _findHandsetByFlashCommand.RaiseCanExecuteChanged();
            _findHandsetByFlashAndBuzzCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Event Processing

        /// <summary>
        /// Merges a handset delta: removals, then additions or in-place updates, then statistics,
        /// buttons and the index warnings, in that order so the warnings see the merged list.
        /// </summary>
        void ConnectedHandsetStatusListUpdate(ConnectedHandsetStatusListUpdateEvent updateEvent)
        {
            bool modified = false;
            lock (listLockObject)
            {
                // Opens an edit batch on the collection, which is closed by EndEdit or CancelEdit
                // below depending on whether membership changed.
                _handsetCollection.BeginEdit();
                // Removals run before changes, so a device listed in both is removed and then
                // re-added as a new view model.
                foreach (var device in updateEvent.RemovedDevices)
                {
                    if (RemoveHandset(device))
                        modified = true;
                }
                // AddOrUpdateHandset returns true only for new entries; updates to existing view
                // models happen in place and do not count as a change.
                foreach (var device in updateEvent.ChangedDevices)
                {
                    if (AddOrUpdateHandset(device))
                        modified = true;
                }
                // EndEdit is used only when at least one handset was added or removed; a delta
                // containing only updates ends with CancelEdit, though the in-place updates
                // already applied remain.
                if (modified)
                {
                    _handsetCollection.EndEdit();
                }
                else
                {
                    _handsetCollection.CancelEdit();
                }
            }
            // Runs outside the lock; UpdateDuplicatesStatusString takes the lock again itself.
            UpdateHandsetStatistics();
            UpdateButtons();
            UpdateDuplicatesStatusString();
        }

        /// <summary>
        /// Merges a base station delta the same way as handsets, but without an edit batch or a
        /// change flag.
        /// </summary>
        void ConnectedBasestationStatusListUpdate(ConnectedBasestationStatusListUpdateEvent updateEvent)
        {
            lock (listLockObject)
            {
                foreach (var device in updateEvent.RemovedDevices)
                {
                    RemoveBasestation(device);
                }
                foreach (var device in updateEvent.ChangedDevices)
                {
                    AddOrUpdateBasestation(device);
                }
            }
            // Recomputed after every delta because the alarm, power-off and network commands
            // depend on whether any base stations exist.
            UpdateBasestationStatistics();
            UpdateButtons();
            UpdateDuplicatesStatusString();
        }

        /// <summary>
        /// The flag is set before RefreshUI so the notifications it raises report connected values;
        /// clearing ErrorText afterwards notifies the now-hidden text.
        /// </summary>
        void HandleConnected()
        {
            _connected = true;
            RefreshUI();
            ErrorText = string.Empty;
        }

        /// <summary>
        /// Clears every device collection and the UID lookup together so they stay in step, and
        /// resets the index warnings before refreshing, so the UI shows zero counts and disabled
        /// commands.
        /// </summary>
        void HandleDisconnected()
        {
            _connected = false;
            _handsetCollection.Clear();
            _handsetLookup.Clear();
            _basestationCollection.Clear();
            _satelliteCollection.Clear();
            ShowDuplicateIndexesMessage = false;
            ShowUnsetIndexesMessage = false;
            RefreshUI();
            // Visible because _connected is already false when the getter runs.
            ErrorText = "Connection broken to TALRELIA Connector Hub";
        }

        /// <summary>
        /// Stores every reported state, but only On and Off update the message; any other state
        /// leaves the previous message shown while disabling both alarm commands.
        /// </summary>
        void UpdateAlarmMode(AlarmState mode)
        {
            _alarmMode = mode;
            switch(mode)
            {
                case AlarmState.On:
                    AlarmsStatusMessage = Resources.AlarmsOn;
                    break;
                case AlarmState.Off:
                    AlarmsStatusMessage = Resources.AlarmsOff;
                    break;
                default:
                    break;
            }
            _alarmsOffCommand.RaiseCanExecuteChanged();
            _alarmsWhenOutOfRangeCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Scans all handsets for the two index problems and publishes the results as the warning
        /// flags; the scan stops early only once both a duplicate and an unset index have been
        /// found.
        /// </summary>
        void UpdateDuplicatesStatusString()
        {
            bool duplicates = false;
            bool blanks = false;

            lock (listLockObject)
            {
                foreach (var handsetViewModel in _handsetCollection)
                {
                    // DuplicateIndex is nullable; null counts as no duplicate.
                    if (handsetViewModel.DuplicateIndex != null)
                        if ((bool) handsetViewModel.DuplicateIndex)
                        {
                            duplicates = true;
                        }
                    // An index of 0 is treated as unset; a null index is ignored.
                    if (handsetViewModel.HandsetIndex != null)
                        if ((handsetViewModel.HandsetIndex == 0) && (handsetViewModel.HandsetIndex != null))
                        {
                            blanks = true;
                        }

                    if (blanks)
                    {
                        if (duplicates)
                            break;
                    }
                }

                ShowDuplicateIndexesMessage = duplicates;
                ShowUnsetIndexesMessage = blanks;
            }
        }

        /// <summary>
        /// States other than these three leave ErrorText unchanged.
        /// </summary>
        void OnHubConnectionStatus(HubConnectionState hubConnectionState)
        {
            switch (hubConnectionState.State)
            {
                case HubConnectionState.HubConnectionStates.Checking:
                    ErrorText = "Trying to connect...";
                    break;
                case HubConnectionState.HubConnectionStates.InvalidVersion:
                    ErrorText = string.Format(Resources.CanOnlyRunAgainsVersion, "2");
                    break;
                // Only a Valid state triggers a proxy; the message is replaced once the subscribed
                // event arrives and clears it.
                case HubConnectionState.HubConnectionStates.Valid:
                    ErrorText = "Initializing";
                    SubscribeToFeature(hubConnectionState.Address);
                    break;
            }
        }

        /// <summary>
        /// Builds a new proxy for the hub address and subscribes to the events OnEvent handles; any
        /// exception here is reduced to an error message.
        /// </summary>
        void SubscribeToFeature(string address)
        {
            try
            {
                var proxyFactory = new ConnectorManagementAPIProxyFactory();
                // Subscribing and faulted events drive HandleConnected and HandleDisconnected, the
                // rest feed the collections and alarm state.
                var wantedEvents = new List<string>
                                       {
                                           typeof (SubscribedEvent).FullName,
                                           typeof (FaultedEvent).FullName,
                                           typeof (ConnectedHandsetStatusListUpdateEvent).FullName,
                                           typeof (ConnectedBasestationStatusListUpdateEvent).FullName,
                                           typeof (AlarmStateEvent).FullName,
                                           typeof (SatelliteListEvent).FullName
                                       };

                System.ServiceModel.Channels.Binding binding = null;

                // The binding is chosen by URI scheme; any other scheme leaves it null, so no
                // proxy is created, though the default sort is still requested below.
                if (address.StartsWith("net.pipe://"))
                {
                    binding = new NetNamedPipeBinding();
                }
                else if (address.StartsWith("net.tcp://"))
                {
                    // TCP uses no transport or message security.
                    binding = new NetTcpBinding { Security = new NetTcpSecurity { Mode = SecurityMode.None } };
                }

                if (binding != null)
                {
                    var endpointAddress = new EndpointAddress(new Uri(address + "connectormanagement"),
                                                              EndpointIdentity.CreateSpnIdentity(string.Empty));

                    // Any proxy from an earlier Valid state is aborted before the replacement is
                    // stored, so only one subscription delivers events.
                    if (_connectorManagementProxy != null)
                        _connectorManagementProxy.Abort();
                    // This instance is passed as the event sink, so its OnEvent receives the
                    // wanted events.
                    _connectorManagementProxy = proxyFactory.CreateInstance(string.Empty, "SystemManager", this, wantedEvents, binding, endpointAddress, false);
                }
                // Queued on the dispatcher so both handset views apply their default sort on the
                // UI thread.
                _dispatcher.BeginInvoke(new Action(() =>
                                                        {
                                                            HandsetsViewAdvanced.SetDefaultSort();
                                                            HandsetsViewSimple.SetDefaultSort();
                                                        }));
            }
            catch
            {
                // Covers failures in URI construction and proxy creation; the text appears only
                // while _connected is false.
                ErrorText = @"Problem Connecting to ConnectorManagementInterface";
            }
        }

        /// <summary>
        /// Recomputes counts and command states and re-notifies the properties whose getters depend
        /// on _connected.
        /// </summary>
        void RefreshUI()
        {
            UpdateHandsetStatistics();
            UpdateBasestationStatistics();
            UpdateButtons();
            OnPropertyChanged("IsAdvancedViewEnabled");
            OnPropertyChanged("AlarmsStatusMessage");
            OnPropertyChanged("SatellitesHeader");
        }

        /// <summary>
        /// Re-queries every command's CanExecute; called after each device delta and each
        /// connection change.
        /// </summary>
        void UpdateButtons()
        {
            _purgeDisconnectedHandsetsCommand.RaiseCanExecuteChanged();
            _findAllHandsetsCommand.RaiseCanExecuteChanged();
            _alarmsOffCommand.RaiseCanExecuteChanged();
            _alarmsWhenOutOfRangeCommand.RaiseCanExecuteChanged();
            _powerOffCommand.RaiseCanExecuteChanged();
            _findHandsetByBuzzCommand.RaiseCanExecuteChanged();
            _findHandsetByFlashCommand.RaiseCanExecuteChanged();
            _findHandsetByFlashAndBuzzCommand.RaiseCanExecuteChanged();
            _cancelFindCommand.RaiseCanExecuteChanged();
            _reindexHandsetsCommand.RaiseCanExecuteChanged();
            _analyzeIndexesCommand.RaiseCanExecuteChanged();
            _setRadioSequenceCommand.RaiseCanExecuteChanged();
            _setNetworkIDCommand.RaiseCanExecuteChanged();
            _configureSatellitesCommand.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Total and connected counts come from the collection view; the disconnected count is
        /// derived, e.g. 10 total with 7 connected gives 3, and it is 0 when disconnected because
        /// both getters return 0.
        /// </summary>
        void UpdateHandsetStatistics()
        {
            TotalHandsetsCount = _handsetsCollectionView.Count;
            ConnectedHandsetsCount = GetConnectedCount(_handsetsCollectionView.Cast<HandsetViewModel>());
            DisconnectedHandsetsCount = TotalHandsetsCount - ConnectedHandsetsCount;
        }

        void UpdateBasestationStatistics()
        {
            TotalBaseStationsCount = _basestationsCollectionView.Count;
            ConnectedBaseStationsCount = GetConnectedCount(_basestationsCollectionView.Cast<HandsetViewModel>());
            DisconnectedBaseStationsCount = TotalBaseStationsCount - ConnectedBaseStationsCount; 
        }

        /// <summary>
        /// Counts items whose Connected flag is true; an empty sequence gives 0.
        /// </summary>
        int GetConnectedCount(IEnumerable<HandsetViewModel> handsets)
        {
            return handsets.Where(h => h.Connected).Count();
        }

        #endregion

        #region Commands

        bool CanSwitchAlarmsOn(object param)
        {
            return _connected && _basestationsCollectionView.Count > 0;
        }

        /// <summary>
        /// Enabled only when connected, at least one base station exists and alarms are currently
        /// on.
        /// </summary>
        bool CanSwitchAlarmsOff(object param)
        {
            return _connected && (_basestationsCollectionView.Count > 0) && (_alarmMode == AlarmState.On);
        }

        /// <summary>
        /// Enabled only when connected, at least one base station exists and alarms are currently
        /// off.
        /// </summary>
        bool CanArmAlarmsWhenOutOfRange(object param)
        {
            return _connected && (_basestationsCollectionView.Count > 0) && (_alarmMode == AlarmState.Off);
        }

        /// <summary>
        /// Handlers recheck _connected because a command can be invoked between a state change and
        /// the next CanExecute refresh.
        /// </summary>
        void FindAllHandsets(object param)
        {
            if (_connected)
            {
                // Sends 0 as the id with Both mode rather than iterating over handsets; CancelFind
                // sends the same id with Off.
                _connectorManagementProxy.RequestIdentificationMode(0, IdentificationMode.Both);
            }
        }

        void AlarmsOff(object param)
        {
            if (_connected)
                _connectorManagementProxy.RequestAlarmMode(AlarmState.Off);
        }

        void AlarmWhenOutOfRange(object param)
        {
            if (_connected)
                _connectorManagementProxy.RequestAlarmMode(AlarmState.On);
        }

        void CancelFind(object param)
        {
            if (_connected)
            {
                _connectorManagementProxy.RequestIdentificationMode(0, IdentificationMode.Off);
            }
        }

        /// <summary>
        /// Sends one identification request per selected handset, in selection order; an empty
        /// selection sends nothing.
        /// </summary>
        void FindHandsetByBuzz(object param)
        {
            if (_connected)
            {
                foreach (var handset in _handsetsCollectionView.SelectedItems)
                {
                    _connectorManagementProxy.RequestIdentificationMode(
                        (uint) handset.HandsetId, IdentificationMode.Buzz);
                }
            }
        }

        void FindHandsetByFlash(object param)
        {
            if (_connected)
            {
                foreach (var handset in _handsetsCollectionView.SelectedItems)
                {
                    _connectorManagementProxy.RequestIdentificationMode(
                        (uint) handset.HandsetId, IdentificationMode.Flash);
                }
            }
        }

        void FindHandsetByFlashAndBuzz(object param)
        {
            if (_connected)
            {
                foreach (var handset in _handsetsCollectionView.SelectedItems)
                {
                    _connectorManagementProxy.RequestIdentificationMode(
                        (uint) handset.HandsetId, IdentificationMode.Both);
                }
            }
        }

        /// <summary>
        /// Opens the network ID dialog preloaded with the current base station's value and UID; if
        /// there is no current base station or its NetworkID is null, nothing is shown.
        /// </summary>
        void SetNetworkID(object param)
        {
            if (_connected)
            {
                var view = new SetNetworkIDView();
                var viewmodel = new SetNetworkIDViewModel(view, this);
                // The dialog view model receives the live handset collection, not a copy.
                viewmodel.Handsets = this._handsetCollection;
                var currentBS = _basestationsCollectionView.CurrentItem as HandsetViewModel;
                if (currentBS != null)
                {
                    if (currentBS.NetworkID != null)
                    {
                        viewmodel.NetworkID = (int)currentBS.NetworkID;
                        viewmodel.BasestationUID = (uint)currentBS.HandsetId;
                        view.DataContext = viewmodel;
                        view.ShowDialog();
                        // DialogResult is nullable; the confirmation box appears only when it is
                        // true.
                        if ((view.DialogResult != null) && ((bool)view.DialogResult))
                        {
                            MessageBox.Show(Resources.SysIdRequestSent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like SetNetworkID but for radio sequence, and shows no confirmation after the
        /// dialog closes.
        /// </summary>
        void SetRadioSequence(object param)
        {
            if (_connected)
            {
                var view = new SetRadioSequenceView();
                var viewmodel = new SetRadioSequenceViewModel(view, this);
                viewmodel.Handsets = this._handsetCollection;
                var currentBS = _basestationsCollectionView.CurrentItem as HandsetViewModel;
                if (currentBS != null)
                {
                    if (currentBS.RadioSequence != null)
                    {
                        viewmodel.RadioSequence = (int)currentBS.RadioSequence;
                        viewmodel.BasestationUID = (uint) currentBS.HandsetId;
                        view.DataContext = viewmodel;
                        view.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the reindex dialog with numbering starting at 1 and confirms only when the dialog
        /// returns true.
        /// </summary>
        void ReindexHandsets(object param)
        {
            if (_connected)
            {
                var view = new ReindexHandsetsView();
                var viewmodel = new ReindexHandsetsViewModel(view, this);
                viewmodel.Handsets = _handsetCollection;
                viewmodel.StartIndex = 1;
                view.DataContext = viewmodel;
                view.ShowDialog();
                if ((view.DialogResult != null) && ((bool)view.DialogResult))
                {
                    MessageBox.Show(Resources.ReIndexRequestSent);
                }
            }
        }

        /// <summary>
        /// Collects every handset index other than null and 0, sorts them, and reports the range
        /// plus each gap between neighbours.
        /// </summary>
        void AnalyzeIndexes(object param)
        {
            if (_connected)
            {
                var list = new List<int>();
                lock (listLockObject)
                {
                    foreach (var handset in _handsetCollection)
                    {
                        if ((handset.HandsetIndex != null) && (handset.HandsetIndex != 0))
                        {
                            if (handset.HandsetIndex != null) list.Add((int) handset.HandsetIndex);
                        }
                    }
                }

                // Sorting makes gaps appear as adjacent pairs differing by more than 1.
                list.Sort();
                // With fewer than two collected indexes no range or gap report is built and the
                // fallback message is shown instead.
                if (list.Count > 1)
                {
                    int first = list[0];
                    int last = list[list.Count - 1];

                    var errors = new List<Tuple<int, int>>();
                    // Example: indexes 0, 3, 1, 5, 4, 7 give the sorted list 1, 3, 4, 5, 7; the
                    // pairs 1-3 and 5-7 produce gaps (2,2) and (6,6), reported as single numbers
                    // under range 1 -> 7.
                    for (int i = 0; i < list.Count - 1; i++)
                    {
                        if (list[i] + 1 != list[i + 1])
                        {
                            errors.Add(new Tuple<int, int>(list[i] + 1, list[i + 1] - 1));
                        }
                    }
                    var messageBuilder = new StringBuilder(string.Format("Index range: {0} -> {1}", first, last));
                    if (errors.Count != 0)
                    {
                        messageBuilder.Append("\n\nGaps in index list:");
                        foreach (var entry in errors)
                        {
                            // A gap of one missing value prints as a single number, a wider one as
                            // "from -> to", e.g. 4 and 8 give 5 -> 7.
                            if (entry.Item1 == entry.Item2)
                                messageBuilder.Append(string.Format("\n{0}", entry.Item1));
                            else
                            {
                                messageBuilder.Append(string.Format("\n{0} -> {1}", entry.Item1, entry.Item2));
                            }
                        }
                    }
                    else
                    {
                        messageBuilder.Append("\n\nIndexes are contiguous");
                    }
                    MessageBox.Show(messageBuilder.ToString());
                }
                else
                    MessageBox.Show("Only 1 valid index found");
            }
        }

        /// <summary>
        /// Requires a current base station; the dialog additionally needs its NetworkID to be set.
        /// </summary>
        bool CanSetNetworkID(object param)
        {
            return _connected && (_basestationsCollectionView.CurrentItem != null);
        }

        bool CanSetRadioSequence(object param)
        {
            return _connected && (_basestationsCollectionView.CurrentItem != null);
        }

        /// <summary>
        /// Also gates AnalyzeIndexes, which shares this predicate.
        /// </summary>
        bool CanReindexHandsets(object param)
        {
            return _connected && (_handsetCollection.Count != 0);
        }

        /// <summary>
        /// Enabled only with at least one selected handset in the multi-select view.
        /// </summary>
        bool CanFindHandset(object param)
        {
            return _connected && (_handsetsCollectionView.SelectedItems.Count > 0);
        }

        /// <summary>
        /// Also gates CancelFind, so cancelling is possible whenever any handset is listed.
        /// </summary>
        bool CanFindAllHandsets(object param)
        {
            return _connected && (_handsetsCollectionView.Count > 0);
        }

        bool CanPowerOff(object param)
        {
            return _connected && (_basestationsCollectionView.Count > 0);
        }

        bool CanConfigureSatellites(object param)
        {
            return _connected;
        }

        /// <summary>
        /// Sends the power-off request only after the user answers Yes in the confirmation box.
        /// </summary>
        void PowerOff(object param)
        {
            if (_connected)
            {
                if (
                    MessageBox.Show(Resources.ConfirmPowerOff, Resources.HandsetManager, MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    _connectorManagementProxy.RequestPowerOff();
                }

            }
        }

        bool CanPurgeDisconnectedHandsets(object param)
        {
            return _connected;
        }

        /// <summary>
        /// Leaves the removal of disconnected handsets to the hub; the local list changes only when
        /// a later delta reports the removals.
        /// </summary>
        void PurgeDisconnectedHandsets(object param)
        {
            if (_connected)
            {
                _connectorManagementProxy.PurgeDisconnectedHandsets();
            }
        }

        /// <summary>
        /// Edits the satellite list as text, one host:port per line, and sends the parsed list to
        /// the hub; there is no connection check here, as CanConfigureSatellites already requires
        /// one.
        /// </summary>
        void ConfigureSatellites(object param)
        {
            // Create the popup 
            var view = new ConfigureSatellitesView();

            foreach (var satellite in _satelliteCollection)
            {
                // Prefills the box with each known satellite as address:controlport on its own
                // line.
                view.AddressList.Text +=
                    satellite.Address + @":" + satellite.ControlPort + Environment.NewLine;
            }
            if (view.ShowDialog() == true)
            {
                var satelliteList = new List<Uri>();
                // Splitting on the individual newline characters with RemoveEmptyEntries means CR
                // LF pairs and blank lines produce no empty entries; an empty box yields an empty
                // list, which is still sent.
                var lines = view.AddressList.Text.Split(Environment.NewLine.ToCharArray(),
                                                        StringSplitOptions.RemoveEmptyEntries);

                foreach (var line in lines)
                {
                    try
                    {
                        satelliteList.Add(new Uri("net.tcp://" + line + "/satellite/"));
                    }
                    catch
                    {
                        // Report the invalid line and send nothing
                        MessageBox.Show(string.Format("Invalid satellite address: {0}", line), Resources.HandsetManager, MessageBoxButton.OK, MessageBoxImage.Hand);
                        // One malformed line cancels the whole submission, so nothing is sent.
                        return;
                    }
                }

                // A synchronous call on the UI thread; results other than the two below show no
                // message.
                var result = _connectorManagementProxy.ConfigureSatelliteAddresses(satelliteList);
                switch (result)
                {
                    case SatelliteConfigurationResult.NotLicenced:
                        MessageBox.Show(Resources.NotLicencedForSatellites, Resources.HandsetManager, MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                        break;
                    case SatelliteConfigurationResult.TooMany:
                        MessageBox.Show(Resources.SatelliteLicencingLimitExceeded, Resources.HandsetManager, MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                        break;
                }
            }
        }


        /// <summary>
        /// Rebuilds the satellite list from scratch on each event, copying host, ports, location
        /// and ping data into view models, and sets the visibility flags from the new list.
        /// </summary>
        void UpdateSatelliteList(SatelliteListEvent satelliteAddressListEvent)
        {
            _satelliteCollection.Clear();

            var showDisconnected = false;
            foreach (var satellite in satelliteAddressListEvent.SatelliteConnections)
            {
                _satelliteCollection.Add(
                    new SatelliteViewModel
                    {
                        Connected = satellite.Connected,
                        Address = satellite.Address.DnsSafeHost,
                        ControlPort = satellite.Address.Port,
                        DataPort = satellite.DataPort,
                        Location = satellite.Location,
                        LastPing = satellite.LastPingResult,
                        SendQueueLength = satellite.SendQueueLength
                    });
                // A single disconnected satellite is enough to show the warning.
                if (!satellite.Connected)
                {
                    showDisconnected = true;
                }
            }
            // Hides the satellites area when the hub reports none; the header is re-notified
            // because its count is read from the view.
            ShowSatellites = _satelliteCollection.Count != 0;
            ShowDisconnectedSatellitesWarning = showDisconnected;
            OnPropertyChanged("SatellitesHeader");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Looks up the two regions by name and, for each region, deactivates the outgoing view and
        /// activates the matching one, after clearing selection in the outgoing views so nothing
        /// remains selected in a hidden view.
        /// </summary>
        void SwitchViews()
        {
            var handsetsRegion = _regionManager.Regions["HandsetsRegion"];
            var baseStationsRegion = _regionManager.Regions["BaseStationsRegion"];
            if (_advancedViewShown)
            {
                HandsetsViewSimple.DeselectAll();
                BaseStationsViewSimple.DeselectAll();
                handsetsRegion.Deactivate(HandsetsViewSimple);
                handsetsRegion.Activate(HandsetsViewAdvanced);
                baseStationsRegion.Deactivate(BaseStationsViewSimple);
                baseStationsRegion.Activate(BaseStationsViewAdvanced);
            }
            else
            {
                HandsetsViewAdvanced.DeselectAll();
                BaseStationsViewAdvanced.DeselectAll();
                handsetsRegion.Deactivate(HandsetsViewAdvanced);
                handsetsRegion.Activate(HandsetsViewSimple);
                baseStationsRegion.Deactivate(BaseStationsViewAdvanced);
                baseStationsRegion.Activate(BaseStationsViewSimple);
            }
        }

        /// <summary>
        /// Returns true only if the UID was known, removing it from both the collection and the
        /// lookup so they stay matched.
        /// </summary>
        bool RemoveHandset(DeviceStatus device)
        {
            HandsetViewModel handset;
            if (_handsetLookup.TryGetValue(device.UID, out handset))
            {
                _handsetCollection.Remove(handset);
                _handsetLookup.Remove(device.UID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Existing handsets are updated in place and return false; unknown UIDs create a new view
        /// model in both the collection and the lookup and return true.
        /// </summary>
        bool AddOrUpdateHandset(DeviceStatus device)
        {
            HandsetViewModel handset;
            if (_handsetLookup.TryGetValue(device.UID, out handset))
            {
                handset.UpdateFromDeviceStatus(device);
                return false;
            }

            var newHandset = new HandsetViewModel(device);
            _handsetCollection.Add(newHandset);
            _handsetLookup.Add(device.UID, newHandset);
            return true;
        }

        /// <summary>
        /// Base stations are matched by parsing the UID as a uint and scanning for an equal
        /// HandsetId, so the UID must be a valid unsigned integer or uint.Parse throws.
        /// </summary>
        void AddOrUpdateBasestation(DeviceStatus device)
        {
            HandsetViewModel handset = null;

            handset = _basestationCollection.FirstOrDefault(d => d.HandsetId == uint.Parse(device.UID));

            if (handset != null)
            {
                handset.UpdateFromDeviceStatus(device);
            }
            else
            {
                _basestationCollection.Add(new HandsetViewModel(device));
            }

        }

        /// <summary>
        /// Uses the same parsed-UID scan as AddOrUpdateBasestation; an unknown UID is ignored.
        /// </summary>
        void RemoveBasestation(DeviceStatus device)
        {
            HandsetViewModel handset = null;

            handset = _basestationCollection.FirstOrDefault(d => d.HandsetId == uint.Parse(device.UID));

            if (handset != null)
            {
                _basestationCollection.Remove(handset);
            }
        }

        #endregion

    }
}
