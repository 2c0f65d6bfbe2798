/*
 * View model for the list of licensed receivers. Hub connection events arrive through the event
 * aggregator, and each Changed state builds a new ClickManagement proxy subscribed to three event
 * types, with this object as callback. Callbacks reach OnEvent on a service thread and are queued
 * onto the dispatcher captured at construction. A licence data event replaces the whole list. The
 * delete command is enabled by the _connected flag. The check command's enabled test tracks the
 * ticked entries and updates SelectedReceiverUID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Talrelia.MVVM;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Events;
using System.ServiceModel;
using Microsoft.Practices.Unity;
using System.ServiceModel.Channels;
using System.Security.Cryptography.X509Certificates;
using ClickManagementAPIProxy;
using System.Security.Cryptography.Xml;
using System.Windows.Threading;
using System.ServiceModel.Description;
using SubscriptionServices;
using ClickManagementAPI;


namespace LicensedReceivers
{
    public class LicensedReceiversViewModel : ViewModelBase, ISubscriptionEvent
    {
        public LicensedReceiversViewModel(IEventAggregator eventAggregator, IUnityContainer container)
        {
            LicensedReceivers = new ObservableCollection<LicensedReceiver>();

            // Captures the dispatcher of the constructing thread. Every callback is posted to it,
            // so the view model must be built on the UI thread for the ObservableCollection
            // updates to be allowed.
            dispatcher = Dispatcher.CurrentDispatcher;

            _eventAggregator = eventAggregator;

            _eventAggregator.GetEvent<Talrelia.Modules.Shared.Events.HubConnectionEvent>().Subscribe(OnHubConnectionStatus);

            _container = container;

            DeleteLicenseCommand = new DelegateCommand<object>(DeleteLicense, CanDeleteLicense);
            CheckSelectedLicenseCommand = new DelegateCommand<object>(CheckSelectedLicense, CanCheckSelectedLicense);
        }

        public ObservableCollection<LicensedReceiver> LicensedReceivers { get; set; }

        public DelegateCommand<object> DeleteLicenseCommand { get; private set; }
        public DelegateCommand<object> CheckSelectedLicenseCommand { get; private set; }

        /// <summary>
        /// The view uses this container to resolve the licence key entry's view model.
        /// </summary>
        public IUnityContainer Container
        {
            get
            {
                return _container;
            }
        }

        public String SelectedReceiverUID
        {
            get
            {
                return _selectedReceiverId;
            }
            set
            {
                _selectedReceiverId = value;
                OnPropertyChanged("SelectedReceiverUID");
            }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality. Any number of matching entries, one or
        /// more, gives true.
        /// </summary>
        public bool IsReceiverLicensed(string receiverUID)
        {
            IEnumerable<LicensedReceiver> existingReceivers = from l in LicensedReceivers
                                          where l.ReceiverUID == receiverUID
                                          select l;

            return (existingReceivers.Count() > 0);
        }

        #region ISubscriptionEvent

        /// <summary>
        /// The type name is read on the calling thread, then handling is queued with BeginInvoke so
        /// the callback does not wait for the UI. A null payload is dropped, and event types other
        /// than the three cases fall through the switch and are ignored.
        /// </summary>
        public void OnEvent(SubscriptionServices.EventBase payload)
        {
            if (payload != null)
            {
                String eventType = payload.GetType().FullName;

                dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                {
                    switch (eventType)
                    {
                        // Matching is by exact full type name, the same names listed in
                        // SubscribeToFeature's registeredEvents.
                        case "ClickManagementAPI.ReceiverFileLicenseDataEvent":
                            {
                                ReceiverLicenseFileDataReceived(payload as ClickManagementAPI.ReceiverFileLicenseDataEvent);
                            }
                            break;

                        case "SubscriptionServices.SubscribedEvent":
                            {
                                HandleConnected();
                            }
                            break;

                        case "SubscriptionServices.FaultedEvent":
                            {
                                HandleDisconnected();
                            }
                            break;
                    }
                }));
            }
        }

        #endregion

        /// <summary>
        /// Needs a proxy created by an earlier SubscribeToFeature. The call goes straight to the
        /// service with no local check.
        /// </summary>
        public ReceiverLicenseInstallInfo InstallReceiverLicense(byte[] file, string filename)
        {
            return _clickManagementProxy.InstallReceiverLicense(file, filename);
        }

        private void ReceiverLicenseFileDataReceived(ClickManagementAPI.ReceiverFileLicenseDataEvent data)
        {
            // Each data event carries the full list, so entries are rebuilt from scratch.
            // Receivers absent from the event disappear, and any ticks the user set are lost.
            LicensedReceivers.Clear();

            foreach (ReceiverFileLicenseData rd in data.Data)
            {
                LicensedReceivers.Add(new LicensedReceiver(rd.Id, rd.LicensedHandsetLimit) { FromDateTime = rd.FromDateTime, ToDateTime = rd.ToDateTime });
            }

            // An empty property name tells WPF bindings that every property may have changed.
            OnPropertyChanged(string.Empty);
        }

        private void HandleConnected()
        {
        }

        private void HandleDisconnected()
        {
            // Only the flag drops after a fault. The proxy stays in place until the next Changed
            // hub state replaces it.
            _connected = false;
        }

        private void OnHubConnectionStatus(Talrelia.Modules.Shared.Events.HubConnectionState hubConnectionState)
        {
            // Only the Changed state triggers a new subscription. Other states are ignored here.
            switch (hubConnectionState.State)
            {
                case Talrelia.Modules.Shared.Events.HubConnectionState.HubConnectionStates.Changed:
                    SubscribeToFeature(hubConnectionState.Address);
                    break;
            }
        }

        private void SubscribeToFeature(string address)
        {
            try
            {
                ClickManagementAPIProxyFactory factory = new ClickManagementAPIProxyFactory();

                List<string> registeredEvents = new List<string>
                {
                    typeof(SubscribedEvent).FullName,
                    typeof(FaultedEvent).FullName,
                    typeof(ClickManagementAPI.ReceiverFileLicenseDataEvent).FullName
                };

                System.ServiceModel.Channels.Binding binding = null;

                if (address.StartsWith("net.pipe://"))
                {
                    binding = new NetNamedPipeBinding();
                }
                else if (address.StartsWith("net.tcp://"))
                {
                    // TCP with security mode None, so no message or transport security is
                    // negotiated.
                    binding = new NetTcpBinding { Security = new NetTcpSecurity { Mode = SecurityMode.None } };
                }

                if (binding != null)
                {
                    var endpoint = new System.ServiceModel.EndpointAddress(new Uri(address + "clickmanagement"),
                                                          EndpointIdentity.CreateSpnIdentity(string.Empty),
                                                          new AddressHeader[0]);


                    (_clickManagementProxy as IDisposable)?.Dispose();
                    // Any earlier proxy is disposed just before this, so at most one subscription
                    // is held. "ClickSystemManager" is the subscriber name, and this object
                    // receives callbacks through OnEvent.
                    _clickManagementProxy = factory.CreateInstance(string.Empty, "ClickSystemManager", this, registeredEvents, binding, endpoint, false /*useCertBasedAuthentication*/);

                    // Set as soon as the proxy exists, without waiting for a SubscribedEvent.
                    _connected = true;
                }
            }
            catch (Exception e)
            {
                // Errors are logged at info level and swallowed. In that case the line setting
                // _connected is never reached, so the flag keeps its previous value.
                Talrelia.Diagnostics.Log.Info("Exception during SubscribeToFeature : " + e);
            }
        }

        /// <summary>
        /// Yields a receiver only when exactly one entry is ticked. None ticked, or two or more,
        /// both give null.
        /// </summary>
        private LicensedReceiver GetSelectedLicensedReceiver()
        {
            IEnumerable<LicensedReceiver> checkedReceivers = from l in LicensedReceivers
                                                             where l.IsSelected == true
                                                             select l;

            if (checkedReceivers.Count() != 1)
            {
                return null;
            }

            return checkedReceivers.First();
        }

        private void DeleteLicense(object param)
        {
            try
            {
                // With no single ticked entry this is null. The dereference below then throws into
                // the catch, so nothing is deleted and only a log line is written.
                LicensedReceiver checkedReceiver = GetSelectedLicensedReceiver();

                // A licence is named by receiver UID plus its validity window. The list is not
                // changed here, only when a new licence data event arrives.
                _clickManagementProxy.DeleteReceverLicense(checkedReceiver.ReceiverUID, checkedReceiver.FromDateTime, checkedReceiver.ToDateTime);
            }
            catch (Exception e)
            {
                Talrelia.Diagnostics.Log.Info("Exepction during DeleteLicense : " + e);
            }
        }

        private bool CanDeleteLicense(object param)
        {
            // Enabled by the connection flag alone, not by whether an entry is ticked.
            return _connected;
        }

        private void CheckSelectedLicense(object param)
        {

        }

        /// <summary>
        /// Runs whenever WPF asks whether the command can execute. With exactly one entry ticked it
        /// also updates SelectedReceiverUID and raises PropertyChanged. It returns true for one or
        /// more ticked entries, so with two ticked it returns true while SelectedReceiverUID keeps
        /// its old value.
        /// </summary>
        private bool CanCheckSelectedLicense(object param)
        {
            LicensedReceiver selectedReceiver = GetSelectedLicensedReceiver();

            if (selectedReceiver != null)
            {
                SelectedReceiverUID = GetSelectedLicensedReceiver().ReceiverUID;
            }


            return IsALicensedReceiverSelected();
        }

        private bool IsALicensedReceiverSelected()
        {
            IEnumerable<LicensedReceiver> checkedReceivers = from l in LicensedReceivers
                                                             where l.IsSelected == true
                                                             select l;

            // Counts every ticked entry, unlike GetSelectedLicensedReceiver, which needs exactly
            // one.
            return checkedReceivers.Count() > 0;
        }

        #region Private Fields

        private Dispatcher dispatcher;

        private string _selectedReceiverId = string.Empty;

        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Null until SubscribeToFeature first creates a proxy, and replaced on each Changed hub
        /// state.
        /// </summary>
        private ClickManagementAPIProxy.IClickManagementProxy _clickManagementProxy;

        /// <summary>
        /// Becomes true when a proxy is created and false on a FaultedEvent. It gates
        /// DeleteLicenseCommand.
        /// </summary>
        private bool _connected = false;

        private IUnityContainer _container;
        #endregion
    }
}
