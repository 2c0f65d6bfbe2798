/*
 * Holds the bindable state of a smartcard message: title, main and sub message, message type, and
 * whether each of the OK, Cancel and Close buttons is visible. Every setter except
 * ShowSmartcardMessage raises a change notification under its own property name, so bound views
 * update as a caller fills in a message.
 */
using Talrelia.CALExtensions;
using Talrelia.Data;
using Talrelia.MVVM;
using Talrelia.SmartCard;

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using System;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public class SmartcardMessageViewModel : ViewModelBase, ISmartcardMessageViewModel
    {
        #region Private Fields

        private IEventAggregator _eventAggregator;
        private IUnityContainer _container;
        /// <summary>
        /// Holds the enum's zero value until Type is assigned.
        /// </summary>
        private SmartcardMessageInfo.MessageType _messageType;

        /// <summary>
        /// All button flags start false until a caller sets them.
        /// </summary>
        private bool _okVisible;
        private bool _cancelVisible;
        private bool _closeVisible;
        private bool _showSmartcardMessage;

        /// <summary>
        /// Placeholder texts that stay in place until a caller assigns Title, InfoMessage and
        /// SubMessage.
        /// </summary>
        private string _title = "Title";
        private string _message = "Smartcard Message inserted here";
        private string _submessage = "submessage";

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the dependencies; no display state is set here.
        /// </summary>
        public SmartcardMessageViewModel(IEventAggregator eventAggregator, IUnityContainer container)
        {
            _container = container;
            _eventAggregator = eventAggregator;
        }

        #endregion Constructor

        #region Public properties

        public bool CancelVisible
        {
            get { return _cancelVisible; }
            set
            {
                _cancelVisible = value;
                OnPropertyChanged("CancelVisible");
            }
        }

        public bool OKVisible
        {
            get { return _okVisible; }
            set
            {
                _okVisible = value;
                OnPropertyChanged("OKVisible");
            }
        }

        public bool CloseVisible
        {
            get { return _closeVisible; }
            set
            {
                _closeVisible = value;
                OnPropertyChanged("CloseVisible");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string InfoMessage
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("InfoMessage");
            }
        }

        public string SubMessage
        {
            get { return _submessage; }
            set { _submessage = value;
            OnPropertyChanged("SubMessage");
            }
        }

        public SmartcardMessageInfo.MessageType Type
        {
            get { return _messageType; }
            set {
                _messageType = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter raises no change notification, so a bound view
        /// does not pick up a new value by itself.
        /// </summary>
        public bool ShowSmartcardMessage
        {
            get { return _showSmartcardMessage; }
            set { _showSmartcardMessage = value; }
        }

        /// <summary>
        /// Gets or sets the view that owns this view model
        /// </summary>
        public ISmartcardMessageView View { get; set; }

        #endregion PUblic properties

    }
}
