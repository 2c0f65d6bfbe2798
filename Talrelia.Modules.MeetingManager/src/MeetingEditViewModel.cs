/*
 * Drives the single text-entry step of the meeting manager: typing a host computer name, a meeting
 * name for create or restore, or a computer name for mirroring. Choosing a Mode sets the title,
 * label and button text, clears the entry and refreshes the host line. The buttons do not act on
 * their own; they publish Back, Next or Change Host events carrying the typed text, and the
 * meeting manager handles those events. The meeting manager view model is looked up from the
 * container the first time it is needed and then cached.
 */
using System;
using System.Windows.Threading;
using Talrelia.MVVM;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Unity;

namespace Talrelia.Modules
{
  public class MeetingEditViewModel : ViewModelBase, IMeetingEditViewModel
  {
    private String _errorText = string.Empty;

    
    public bool IsMeetingEditVisible { get { return (_mode != MeetingEditMode.Hidden); } }
    private MeetingEditMode _mode;
    public MeetingEditMode Mode
    {
      get
      {
        return _mode;
      }
      set
      {
        // Order matters here. Labels are set for the new mode first. Then clearing TextBoxText
        // re-evaluates NextButtonCommand, so Next stays disabled until something is typed again.
        // ServerName should already hold the host, because it is read here to fill
        // CurrentHostText.
        _mode = value;
        SetupLabels();
        TextBoxText = string.Empty;
        CurrentHostText = GetParent().GetServerDisplayName(ServerName);

        OnPropertyChanged("Mode");
        OnPropertyChanged("IsMeetingEditVisible");
        OnPropertyChanged("IsChangeHostButtonVisible");
        // Published with a null payload on every Mode change, including a change to Hidden.
        _eventAggregator.GetEvent<MeetingManagerFrameWindowVisibilityChangedEvent>().Publish(null);
      }
    }

    /// <summary>
    /// Only the create and restore steps offer the option to change the host.
    /// </summary>
    public bool IsChangeHostButtonVisible { get { return (_mode == MeetingEditMode.CreateMeeting || _mode == MeetingEditMode.RestoreMeeting); } }

    public String ServerName { private get; set; }
    private String _title = string.Empty;
    public String Title
    {
      get
      {
        return _title;
      }
      private set
      {
        _title = value;
        OnPropertyChanged("Title");
      }
    }
    private String _nextButtonText = string.Empty;
    private String _labelText = string.Empty;
    private String _currentHostText;
    public String LabelText
    {
      get
      {
        return _labelText;
      }
      private set
      {
        _labelText = value;
        OnPropertyChanged("LabelText");
      }
    }

    public String NextButtonText
    {
      get
      {
        return _nextButtonText;
      }
      set
      {
        _nextButtonText = value;
        OnPropertyChanged("NextButtonText");
      }
    }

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

    public String CurrentHostText
    {
      get { return _currentHostText; }
      private set
      {
        _currentHostText = value;
        OnPropertyChanged("CurrentHostText");
      }
    }
    private String _textBoxText;
    public String TextBoxText
    {
      get { return _textBoxText; }
      set
      {
        _textBoxText = value;
        OnPropertyChanged("TextBoxText");
        // Every change to the text re-queries CanGoNext, so Next is enabled only while the text is
        // non-empty.
        NextButtonCommand.RaiseCanExecuteChanged();
      }
    }

    public DelegateCommand<object> BackButtonCommand { get; set; }
    public DelegateCommand<object> OKButtonCommand { get; set; }
    public DelegateCommand<object> NextButtonCommand { get; set; }
    public DelegateCommand<object> CloseCommand { get; set; }
    public DelegateCommand<object> ChangeHostCommand { get; set; }

    private Microsoft.Practices.Composite.Events.IEventAggregator _eventAggregator;
    private System.Windows.Threading.Dispatcher _dispatcher;

