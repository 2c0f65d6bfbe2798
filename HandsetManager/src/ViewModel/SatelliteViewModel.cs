/*
 * Holds the display state of one relay satellite for binding: connection flag, network endpoint,
 * location, last ping text and send queue length. Each setter stores the value and then raises a
 * change notification through ViewModelBase with the property's own name, so bound views refresh.
 * It raises even when the new value equals the old one. Nothing here validates or formats a value,
 * so the code that fills the object decides what each value means and its range.
 */
using Talrelia.MVVM;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
{
    public class SatelliteViewModel : ViewModelBase
    {
        #region member variables

        /// <summary>
        /// Only the property setters below raise notifications, so assigning one of these fields
        /// directly would leave bound controls showing the old value.
        /// </summary>
        private bool _connected;                                                                                                                           
        private string _address;
        private int _dataPort;
        private int _controlPort;
        private string _location;
        private string _lastPing;
        private int _sendQueueLength;

        #endregion


        #region public properties

        public bool Connected
        {
            get
            {
                return _connected;
            }
            set
            {
                _connected = value;
                OnPropertyChanged("Connected");
            }
        }

        /// <summary>
        /// The name passed to OnPropertyChanged must match the property name exactly, because a
        /// mismatch stops bound controls from updating and raises no error.
        /// </summary>
        public string Address {
            get { return _address; }
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        public int ControlPort
        {
            get { return _controlPort; }
            set
            {
                _controlPort = value;
                OnPropertyChanged("ControlPort");
            }
        }

        public int DataPort
        {
            get { return _dataPort; }
            set
            {
                _dataPort = value;
                OnPropertyChanged("DataPort");
            }
        }

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        /// <summary>
        /// This is a string rather than a time value, so the view shows the text exactly as the
        /// setter received it.
        /// </summary>
        public string LastPing
        {
            get { return _lastPing; }
            set
            {
                _lastPing = value;
                OnPropertyChanged("LastPing");
            }
        }

        public int SendQueueLength
        {
            get { return _sendQueueLength; }
            set
            {
                _sendQueueLength = value;
                OnPropertyChanged("SendQueueLength");
            }
        }

        #endregion
    }
}
