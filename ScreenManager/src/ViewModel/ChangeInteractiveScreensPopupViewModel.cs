/*
 * Editable copy of the active home screen, link screen and link menu description, used as the data
 * context of the change-screens dialog. The constructor seeds it from the main view model's
 * current values, and edits stay here until the caller reads them back after OK. The screen
 * choices are built from the main view model's current custom screen names, with default entries
 * placed in front. IsValid is announced again whenever either of its two inputs changes.
 */
using System.Collections.Generic;
using ConnectorScreenManagementAPI;
using System.ComponentModel;

namespace ScreenManager.ViewModel
{
    public class ChangeInteractiveScreensPopupViewModel : INotifyPropertyChanged
    {
        public const string HomeScreenDefault = "TALRELIA Default Logo";
        public const string LinkScreenDefault = "<None>";

        private string _homeScreen;
        private string _linkScreen;
        private LinkMenuDescriptionType _linkMenuDescription;
        private string _linkMenuDescriptionCustomValue;

        private ScreenManagerViewModel _screenManagerVM;

        public ChangeInteractiveScreensPopupViewModel(ScreenManagerViewModel screenManagerVM, string homeScreen, string linkScreen, LinkMenuDescriptionType linkMenuDescription, string linkMenuDescriptionCustomValue)
        {
            _screenManagerVM = screenManagerVM;
            _homeScreen = homeScreen;
            _linkScreen = linkScreen;
            _linkMenuDescription = linkMenuDescription;
            _linkMenuDescriptionCustomValue = linkMenuDescriptionCustomValue;
        }

        /// <summary>
        /// False only when Custom is selected and the custom text is null or empty. For example,
        /// Custom with "" is invalid, while any other description type is valid whatever the text.
        /// </summary>
        public bool IsValid
        {
            get
            {
                bool valid = false;

                if (_linkMenuDescription == LinkMenuDescriptionType.Custom && string.IsNullOrEmpty(LinkMenuDescriptionCustomValue))
                {
                    valid = false;
                }
                else
                {
                    valid = true;
                }

                return valid;
            }
        }

        /// <summary>
        /// Builds a fresh list on every read; with custom names A and B it returns
        /// HomeScreenDefault, A, B.
        /// </summary>
        public List<string> HomeScreenNames
        {
            get
            {
                List<string> names = new List<string>(_screenManagerVM.CustomScreenNames);
                names.Insert(0, HomeScreenDefault);
                return names;
            }
        }

        /// <summary>
        /// Inserting at index 0 twice puts LinkScreenDefault ahead of HomeScreenDefault, so custom
        /// names A and B give LinkScreenDefault, HomeScreenDefault, A, B.
        /// </summary>
        public List<string> LinkScreenNames
        {
            get
            {
                List<string> names = new List<string>(_screenManagerVM.CustomScreenNames);
                names.Insert(0, HomeScreenDefault);
                names.Insert(0, LinkScreenDefault);
                return names;
            }
        }

        public string HomeScreen
        {
            get
            {
                return _homeScreen;
            }

            set
            {
                _homeScreen = value;
                OnPropertyChanged("HomeScreen");
            }
        }

        public string LinkScreen
        {
            get
            {
                return _linkScreen;
            }

            set
            {
                _linkScreen = value;
                OnPropertyChanged("LinkScreen");
            }
        }

        public LinkMenuDescriptionType LinkMenuDescription
        {
            get
            {
                return _linkMenuDescription;
            }

            set
            {
                _linkMenuDescription = value;
                OnPropertyChanged("LinkMenuDescription");
                // IsValid depends on this value, so bindings to it are told to read it again.
                OnPropertyChanged("IsValid");
            }
        }

        public string LinkMenuDescriptionCustomValue
        {
            get
            {
                return _linkMenuDescriptionCustomValue;
            }

            set
            {
                _linkMenuDescriptionCustomValue = value;
                OnPropertyChanged("LinkMenuDescriptionCustomValue");
                // IsValid also depends on the custom text, so it is announced here as well.
                OnPropertyChanged("IsValid");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
