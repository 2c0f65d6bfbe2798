/*
 * Drives the meeting list step. For the chosen Mode (join, open existing or delete), it connects
 * to the host in ServerName, loads that host's databases into ListBoxItems and controls which ones
 * can be picked. Setting Mode runs Populate, which clears the list on the UI thread, queries the
 * host's database manager service on a background task, and adds the results back on the UI
 * thread. In delete mode, items are ticked through MeetingInfo.Checked, whose published event
 * re-evaluates the Next command here. In the other modes, Next needs a single selected item that
 * can be opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Talrelia.Data;
using Talrelia.MVVM;
using Talrelia.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Unity;
using System.Windows.Threading;
using System.Threading.Tasks;


namespace Talrelia.Modules
{
  public class MeetingListViewModel : ViewModelBase, IMeetingListViewModel
  {
    private String _errorText = string.Empty;
    public String ServerName { private get; set; }
    private MeetingListMode _mode;  
    public bool IsMeetingListVisible { get { return (_mode != MeetingListMode.Hidden); } }
    private String _numMeetingsText;
    private String _currentHostText;
    private int _populateGeneration;
  
    /// <summary>
    /// Builds a new list on every read, in list order, holding only the ticked items.
    /// </summary>
    public List<MeetingInfo> CheckedItems
    {
      get
      {
        var l = new List<MeetingInfo>();
        foreach(var item in ListBoxItems)
        {
          if (item.Checked) l.Add(item);
        }
        return l;
      }
    }

    public MeetingListMode Mode 
    { 
      get 
      { 
        return _mode;
      }
      set 
      { 
        // Populate returns as soon as the load task has started, so the visibility event below is
        // published before the list is filled.
        _mode = value;
        Populate();
        _eventAggregator.GetEvent<MeetingManagerFrameWindowVisibilityChangedEvent>().Publish(null);
      } 
    }

    /// <summary>
    /// This is raised by hand after the list is cleared and after each item is added, because the
    /// collection does not notify this property.
    /// </summary>
    public bool IsMeetingListBoxVisible { get { return ListBoxItems.Count > 0; } }

    private bool _canGoBack;
    public bool CanGoBack
    {
      get { return _canGoBack; }
      set
      {
        _canGoBack = value;
        OnPropertyChanged("CanGoBack");
      }
    }

    public String NumMeetingsText
    {
      get { return _numMeetingsText; }
      private set
      {
        _numMeetingsText = value;
        OnPropertyChanged("NumMeetingsText");
      }
    }

    public ObservableCollection<MeetingInfo> ListBoxItems { get; private set; }

    public String CurrentHostText
    {
      get { return _currentHostText; }
      private set
      {
        _currentHostText = value;
        OnPropertyChanged("CurrentHostText");
      }
    }

    private MeetingInfo _selectedItem;
    public MeetingInfo SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        _selectedItem = value;
        OnPropertyChanged("SelectedItem");
        NextButtonCommand.RaiseCanExecuteChanged();
      }
    }

    private String _title;
    public String Title
    {
      get { return _title; }
      private set
      {
        _title = value;
        OnPropertyChanged("Title");
      }
    }

    private String _nextButtonLabel;
    public String NextButtonLabel { get { return _nextButtonLabel; } private set { _nextButtonLabel = value; OnPropertyChanged("NextButtonLabel"); } }

    public DelegateCommand<object> BackButtonCommand { get; set; }
    public DelegateCommand<object> RetryButtonCommand { get; set; }
    public DelegateCommand<object> NextButtonCommand { get; set; }
    public DelegateCommand<object> CloseCommand { get; set; }
    public DelegateCommand<object> ChangeHostCommand { get; set; }

    private Microsoft.Practices.Composite.Events.IEventAggregator _eventAggregator;
    private System.Windows.Threading.Dispatcher _dispatcher;

    public IMeetingListView View { get; set; }
    private IUnityContainer _container;
    private IMeetingManagerViewModel _parent = null;
    private IMeetingManagerBehaviourModifier _behaviour;

    public MeetingListViewModel(IUnityContainer container, IMeetingListView view, IEventAggregator eventAggregator, IMeetingManagerBehaviourModifier behaviour)
    {
      _dispatcher = Dispatcher.CurrentDispatcher;
      _eventAggregator = eventAggregator;

      View = view;
      View.ViewModel = this;
      _container = container;
      _behaviour = behaviour;

      // A Checked change on any MeetingInfo re-queries the Next command here.
      _eventAggregator.GetEvent<MeetingListItemCheckedEvent>().Subscribe(OnItemChecked);
      
      // Back has no CanExecute and is always enabled. Close is enabled only while the startup
      // prompt may be cancelled.
      BackButtonCommand = new DelegateCommand<object>(GoBack);
      NextButtonCommand = new DelegateCommand<object>(GoNext, CanGoNext);
      RetryButtonCommand = new DelegateCommand<object>(Retry, CanRetry);
      CloseCommand = new DelegateCommand<object>(Close, CanClose);
      ChangeHostCommand = new DelegateCommand<object>(ChangeHost, CanChangeHost);

      ListBoxItems = new ObservableCollection<MeetingInfo>();
    }

    private void GoBack(Object o)
    {
      // No message is what we use for the "back" button.
      _eventAggregator.GetEvent<MeetingMgrBackButtonPressedEvent>().Publish(null);
    }


    private void GoNext(Object o)
    {
      // Sends the selected database's full name, not the trimmed name shown in the list. Sends
      // null when nothing is selected.
      _eventAggregator.GetEvent<MeetingMgrNextButtonPressedEvent>().Publish(_selectedItem == null ? null : _selectedItem.Database.DatabaseName);
    }

    private Boolean CanGoNext(Object o)
    {
      // Delete mode ignores the selection: Next is enabled while at least one item is ticked. For
      // example, two of five ticked gives true, and none ticked gives false. The other modes need
      // a selected item whose database is Ok or Restoring.
      if (_mode == MeetingListMode.Delete)
      {
        foreach (var item in ListBoxItems)
        {
          if (item.Checked) return true;
        }
        return false;
      }
      else
      {
        if (ListBoxItems.Count > 0 && _selectedItem != null)
          return _selectedItem.DatabaseOpenable;
        else
          return false;
      }
    }

    private void Retry(Object o)
    {
      _eventAggregator.GetEvent<MeetingMgrRetryButtonPressedEvent>().Publish(null);
    }

    private Boolean CanRetry(Object o)
    {
      return true;
    }

    private void Close(Object o)
    {
      GoBack(o);
    }

    private Boolean CanClose(Object o)
    {
      return _behaviour.IsStartupPromptModeCancellable;
    }

    private void ChangeHost(Object o)
    {
      _eventAggregator.GetEvent<MeetingMgrChangeHostButtonPressedEvent>().Publish(null);
    }

    private Boolean CanChangeHost(Object o)
    {
      return true;
    }

    private void SetupLabels()
    {
      // Title is cleared first. For Hidden, Title stays empty while NextButtonLabel keeps its
      // previous value.
      Title = string.Empty;

      switch (_mode)
      {
        case MeetingListMode.Join:
          Title = Talrelia.Modules.Properties.Resources.JoinActiveMeeting;
          NextButtonLabel = Talrelia.Modules.Properties.Resources.Open;
          break;
        case MeetingListMode.OpenExisting:
          Title = Talrelia.Modules.Properties.Resources.OpenExistingMeeting;
          NextButtonLabel = Talrelia.Modules.Properties.Resources.Open;
          break;
        case MeetingListMode.Delete:
          Title = Talrelia.Modules.Properties.Resources.DeleteMeeting;
          NextButtonLabel = Talrelia.Modules.Properties.Resources.Delete;
          break;
      }
    }

    private void OnItemChecked(MeetingInfo item)
    {
      NextButtonCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Orders databases by their full name using string.CompareTo, which is a culture-sensitive
    /// comparison.
    /// </summary>
    private static int CompareDatabases(Database d1, Database d2)
    {
      return d1.DatabaseName.CompareTo(d2.DatabaseName);
    }

    private IMeetingManagerViewModel GetParent()
    {
      if (_parent == null)
      {
        _parent = _container.Resolve<IMeetingManagerViewModel>();
      }
      return _parent;
    }


    private void Populate()
    {
      SetupLabels();

      // The count text and host line are reset before any loading starts. As a result they show
      // zero meetings even in Hidden mode or when no ServerName is set.
      NumMeetingsText = "0 " + Talrelia.Modules.Properties.Resources.MeetingsFound;
      CurrentHostText = GetParent().GetServerDisplayName(ServerName);

      if(_mode != MeetingListMode.Hidden)
      {
        // Invoke blocks until the list is cleared, so the background task only starts after the
        // previous host's items are gone.
        int generation = ++_populateGeneration;
        _dispatcher.Invoke(new Action(delegate() { ListBoxItems.Clear(); OnPropertyChanged("IsMeetingListBoxVisible"); }));

        Task.Factory.StartNew(delegate()

          {
            try
            {
              // The loading panel is shown from the background task and hidden after the
              // try/catch, so it is hidden on both success and failure.
              GetParent().ShowLoadingPanel(Properties.Resources.ConnectingToHost, "");

              // With no ServerName, nothing is fetched and the count stays at zero.
              if (!string.IsNullOrEmpty(ServerName))
              {
                List<Database> currentDatabases = null;

                using (var proxy = new DatabaseManagerServiceSendOnlyProxy("DatabaseManagerServiceClient", "net.tcp://" + ServerName)
                {
                  RetryOpen = false    
                })
                {
                  if (proxy.GetServiceInitialisationStatus() == ServiceInitialisationStatus.Ready)
                  {
                    if(proxy.GetServiceVersion().Major == 3) // this checks to ensure it is running Talrelia 3 not Talrelia 2 or less
                    {
                      if( _mode == MeetingListMode.Join)
                      {
                        // Join lists only the host's current database, and only when its
                        // accessibility is Ok, so the list holds zero items or one.
                        Database currentDatabase = proxy.GetCurrentDatabase();

                        currentDatabases = new List<Database>();

                        if(currentDatabase.Accessibility == DatabaseAccessibility.Ok)
                        {
                          currentDatabases.Add(currentDatabase);
                        }
                      }
                      else
                      {
                        // The other modes list every database, including ones that cannot be
                        // opened. Those stay visible but cannot enable Next.
                        currentDatabases = proxy.GetDatabases();
                      }
                    }
                    else
                    {
                      // These error texts are set from the background thread and leave
                      // currentDatabases null, so the list stays empty.
                      NumMeetingsText = string.Format(Properties.Resources.ErrorConnectingToHost_WrongVersion, ServerName);
                    }
                  }
                  else
                  {
                    NumMeetingsText = string.Format(Properties.Resources.ErrorConnectingToHost_NotReady, ServerName);
                  }
                }

                if (currentDatabases != null)
                {
                  // Items are added on the UI thread asynchronously, so HideLoadingPanel below may
                  // run before this update completes.
                  _dispatcher.BeginInvoke(new Action(() =>
                   {
                     if (generation != _populateGeneration) return;

                     int i = 0;

                     currentDatabases.Sort(CompareDatabases);

                     currentDatabases.ForEach(
                       e =>
                       {
                         // Each item is resolved from the container so that it receives the event
                         // aggregator it publishes Checked through.
                         MeetingInfo meeting = _container.Resolve<MeetingInfo>();
                         meeting.Database = e;
                         meeting.MeetingHost = ServerName;
                         ListBoxItems.Add(meeting);
                         OnPropertyChanged("IsMeetingListBoxVisible");
                       });

                     i = currentDatabases.Count;

                     // A single result is selected automatically, which re-queries Next. For
                     // example, one Ok database in Join mode enables Open straight away.
                     if (ListBoxItems.Count == 1)
                     {
                       SelectedItem = ListBoxItems[0];
                     }

                     // A count of 1 reads as "1" plus the singular MeetingFound text. Counts of 0
                     // or 3 use the plural MeetingsFound.
                     NumMeetingsText = i + " " + ((i == 1) ? Talrelia.Modules.Properties.Resources.MeetingFound : Talrelia.Modules.Properties.Resources.MeetingsFound);
                   }));
                }
              }
            }
            catch (Exception)
            {
              // Any exception from connecting or querying replaces the count text with a
              // connection error that names the host.
              NumMeetingsText = string.Format(Properties.Resources.ErrorConnectingToHost, ServerName);
            }
            GetParent().HideLoadingPanel();
            OnPropertyChanged("IsMeetingListVisible");
            OnPropertyChanged("Mode");
          });
      }
      else
      {
        // Hidden mode leaves the existing items in place and only refreshes the visibility
        // properties.
        OnPropertyChanged("IsMeetingListVisible");
        OnPropertyChanged("Mode");
      }
    }
  }

}
