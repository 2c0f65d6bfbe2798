/*
 * Backs the message panel inside the meeting wizard. The view and event aggregator are injected,
 * the view gets this instance, and OK and Cancel are exposed as commands. A caller sets Title,
 * MessageText and Mode, then IsShowingMessage; each setter raises property-changed so bindings
 * refresh. Both buttons record a bool in Response and publish the same next-button event, so
 * whoever handles that event reads Response to learn which button was pressed.
 */
namespace Talrelia.Modules
{
    using Microsoft.Practices.Composite.Events;
    using Talrelia.Modules.Meeting;
    using Microsoft.Practices.Composite.Presentation.Commands;

    /// <summary>
    /// Viewmodel for the message panel shown within the meeting manager
    /// </summary>
    public class MeetingMessageViewModel : MVVM.ViewModelBase, IMeetingMessageViewModel
    {
        private bool _isShowingMessage;
        private IEventAggregator _eventAggregator;
        private MeetingMessageMode _mode;
        private string _messageText = string.Empty;
        private string _title = string.Empty;

        /// <summary>
        /// OK shows a single button; YesNo and OKCancel show two buttons and differ only in their
        /// labels.
        /// </summary>
        public enum MeetingMessageMode { OK, YesNo, OKCancel };

        public MeetingMessageViewModel(IMeetingMessageView view, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            this.View = view;
            // Hands this instance to the view so its bindings resolve against it; this relies on
            // View being assigned on the line above.
            this.View.ViewModel = this;

            this.OKCommand = new DelegateCommand<object>(OnOK);
            this.CancelCommand = new DelegateCommand<object>(OnCancel);
        }

        #region IMeetingMessageViewModel interface

        /// <summary>
        /// The response (OK/Cancel/No) button the user pressed
        /// </summary>
        public bool Response
        {
            get;
            set;
        }

        /// <summary>
        /// Is the form showing this message?
        /// </summary>
        public bool IsShowingMessage
        {
            get
            {
                return _isShowingMessage;
            }
            set
            {
                _isShowingMessage = value;
                this.OnPropertyChanged("IsShowingMessage");
                // Publishes with a null payload on every set, even when the value is unchanged, so
                // subscribers learn only that visibility changed and must read the state
                // themselves.
                _eventAggregator.GetEvent<MeetingManagerFrameWindowVisibilityChangedEvent>().Publish(null);
            }
        }

        /// <summary>
        /// Determines which options will appear at the bottom of the view
        /// </summary>
        public MeetingMessageMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
                // No change is raised for Mode itself; the three derived properties are raised
                // because their getters read _mode. For example, switching from OK to YesNo
                // relabels the buttons Yes and No and makes the second button visible.
                this.OnPropertyChanged("OKButtonText");
                this.OnPropertyChanged("CancelButtonText");
                this.OnPropertyChanged("IsCancelButtonVisible");
            }
        }

        public string OKButtonText
        {
            get
            {
                // Only YesNo relabels this button; OK and OKCancel both use the OK resource
                // string.
                if (_mode == MeetingMessageMode.YesNo)
                {
                    return Properties.Resources.Yes;
                }
                else
                {
                    return Properties.Resources.OK;
                }
            }
        }

        public string CancelButtonText
        {
            get
            {
                if (_mode == MeetingMessageMode.YesNo)
                {
                    return Properties.Resources.No;
                }
                else
                {
                    return Properties.Resources.Cancel;
                }
            }
        }

        public bool IsCancelButtonVisible
        {
            get
            {
                // Hidden only in OK mode, so a single-button message can only produce Response =
                // true.
                return (_mode != MeetingMessageMode.OK);
            }
        }

        /// <summary>
        /// The view that is bound to this viewmodel
        /// </summary>
        public IMeetingMessageView View
        {
            get;
            set;
        }

        /// <summary>
        /// The displayed message text
        /// </summary>
        public string MessageText
        {
            get
            {
                return _messageText;
            }
            set
            {
                _messageText = value;
                this.OnPropertyChanged("MessageText");
            }
        }

        /// <summary>
        /// The displayed message title
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                this.OnPropertyChanged("Title");
            }
        }

        #endregion

        #region Commands

        // OK Command and handler
        public DelegateCommand<object> OKCommand
        {
            get;
            set;
        }

        public DelegateCommand<object> CancelCommand
        {
            get;
            set;
        }
        #endregion

        #region Helper methods

        private void OnOK(object param)
        {
            // Response is set before the event is published so a handler already sees the answer;
            // in YesNo mode true means Yes.
            this.Response = true;
            _eventAggregator.GetEvent<MeetingMgrNextButtonPressedEvent>().Publish(null);
        }

        private void OnCancel(object param)
        {
            // Both buttons publish the same event, so this false value is the only way No or
            // Cancel is told apart from OK.
            this.Response = false;
            _eventAggregator.GetEvent<MeetingMgrNextButtonPressedEvent>().Publish(null);
        }

        #endregion
    }
}
