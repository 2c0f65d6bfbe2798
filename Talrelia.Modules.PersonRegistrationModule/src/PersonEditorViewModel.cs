/*
 * Wraps one Person for editing as a list of rows, one per field, shown only when the parent view
 * model has a visible column with the same name. Assigning Person rebuilds the rows. Each row gets
 * getter and setter delegates back into this class. The setters write into the person's identities
 * (user name and password, handset index, smartcard) or into registration responses matched by
 * action name. Every setter then publishes PersonBeingEditedChangedEvent. Parent must be assigned
 * before Person, and Person before any getter or setter, because both are dereferenced without
 * checks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Talrelia.MVVM;
using Talrelia.Data;
using Talrelia.Modules.PersonRegistrationModule.Properties;
using Microsoft.Practices.Composite.Events;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public class PersonEditorViewModel : ViewModelBase, IPersonEditorViewModel
    {
        #region Member data 

        /// <summary>
        /// Null until the Person setter runs; every getter and setter below dereferences it.
        /// </summary>
        private Person _person;
        private IEventAggregator _eventAggregator;
          private IPersonRegistration _dataService;
        private ObservableCollection<PersonEditorRowViewModel> _rows = new ObservableCollection<PersonEditorRowViewModel>();
        /// <summary>
        /// Supplies the Columns list that AddRow checks, so it must be set through Parent before
        /// Person is assigned.
        /// </summary>
        private PersonRegistrationViewModel _parentViewModel;

        private bool _isSelected;
        /// <summary>
        /// Smartcard text as loaded or last typed, kept apart from the identity so that non-numeric
        /// input still shows in its row.
        /// </summary>
        private string _smartcardID = string.Empty;
        /// <summary>
        /// Set to true when a person is loaded, so that the first smartcard edit adds a fresh
        /// identity instead of overwriting the current UID; cleared once that happens.
        /// </summary>
        bool _isNewSmartcardIdentityRequired = false;

        #endregion

        #region Construction

        public PersonEditorViewModel(IEventAggregator eventAggregator, IPersonRegistration dataService)
        {
            _dataService = dataService;
            _eventAggregator = eventAggregator;
        }

        #endregion

        #region Properties

        public PersonRegistrationViewModel Parent
        {
            set
            {
                _parentViewModel = value;
            }
        }

        public PersonEditorViewModel DynamicColumnData
        {
            get
            {
                return this; // used to produce the dynamic custom data using the ColumnStateSelector
            }
        }

        public Person Person
        {
            get
            {
                return _person;
            }
            set
            {
                // Rows are rebuilt from scratch, and the order of the AddRow calls is the display
                // order: handset, first name, last name, one row per registration action,
                // smartcard, user name, password.
                _person = value;
                _rows.Clear();

                var firstNameRow = new PersonEditorRowViewModel(Resources.FirstName, 30,
                                    GetFirstName, SetFirstName, _dataService, _person);

                var surNameRow = new PersonEditorRowViewModel(Resources.LastName, 30,
                                    GetLastName, SetLastName, _dataService, _person);

                // First and last name are linked both ways, while user name links only to
                // password; what a row does with its LinkedViewModels is up to
                // PersonEditorRowViewModel.
                firstNameRow.LinkedViewModels.Add(surNameRow);
                surNameRow.LinkedViewModels.Add(firstNameRow);

                var userNameRow = new PersonEditorRowViewModel(Resources.UserName, 10,
                                   GetUserName, SetUserName, _dataService, _person);

                var passwordRow = new PersonEditorRowViewModel(Resources.Password, 10,
                                   GetPassword, SetPassword, _dataService, _person);

                userNameRow.LinkedViewModels.Add(passwordRow);

                AddRow(new PersonEditorRowViewModel(Resources.Handset, 4,
                                  GetIndex, SetIndex, _dataService, _person)
                                    {
                                        NumericOnly = true
                                    });
                // Notifications for the flat Index, FirstName, LastName, UserName and Password
                // properties make their bindings re-read them for the new person.
                OnPropertyChanged("Index");

                // Iterate action names and add columns
                AddRow(firstNameRow);
                OnPropertyChanged("FirstName");
                AddRow(surNameRow);
                OnPropertyChanged("LastName");
                var actions = _dataService.GetRegistrationActions();
                if (actions != null)
                {
                    foreach (RegistrationAction action in actions)
                    {
                        // Maximum length by question type: a text question uses its own limit, a
                        // value question uses the digit count of its maximum (MaxValue 250 gives
                        // 3), and any other question gets 1000.
                        int? maxLength;
                        if (action.Question is TextQuestion)
                        {
                            maxLength = ((TextQuestion)action.Question).MaxLength;
                        }
                        else if (action.Question is ValueQuestion)
                        {
                            maxLength = ((ValueQuestion)action.Question).MaxValue.ToString().Length;
                        }
                        else
                        {
                            maxLength = 1000;
                        }
                        // The delegates look the response up by this action's name on every read
                        // and write.
                        var rowVM = new PersonEditorRowViewModel(action.Name, maxLength.Value,
                                            () => GetAttributeValue(action.Name),
                                            (val) => SetAttributeValue(action.Name, val),
                                             _dataService, _person);
                        if (action.Question is ValueQuestion)
                        {
                            rowVM.NumericOnly = true;
                        }
                        AddRow(rowVM);
                    }
                    // Makes bindings on DynamicColumnData run ColumnStateSelector again against
                    // the new person's responses.
                    OnPropertyChanged("DynamicColumnData");
                }
                // The watermark shows while the smartcard text is empty, which is how a missing
                // card or a UID of 0 appears.
                AddRow(new PersonEditorRowViewModel(Resources.SmartCard, 10,
                                   GetSmartCardId, SetSmartCardId, _dataService, _person)
                                   {
                                       Watermark = Resources.SmartcardIDDefault,
                                       NumericOnly = true
                                   });
                AddRow(userNameRow);
                AddRow(passwordRow);


                OnPropertyChanged("UserName");
                OnPropertyChanged("Password");

                // Read once, after the rows exist; from here on the row shows the cached text
                // rather than re-reading the identity.
                _smartcardID = GetSmartcardActiveIdentity();
                _isNewSmartcardIdentityRequired = true;

                OnPropertyChanged("SmartCardId");

                // Announces the newly loaded person once all rows and notifications are in place.
                OnPersonChanged();
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets or sets the view that owns this view model
        /// </summary>
        public IPersonEditorView View { get; set; }

        public ObservableCollection<PersonEditorRowViewModel> Rows
        {
            get { return _rows; }
        }

        /// <summary>
        /// These flat properties read live through the getters; the sort comparers compare people
        /// by them.
        /// </summary>
        public string UserName
        {
            get { return GetUserName(); }
        }
        public string FirstName
        {
            get { return GetFirstName(); }
        }
        public string LastName
        {
            get { return GetLastName(); }
        }
        public string Index
        {
            get { return GetIndex(); }
        }

        public string SmartCardId
        {
            get { return GetSmartCardId(); }
        }

        public string Password
        {
            get { return GetPassword(); }
        }

        #endregion

        #region Methods


        /// <summary>
        /// Changes the selection without an IsSelected notification, so bound views keep their
        /// display until a later notification arrives.
        /// </summary>
        public void SetSelectedPropertyWithoutTriggeringOnPropChanged(bool val)
        {
           _isSelected = val;
        }

        public void FirePropertyChanged()
        {
            // An empty property name, once it reaches PropertyChanged, tells WPF bindings that
            // every property changed.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Adds a row only when the parent has a column of the same name that is Visible. A row
        /// with no matching column is skipped, because FirstOrDefault over no bools yields false.
        /// Throws if Parent was never set.
        /// </summary>
        public void AddRow(PersonEditorRowViewModel row)
        {
            // If the attribute is turned off in the settings, skip add
            if (_parentViewModel.Columns.Where((c) => c.Name == row.Name).Select((c) => c.Visible).FirstOrDefault())
            {
                _rows.Add(row);
            }
        }

        public string GetUserName()
        {
            // Returns null when the person has no active user name and password identity.
            var identity = (UsernamePasswordIdentity)_person.GetActiveIdentity(typeof(UsernamePasswordIdentity));

            return identity != null ? identity.Username : null;
        }
        public void SetUserName(string userName)
        {
            var identity = (UsernamePasswordIdentity)_person.GetActiveIdentity(typeof(UsernamePasswordIdentity));
            
            // With no active identity, a new active one is created that holds only the user name.
            // If both user name and password would be empty, the identity is deactivated and keeps
            // its old values. Otherwise the name is written and the identity is made active again.
            if (identity == null)
            {
                _person.Identities.Add(new UsernamePasswordIdentity { Username = userName, IsActive = true });
            }
            else if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(identity.Password))
            {
                identity.IsActive = false;
            }
            else
            {
                identity.Username = userName;
                identity.IsActive = true;
            }

            OnPersonChanged();
        }

        public string GetPassword()
        {
            var identity = (UsernamePasswordIdentity)_person.GetActiveIdentity(typeof(UsernamePasswordIdentity));

            return identity != null ? identity.Password : null;

        }
        public void SetPassword(string password)
        {
            var identity = (UsernamePasswordIdentity)_person.GetActiveIdentity(typeof(UsernamePasswordIdentity));
            
            // Mirrors SetUserName: create with only the password, deactivate when both values are
            // empty, or else write the password and reactivate.
            if (identity == null)
            {
                _person.Identities.Add(new UsernamePasswordIdentity { Password = password, IsActive = true });
            }
            else if (string.IsNullOrEmpty(password) && string.IsNullOrEmpty(identity.Username))
            {
                identity.IsActive = false;
            }
            else
            {
                identity.Password = password;
                identity.IsActive = true;
            }
            OnPersonChanged();
        }

        public string GetSmartCardId()
        {
            return _smartcardID;
        }

        /// <summary>
        /// A stored UID of 0 counts as no card, so the row shows empty text instead of "0".
        /// </summary>
        public string GetSmartcardActiveIdentity()
        {
            var identity = (SmartcardIdentity)_person.GetActiveIdentity(typeof(SmartcardIdentity));
            if (identity != null && identity.SmartcardUid != 0)
            {
                return identity.SmartcardUid.ToString();
            }
            return null;
        }
        public void SetSmartCardId(string cardId)
        {
            // The text is cached first so it shows exactly as typed. "123" sets the identity UID
            // to 123 and an empty string sets it to 0. Any other text, such as "12a" or null,
            // changes only the cached text.
            _smartcardID = cardId;

            int value = 0;
            if (int.TryParse(cardId, out value))
            {
                SetSmartcardActiveIdentity(value);
            }
            else if (cardId == string.Empty)
            {
                SetSmartcardActiveIdentity(0);
            }
            OnPersonChanged();
        }

        /// <summary>
        /// Makes the smartcard row re-read its value; nothing happens when that column is hidden
        /// and the row is absent from Rows.
        /// </summary>
        public void SmartCardIdPropertyChanged()
        {
            var row = _rows.Where((r) => r.Name == Resources.SmartCard).FirstOrDefault(); ;
            if (row != null)
            {
                row.DoPropertyChanged();
            }
        }


        public string GetIndex()
        {
            var identity = (HandsetIndexIdentity)_person.GetActiveIdentity(typeof(HandsetIndexIdentity));

            // Returns null when no handset identity is active, which the handset comparer sorts as
            // empty.
            return identity != null ? identity.HandsetIndex.ToString() : null;
        }

        /// <summary>
        /// An identity is created only for input other than the empty string. Numeric text sets
        /// HandsetIndex. Anything else deactivates every handset identity of the person, including
        /// one just created: "abc" adds an identity and then deactivates it, while "" only
        /// deactivates the existing ones.
        /// </summary>
        public void SetIndex(string index)
        {
            var identity = (HandsetIndexIdentity)_person.GetActiveIdentity(typeof(HandsetIndexIdentity));
            
            if (identity == null && index != string.Empty)
            {
                identity = new HandsetIndexIdentity { IsActive = true };
                _person.Identities.Add(identity);
            }
            int value = 0;
            if (identity != null && int.TryParse(index, out value))
            {
                identity.HandsetIndex = value;
            }
            else
            {
                foreach (var item in _person.Identities.Where((a) => a is HandsetIndexIdentity))
                {
                    item.IsActive = false;
                }
            }

            OnPersonChanged();
        }

        public string GetFirstName()
        {
            return _person.FirstName;
        }

        public void SetFirstName(string name)
        {
            _person.FirstName = name;
            OnPersonChanged();
        }
        public string GetLastName()
        {
            return _person.LastName;
        }

        public void SetLastName(string name)
        {
            _person.LastName = name;
            OnPersonChanged();
        }


        /// <summary>
        /// From the person, look for a save response for a given action (attribute name)
        /// and return its text value
        /// </summary>
        public string GetAttributeValue(string valueName) 
        {
            // Joins the person's responses to the registration actions by ActionId and takes the
            // first response whose action name matches, or null if there is none. The action list
            // is fetched from the data service on each call.
            return (from r in _person.Responses
                        join a in _dataService.GetRegistrationActions()
                        on r.ActionId equals a.ActionId
                        select new { r, a }
                        ).Where((a) => a.a.Name == valueName
                        ).Select((a) => a.r.Value).FirstOrDefault();
        }

        public void SetAttributeValue(string valueName, string value)
        {
            var attr = (from r in _person.Responses
                        join a in _dataService.GetRegistrationActions()
                        on r.ActionId equals a.ActionId
                        select new { r, a }
                        ).Where((a) => a.a.Name == valueName
                        ).Select((a) => a.r).FirstOrDefault();
 
            // No response yet for this action, so one is created with ResponseId 0 and the local
            // time. If no action has this name, the action id falls back to the default value of
            // its type.
            if (attr == null)
            {
                var actionId = (from a in _dataService.GetRegistrationActions()
                                where a.Name == valueName
                                select a.ActionId).FirstOrDefault();
                var response = new RegistrationResponse { ResponseId = 0, ActionId = actionId, Value = value, TimeCreated = DateTime.Now};
                _person.Responses.Add(response);
            }
            else
            {
                attr.Value = value;
            }
            OnPersonChanged();
        }
        /// <summary>
        /// While the new-identity flag is set, or when no active smartcard identity exists, the
        /// current identity is deactivated and a new active one with this UID is added. The flag is
        /// then cleared so that later edits change the UID in place. At the end the smartcard row
        /// is refreshed.
        /// </summary>
        private void SetSmartcardActiveIdentity(int value)
        {
            SmartcardIdentity smartcard = (SmartcardIdentity)_person.GetActiveIdentity(typeof(SmartcardIdentity)); 
            if (_isNewSmartcardIdentityRequired || smartcard == null)
            {
                if (smartcard != null)
                    smartcard.IsActive = false;
                _person.Identities.Add(new SmartcardIdentity { SmartcardUid = value, IsActive = true });
                _isNewSmartcardIdentityRequired = false;
            }
            else
            {
                smartcard.SmartcardUid = value;
            }
            OnPersonChanged();
            SmartCardIdPropertyChanged(); 
        }

        private void OnPersonChanged()
        {
            // The event carries no payload; subscribers learn only that the edited person changed.
            _eventAggregator.GetEvent<PersonBeingEditedChangedEvent>().Publish(null);
        }

        #endregion
    }
}