    public IMeetingEditView View { get; set; }
    private IUnityContainer _container;
    public MeetingEditViewModel(IUnityContainer container, IMeetingEditView view, IEventAggregator eventAggregator)
    {
      _container = container;
      _dispatcher = Dispatcher.CurrentDispatcher;
      _eventAggregator = eventAggregator;

      View = view;
      View.ViewModel = this;

      // Back is always enabled. Next is enabled only for non-empty text. OK, Close and Change Host
      // are always enabled.
      BackButtonCommand = new DelegateCommand<object>(GoBack, delegate (object _){return true;});
      NextButtonCommand = new DelegateCommand<object>(GoNext, CanGoNext);
      OKButtonCommand = new DelegateCommand<object>(OK, CanOK);
      CloseCommand = new DelegateCommand<object>(Close, CanClose);
      ChangeHostCommand = new DelegateCommand<object>(ChangeHost, CanChangeHost);
    }


    private void GoBack(Object o)
    {
      // Back carries the current text, which is an empty string after any Mode change rather than
      // null.
      _eventAggregator.GetEvent<MeetingMgrBackButtonPressedEvent>().Publish(_textBoxText);
    }

    private void GoNext(Object o)
    {
      _eventAggregator.GetEvent<MeetingMgrNextButtonPressedEvent>().Publish(_textBoxText);
    }

    private Boolean CanGoNext(Object o)
    {
      return (!string.IsNullOrEmpty(TextBoxText));
    }

    /// <summary>
    /// OK publishes the same Next event as GoNext. It is not gated on the text, so it can send an
    /// empty string.
    /// </summary>
    private void OK(Object o)
    {
      _eventAggregator.GetEvent<MeetingMgrNextButtonPressedEvent>().Publish(_textBoxText);
    }

    private Boolean CanOK(Object o)
    {
      return true;
    }

    private void Close(Object o)
    {
      // Closing is handled as Back and publishes the same event with the same text.
      GoBack(o);
    }

    private Boolean CanClose(Object o)
    {
      return true;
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
      // Title is cleared first. For Hidden, or any mode not listed, Title stays empty while
      // LabelText and NextButtonText keep the previous mode's values.
      Title = string.Empty;

      switch (_mode)
      {
        case MeetingEditMode.CreateMeeting:
          Title = Talrelia.Modules.Properties.Resources.CreateNewMeeting;
          LabelText = Talrelia.Modules.Properties.Resources.EnterMeetingName;
          NextButtonText = Talrelia.Modules.Properties.Resources.Next;
          break;
        case MeetingEditMode.MeetingHost:
          Title = Talrelia.Modules.Properties.Resources.MeetingHost;
          LabelText = Talrelia.Modules.Properties.Resources.EnterPCName;
          NextButtonText = Talrelia.Modules.Properties.Resources.Next;
          break;
        case MeetingEditMode.RestoreMeeting:
          Title = Talrelia.Modules.Properties.Resources.RestoreMeeting;
          LabelText = Talrelia.Modules.Properties.Resources.EnterMeetingName;
          NextButtonText = Talrelia.Modules.Properties.Resources.Next;
          break;
        // Mirroring is the only mode that labels the button OK instead of Next.
        case MeetingEditMode.Mirroring:
          Title = Talrelia.Modules.Properties.Resources.MirrorMeeting;
          LabelText = Talrelia.Modules.Properties.Resources.EnterPCNameForMirroring;
          NextButtonText = Talrelia.Modules.Properties.Resources.OK;
          break;
      }
    }

    private IMeetingManagerViewModel _parent = null;
    /// <summary>
    /// Resolves the meeting manager view model from the container on first use and reuses it
    /// afterwards.
    /// </summary>
    private IMeetingManagerViewModel GetParent()
    {
      if (_parent == null)
      {
        _parent = _container.Resolve<IMeetingManagerViewModel>();
      }
      return _parent;
    }
  }
}
