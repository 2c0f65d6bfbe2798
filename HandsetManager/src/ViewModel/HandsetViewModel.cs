using System;
using System.Linq;
using System.Windows.Media;
using Talrelia.MVVM;
using ConnectorManagementAPI;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    public class HandsetViewModel : ViewModelBase
    {
        private string _location;
        private bool _isBasestation;
        private string _basestation;
        private bool _connected;
        private int _handsetId;
        private int? _smartcardId;
        private int? _handsetIndex;
        private bool? _smartcardPresent;
        private bool? _inUse;
        private bool? _duplicateIndex;
        private int? _batteryLevel;
        private int? _batteryRemainingCapacitymAh;
        private int? _batteryTotalCapacitymAh;
        private int? _currentmA;
        private int? _signalStrength;
        private string _response;
        private bool? _isMicrophoneOpen;
        private int _timeOfLastResponse;
        private int? _networkID;
        private int? _radioSequence;
        private string _firmwareVersion;
        private string _configVersion;
        private bool? _isCharging;

        public HandsetViewModel(DeviceStatus device)
        {
            UpdateFromDeviceStatus(device);
        }

        /// <summary>
        /// Gets the Background used for the Handset Index display.
        /// </summary>
        public Brush HandsetIndexBackground
        {
            get
            {
                if (this._duplicateIndex.HasValue && (((bool)this._duplicateIndex == true)))
                {
                    return new SolidColorBrush(Colors.Red);
                }
                else if (!this._isBasestation && this._handsetIndex.HasValue && (this._handsetIndex == 0))
                {
                    // Only Basestations should be using this index.
                    return new SolidColorBrush(Colors.Orange);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public string Location
        {
            get { return this._location; }
            set
            {
                if (string.Compare(this._location, value) != 0)
                {
                    this._location = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is basestation.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is basestation; otherwise, <c>false</c>.
        /// </value>
        public bool IsBasestation
        {
            get { return this._isBasestation; }
        }

        /// <summary>
        /// Gets or sets the basestation.
        /// Will be empty/null for Basestation, but will indicate Basestation UID for Handsets.
        /// </summary>
        /// <value>The basestation.</value>
        public string Basestation
        {
            get { return this._basestation; }
            set
            {
                if (string.Compare(this._basestation, value) != 0)
                {
                    this._basestation = value;
                    OnPropertyChanged("Basestation");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if connected; otherwise, <c>false</c>.
        /// </value>
        public bool Connected
        {
            get
            {
                return this._connected;
            }
            set
            {
                if (this._connected != value)
                {
                    this._connected = value;
                    if (!this._connected)
                    {
                        this.ClearDisconnectedFields();
                    }
                    OnPropertyChanged("Connected");
                    OnPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Gets or sets the handset id.
        /// Only Handsets will have Handset Ids.
        /// </summary>
        /// <value>The handset id.</value>
        public int HandsetId
        {
            get { return this._handsetId; }
            set
            {
                if (this._handsetId != value)
                {
                    this._handsetId = value;
                    OnPropertyChanged("HandsetId");
                }
            }
        }

        /// <summary>
        /// Gets or sets the smartcard id.
        /// Only Handsets will have Smart Card Ids.
        /// </summary>
        /// <value>The smartcard id.</value>
        public int? SmartcardId
        {
            get { return this._smartcardId; }
            set
            {
                if (!this._smartcardId.Equals(value))
                {
                    this._smartcardId = value;
                    OnPropertyChanged("SmartcardId");
                }
            }
        }

        /// <summary>
        /// Gets the handset index display.
        /// </summary>
        /// <value>The handset index display.</value>
        public string HandsetIndexDisplay
        {
            get
            {
                if (!this._handsetIndex.HasValue)
                {
                    return null;
                }
                else if (this._duplicateIndex.HasValue && this._duplicateIndex.Value)
                {
                    return string.Concat(this._handsetIndex, " ", Properties.Resources.Duplicate); 
                }
                else
                {
                    return this._handsetIndex.ToString();
                }
            }
        }

        /// <summary>
        /// Gets or sets the handset index.
        /// </summary>
        /// <value>The handset index.</value>
        public int? HandsetIndex
        {
            get { return this._handsetIndex; }
            set
            {
                if (!this._handsetIndex.Equals(value))
                {
                    this._handsetIndex = value;
                    OnPropertyChanged("HandsetIndexDisplay");
                    OnPropertyChanged("HandsetIndexBackground");
                    OnPropertyChanged("HandsetIndex");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [smartcard present].
        /// </summary>
        /// <value><c>true</c> if [smartcard present]; otherwise, <c>false</c>.</value>
        public bool? SmartcardPresent
        {
            get { return this._smartcardPresent; }
            set
            {
                if (!this._smartcardPresent.Equals(value))
                {
                    this._smartcardPresent = value;
                    OnPropertyChanged("SmartcardPresent");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in use.
        /// </summary>
        /// <value><c>true</c> if in use; otherwise, <c>false</c>.</value>
        public bool? InUse
        {
            get { return this._inUse; }
            set
            {
                if (!this._inUse.Equals(value))
                {
                    this._inUse = value;
                    OnPropertyChanged("InUse");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has the duplicate index.
        /// </summary>
        /// <value>
        /// <c>true</c> if the index is duplicated; otherwise, <c>false</c>.</value>
        public bool? DuplicateIndex
        {
            get { return this._duplicateIndex; }
            set
            {
                if (!this._duplicateIndex.Equals(value))
                {
                    this._duplicateIndex = value;
                    OnPropertyChanged("HandsetIndexDisplay");
                    OnPropertyChanged("HandsetIndexBackground");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this Handset is charging.
        /// </summary>
        /// <value><c>true</c> if [charging]; otherwise, <c>false</c>.</value>
        public bool? IsCharging
        {
            get { return this._isCharging; }
            set
            {
                if (!this._isCharging.Equals(value))
                {
                    this._isCharging = value;
                    OnPropertyChanged("IsCharging");
                }
            }
        }

        /// <summary>
        /// Gets or sets the battery level.
        /// </summary>
        /// <value>The battery level.</value>
        public int? BatteryLevel
        {
            get { return this._batteryLevel; }
            set
            {
                if (!this._batteryLevel.Equals(value))
                {
                    this._batteryLevel = value;
                    OnPropertyChanged("BatteryLevel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the battery remaining capacity (mAh).
        /// </summary>
        /// <value>The battery remaining capacity (mAh).</value>
        public int? BatteryRemainingCapacitymAh
        {
            get { return this._batteryRemainingCapacitymAh; }
            set
            {
                if (!this._batteryRemainingCapacitymAh.Equals(value))
                {
                    this._batteryRemainingCapacitymAh = value;
                    OnPropertyChanged("BatteryRemainingCapacitymAh");
                }
            }
        }

        /// <summary>
        /// Gets or sets the total battery capacity (mAh).
        /// </summary>
        /// <value>The total battery capacity (mAh).</value>
        public int? BatteryTotalCapacitymAh
        {
            get { return this._batteryTotalCapacitymAh; }
            set
            {
                if (!this._batteryTotalCapacitymAh.Equals(value))
                {
                    this._batteryTotalCapacitymAh = value;
                    OnPropertyChanged("BatteryTotalCapacitymAh");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current in milliamps (mA).
        /// </summary>
        /// <value>The current in milliamps (mA).</value>
        public int? CurrentmA
        {
            get
            {
                if (this._isCharging.HasValue && this.IsCharging.Value == true)
                {
                    return 0;
                }
                return this._currentmA;
            }
            set
            {
                if (!this._currentmA.Equals(value))
                {
                    this._currentmA = value;
                    OnPropertyChanged("CurrentmA");
                }
            }
        }

        /// <summary>
        /// Gets or sets the signal strength.
        /// </summary>
        /// <value>The signal strength.</value>
        public int? SignalStrength
        {
            get { return this._signalStrength; }
            set
            {
                if (!this._signalStrength.Equals(value))
                {
                    this._signalStrength = value;
                    OnPropertyChanged("SignalStrength");
                }
            }
        }

        /// <summary>
        /// Gets or sets the response to the last command.
        /// </summary>
        /// <value>The response.</value>
        public string Response
        {
            get { return this._response; }
            set
            {
                if (this._response != value)
                {
                    this._response = value;
                    OnPropertyChanged("Response");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is microphone open.
        /// </summary>
        /// <value><c>true</c> if this instance is microphone open; otherwise, <c>false</c>.</value>
        public bool? IsMicrophoneOpen
        {
            get { return this._isMicrophoneOpen; }
            set
            {
                if (!this._isMicrophoneOpen.Equals(value))
                {
                    this._isMicrophoneOpen = value;
                    OnPropertyChanged("IsMicrophoneOpen");
                }
            }
        }

        /// <summary>
        /// Gets or sets the time of last response.
        /// </summary>
        /// <value>The time of last response.</value>
        public int TimeOfLastResponse
        {
            get { return this._timeOfLastResponse; }
            set
            {
                if (this._timeOfLastResponse != value)
                {
                    this._timeOfLastResponse = value;
                    OnPropertyChanged("TimeOfLastResponse");
                }
            }
        }

        /// <summary>
        /// Gets or sets the network ID.
        /// </summary>
        /// <value>The network id.</value>
        public int? NetworkID
        {
            get { return this._networkID; }
            set
            {
                if (!this._networkID.Equals(value))
                {
                    this._networkID = value;
                    OnPropertyChanged("NetworkID");
                }
            }
        }

        /// <summary>
        /// Gets or sets the radio sequence.
        /// </summary>
        /// <value>The radio sequence.</value>
        public int? RadioSequence
        {
            get { return this._radioSequence; }
            set
            {
                if (!this._radioSequence.Equals(value))
                {
                    this._radioSequence = value;
                    OnPropertyChanged("RadioSequence");
                }
            }
        }

        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        /// <value>The firmware version.</value>
        public string FirmwareVersion
        {
            get { return this._firmwareVersion; }
            set
            {
                if (string.Compare(this._firmwareVersion, value) != 0)
                {
                    this._firmwareVersion = value;
                    OnPropertyChanged("FirmwareVersion");
                }
            }
        }

        /// <summary>
        /// Gets or sets the config version.
        /// </summary>
        /// <value>The config version.</value>
        public string ConfigVersion
        {
            get { return this._configVersion; }
            set
            {
                if (string.Compare(this._configVersion, value) != 0)
                {
                    this._configVersion = value;
                    OnPropertyChanged("ConfigVersion");
                }
            }
        }

        /// <summary>
        /// Gets the status of the connected handset.
        /// </summary>
        /// <value>The status.</value>
        public string Status
        {
            get
            {
                if (!this._connected)
                {
                    return Properties.Resources.Disconnected;
                }
                else
                {
                    return Properties.Resources.Connected;
                }
            }
        }

        /// <summary>
        /// Updates from the device status.
        /// </summary>
        /// <param name="device">The device status.</param>
        internal void UpdateFromDeviceStatus(DeviceStatus device)
        {
            if (device.IsBaseStation != null)
            {
                this._isBasestation = (bool)device.IsBaseStation;
            }
            else
            {
                this._isBasestation = false;
            }
            this.Basestation = device.Basestation;
            this.Location = device.Location;
            this.HandsetId = int.Parse(device.UID);
            this.Connected = !device.Disconnected;

            if (this.Connected)
            {
                // Update the fields that are only set if Connected
                this.CurrentmA = device.CurrentmA;
                this.BatteryRemainingCapacitymAh = device.BatteryRemainingCapacitymAh;
                this.BatteryTotalCapacitymAh = device.BatteryTotalCapacitymAh;
                this.BatteryLevel = (BatteryTotalCapacitymAh == 0) ? 0 : (100 * BatteryRemainingCapacitymAh) / BatteryTotalCapacitymAh;
                this.ConfigVersion = device.ConfigName;
                this.FirmwareVersion = device.FirmwareVersion == null ? null : device.FirmwareVersion.ToString();
                this.HandsetIndex = device.Index == null ? (int?)null : (int)(ushort)device.Index;
                this.SignalStrength = device.SignalLevel;
                this.NetworkID = device.NetworkID == null ? (int?)null : (int)(ushort)device.NetworkID;
                this.RadioSequence = device.RadioSequence == null ? (int?)null : (int)(byte)device.RadioSequence;
                this.SmartcardPresent = device.IsSmartCardInserted;
                this.InUse = device.IsInUse;
                this.DuplicateIndex = device.DuplicateIndex;
                this.IsCharging = device.IsCharging;
            }
            else
            {
                this.ClearDisconnectedFields();
            }
        }

        /// <summary>
        /// Clears all of the fields that are only set when connected.
        /// </summary>
        private void ClearDisconnectedFields()
        {
            this.CurrentmA = null;
            this.BatteryRemainingCapacitymAh = null;
            this.BatteryTotalCapacitymAh = null;
            this.BatteryLevel = null;
            this.ConfigVersion = null;
            this.FirmwareVersion = null;
            this.HandsetIndex = null;
            this.SignalStrength = null;
            this.NetworkID = null;
            this.RadioSequence = null;
            this.SmartcardPresent = null;
            this.InUse = null;
            this.DuplicateIndex = null;
            this.IsCharging = null;
        }
    }
}
