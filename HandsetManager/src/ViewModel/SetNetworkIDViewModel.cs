/*
 * View model for the set network ID dialog. The constructor links the view and this view model in
 * both directions and keeps the parent view model. NetworkID and BasestationUID hold the values
 * bound from the dialog. SetNetworkIDCommand, created on first use, passes both values to the
 * parent's RequestChangeNetworkID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Talrelia.MVVM;
using Talrelia.SystemManager.HandsetManager.View;
using Talrelia.SystemManager.HandsetManager.Properties;
using ConnectorManagementAPI;
using System.ServiceModel;


namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    public class SetNetworkIDViewModel : ViewModelBase, ISetNetworkIDViewModel
    {
        /* Private member data */
        private IHandsetManagerViewModel _parentVM;
        private int _networkID;
        private uint _basestationUID;

        DelegateCommand<Object> setNetworkIDCommand;
        ObservableCollection<HandsetViewModel> _handsets;



        /* Public interface */

        public SetNetworkIDViewModel(ISetNetworkIDView view, IHandsetManagerViewModel parentVM)
        {
            // Any exception from these assignments is reported in a message box instead of being
            // thrown, so construction still completes.
            try
            {
                this.View = view;
                this.View.ViewModel = this;

                this._parentVM = parentVM;

            }
            catch (EndpointNotFoundException e)
            {
                // EndpointNotFoundException is the WCF exception for an unreachable endpoint, so
                // it gets a message naming the hub service. Other exceptions fall through to the
                // general handler below.
                MessageBox.Show("The TALRELIA Hub service cannot be found." + Environment.NewLine + Environment.NewLine + e.Message,
                    Properties.Resources.HandsetManager, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception : " + e.Message);
            }
        }

        /// <summary>
        /// The setter raises no change notification, so bindings keep showing the old collection if
        /// it is replaced.
        /// </summary>
        public ObservableCollection<HandsetViewModel> Handsets 
        {
            get
            {
                return _handsets;
            }
            set
            {
                _handsets = value;
            }            
        }

        public int NetworkID
        {
            get
            {
                return this._networkID;
            }
            set
            {
                this._networkID = value;
                // Notification is raised on every assignment, even when the value does not change.
                OnPropertyChanged("NetworkID");

            }
            
        }

        public uint BasestationUID
        {
            get
            {
                return this._basestationUID;
            }
            set
            {
                this._basestationUID = value;
                OnPropertyChanged("BasestationUID");
            }
        }



        public ICommand SetNetworkIDCommand
        {
            get
            {
                // The command is built on the first read and the same instance is returned after
                // that.
                if (setNetworkIDCommand == null)
                    setNetworkIDCommand = new DelegateCommand<Object>(SetNetworkID);
                return setNetworkIDCommand;
            }
        }

        public ISetNetworkIDView View { get; set; }

        public void ConnectedDeviceStatusListUpdate(List<DeviceStatus> addedDevices, List<DeviceStatus> removedDevices, List<DeviceStatus> changedDevices)
        {
        }


        /* Private interface */

        private void SetNetworkID(Object param)
        {
            // Sends whatever values the bindings last wrote. No range check is done here.
            this._parentVM.RequestChangeNetworkID(this.BasestationUID, this.NetworkID);
        }
    }
}
