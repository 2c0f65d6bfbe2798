/*
 * Backs the summary panel, which shows the active host, session and database. Its computed
 * properties do their work each time they are read. CurrentSession opens a short-lived send-only
 * service proxy to the host. The host and database names come from the manager view model, which
 * is resolved from the container on first use. Turning IsShowingSummary on raises change
 * notifications for those properties, so bindings read them again. Close publishes the back-button
 * event for other subscribers to handle.
 */
using System;
using Talrelia.Diagnostics;
using Talrelia.MVVM;
using Talrelia.Modules.Properties;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Unity;

namespace Talrelia.Modules
{
    public class MeetingSummaryViewModel : ViewModelBase, IMeetingSummaryViewModel
    {
        #region variables
        private String _title = String.Empty;
        private bool _isShowingSummary;
        private IEventAggregator _eventAggregator;
        private IUnityContainer _container;
        /// <summary>
        /// Stays null until GetParent first runs. The manager is a container singleton, so the
        /// cached reference is the same shared instance.
        /// </summary>
        private IMeetingManagerViewModel _parent;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Null means no host is chosen: CurrentSession then returns null and CurrentHostText
        /// returns an empty string. Setting it raises no change notification, so bindings see a new
        /// host only when IsShowingSummary is next set to true.
        /// </summary>
        public String ServerName { private get; set; }

        public String MeetingHost { get; set; }
        #endregion

        #region constructor and init
        public MeetingSummaryViewModel(IUnityContainer container, IMeetingSummaryView view, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            View = view;
            // Gives the view a back-reference so it can bind to this object.
            View.ViewModel = this;
            _container = container;
            // CanClose always returns true, so the command is never disabled.
            CloseCommand = new DelegateCommand<Object>(Close, CanClose);
            Title = Resources.MeetingInfo;
        }

        #endregion

        #region IMeetingSummaryViewModel Members

        public bool Response { get; set; }
       
        public bool IsShowingSummary
        {
            get { return _isShowingSummary; }
            set
            {
                _isShowingSummary = value;
                OnPropertyChanged("IsShowingSummary");
                // Only turning the panel on re-reads the computed values. Setting true raises four
                // notifications plus the frame event. Setting false raises one notification plus
                // the frame event.
                if (_isShowingSummary)
                {
                    OnPropertyChanged("CurrentSession");
                    OnPropertyChanged("CurrentHostText");
                    OnPropertyChanged("DatabaseName");
                }
                // Published on every set, even when the value is unchanged, and always with a null
                // payload.
                _eventAggregator.GetEvent<MeetingManagerFrameWindowVisibilityChangedEvent>().Publish(null);
            }
        }
        public IMeetingSummaryView View { get; set; }

        /// <summary>
        /// Each read builds a new proxy and disposes it at the end of the using block, so every
        /// binding refresh costs a service round trip.
        /// </summary>
        public Talrelia.Data.Session CurrentSession
        {
            get
            {
                try
                {
                    // The session is per host so needs to use the current host
                    if (ServerName == null)
                    {
                        return null;
                    }
                    using (var service = new Services.SessionManagerServiceSendOnlyProxy("SessionManagerServiceClient", "net.tcp://" + ServerName))
                    {
                        service.RetryOpen = false;
                        // The && means the version is asked for only when the service reports
                        // Ready. A session is returned only when the major version is 3; in any
                        // other case the result is null.
                        if (service.GetServiceInitialisationStatus() == Services.ServiceInitialisationStatus.Ready && service.GetServiceVersion().Major == 3)
                        {
                            return service.GetCurrentSession();
                        }
                        return null;
                    }
                }
                catch (Exception e)
                {
                    Log.Error("*-*-*-*- Exception in CurrentSession: " + e);
                    return null;
                }
            }
        }

        public String Title
        {
            get { return _title; }
            set 
            { 
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public String CurrentHostText
        {
            get
            {
                if (ServerName == null)
                {
                    return String.Empty;
                }
                // The display name is worked out by the manager view model from the raw server
                // name.
                return GetParent().GetServerDisplayName(ServerName);
            }
        }

        public String DatabaseName
        {
            get
            {
                // Exceptions from the manager are logged and an empty string is returned, so the
                // panel still renders.
                try
                {
                    return GetParent().GetDatabaseDisplayName();
                }
                catch (Exception e)
                {
                    Log.Error("*-*-*-*- Exception in DatabaseName: " + e); 
                    return String.Empty; 
                }
            }
        }


        public DelegateCommand<Object> CloseCommand { get; set; }

        #endregion

        #region private and protected methods


        private void Close(Object o)
        {
            // The parameter is passed through unused; GoBack only publishes the event.
            GoBack(o);
        }



        private bool CanClose(object o)
        {
            return true;
        }

        #region goBack
        private void GoBack(object param)
        {
            // Publishes the back event with an empty payload. Any screen change is left to
            // subscribers.
            _eventAggregator.GetEvent<MeetingMgrBackButtonPressedEvent>().Publish("");
        }
        #endregion

        /// <summary>
        /// Resolves the manager lazily on first call and caches it in _parent for later calls.
        /// </summary>
        private IMeetingManagerViewModel GetParent()
        {
            if (_parent == null)
            {
                _parent = _container.Resolve<IMeetingManagerViewModel>();
            }
            return _parent;
        }

        
        #endregion
    }
}
