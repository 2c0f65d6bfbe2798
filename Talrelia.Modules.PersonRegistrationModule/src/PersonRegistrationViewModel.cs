/*
 * Holds the state behind a person registration screen built on WPF: a cached list of people, a
 * filtered and sorted grid of editor view models, column and menu state, and the commands the
 * screen binds to. Changes come in from the data service (PersonsChanged, DataSourceReset,
 * DataSourceFaulted, RegistrationAttributesUpdated) and from the smart card reader. Each of these
 * is marshalled onto the captured UI dispatcher before it touches bound state. Edits and bulk
 * identity changes are made on cloned Person objects and sent through UpdatePeople, often on
 * background tasks. Each of these commands records its transaction id so that the progress banner
 * is cleared when the service reports that transaction back. Smart card issuing, whether for one
 * person or in bulk, is a small state machine driven by card insert and remove events, with one
 * shared message popup showing each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Data;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Unity;
using Talrelia.CALExtensions;
using Talrelia.Data;
using Talrelia.Diagnostics;
using Talrelia.Modules.PersonRegistrationModule.Helpers;
using Talrelia.Modules.PersonRegistrationModule.ViewModels;
using Talrelia.MVVM;
using Talrelia.SmartCard;
using System.Windows;
using Talrelia.Modules.PersonRegistrationModule.Properties;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Threading;
using System.Security.Cryptography;

namespace Talrelia.Modules.PersonRegistrationModule
{
    public class PersonRegistrationViewModel : ViewModelBase, IPersonRegistrationViewModel, IMenuModel, IDisposable
    {
        /// <summary>
        /// Maps each localized column header text to the property name it binds to. It is filled
        /// once in the static constructor and shared by all instances.
        /// </summary>
        private static Dictionary<string, string> _columnBindingLookup;
        /// <summary>
        /// The single message popup model shared by all smart card and service messages. Each call
        /// to InformUserWithFeedback overwrites its title, texts, buttons and type instead of
        /// stacking messages.
        /// </summary>
        private SmartcardMessageViewModel _userInfoMessageBeingDisplayed;
        /// <summary>
        /// Clone of the person who already holds the inserted card. While set,
        /// CommitPersonBeingEdited saves this clone before the edited person in the same
        /// UpdatePeople call, so the card can move from one person to the other in one transaction.
        /// </summary>
        private Person _personToBeDeregistered;
        /// <summary>
        /// Walks the sorted list of selected people during a bulk smart card run. Only
        /// MoveToNextBulkCardRegistrationPerson advances it.
        /// </summary>
        private List<PersonEditorViewModel>.Enumerator _smartCardBulkRegistrationEnumerator;
        /// <summary>
        /// One-based position shown in the bulk title counter. It is incremented before each
        /// MoveNext, so it reads 1 while the first person is prompted.
        /// </summary>
        private int _smartCardBulkRegistrationEnumeratorCurrentIndex;
        private int _smartCardBulkRegistrationEnumeratorCount;
        private bool _smartCardBulkRegistrationRunning;
        /// <summary>
        /// When true, the next card removal prompts the same person again instead of moving on.
        /// Insert detection and every failure path set it; a card that is read successfully clears
        /// it.
        /// </summary>
        private bool _smartCardBulkRegShouldRetryThisPerson;
        /// <summary>
        /// Gate for reader insert events: while false, Instance_OnCardInsertDetected and
        /// Instance_OnCardInserted ignore the reader entirely.
        /// </summary>
        private bool _canProcessSmartcard;
        /// <summary>
        /// Set by insert detection and cleared on removal. OnCardInserted and OnCardRemoved act
        /// only while it is true, so each detected insert is paired with one removal.
        /// </summary>
        private bool _isSmartcardInserted;
        private ICard _smartcard;
        /// <summary>
        /// Transaction id whose returned people DataServicePersonsChanged marks as selected. It is
        /// set after a new person is saved, so that person shows up already selected.
        /// </summary>
        private int _selectPeopleFromThisTransaction;
        private List<RegistrationAction> _registrationActions;
        /// <summary>
        /// Local cache of people from the data service. The list object is also the lock taken
        /// around every rebuild or merge of the cache and of the view model collection.
        /// </summary>
        private List<Person> _persons = new List<Person>();
        private IUnityContainer _container;
        private IEventAggregator _eventAggregator;
        private IReaders _reader;
        /// <summary>
        /// Name written onto the card; it is rebuilt from the editor's first and last names each
        /// time a card is read.
        /// </summary>
        private string _nameForSmartcard = String.Empty;
        /// <summary>
        /// The view bound to the grid. ApplyFilter replaces it with a new view over a new
        /// collection, so the sorter has to be reapplied each time.
        /// </summary>
        private ListCollectionView _personViewModelCollectionView;
        private PersonEditorViewModel _personViewModelBeingEdited;
        private IPersonRegistration _dataService;
        private IPersonRegistrationIdentityVisibilityChanger _visibilityChanger;
        private List<IPersonRegistration> _secondaryDataServices;

        private string _filter = String.Empty;
        private List<PersonEditorViewModel> _currentlySelectedPeople = new List<PersonEditorViewModel>();
        private RegistrationHelpers helper = new RegistrationHelpers();

        private ObservableCollection<PersonEditorViewModel> _personViewModelCollection = new ObservableCollection<PersonEditorViewModel>();
        private BetterObservableCollection<MenuComponent> _menuComponents;
        private ObservableCollection<ColumnState> _columns = new ObservableCollection<ColumnState>();
        /// <summary>
        /// Shared cryptographic generator for password digits. NextRandomDigit locks it because
        /// passwords are generated on background tasks.
        /// </summary>
        private RandomNumberGenerator _random = RandomNumberGenerator.Create();

        private bool _showUserInfoMessage;

        private bool _isEditingAttibuteSettings;
        private bool _isAnyoneSelected;
        private bool _isOnePersonSelected;
        private bool _userNamePasswordViewMenuChecked = false;
        private bool _smartCardViewMenuChecked = false;

        private string _progressText;
        private string _progressSubText;

        /// <summary>
        /// Starts with an empty handler, so raising the event never needs a null check.
        /// </summary>
        public event PersonAddedEventHandler PersonAdded = new PersonAddedEventHandler((a) => { });

        /// <summary>
        /// Debounce timer for the filter box. Each change to Filter restarts it, so ApplyFilter
        /// runs only once typing has paused for 500 ms. A Windows Forms timer raises Tick on the
        /// thread that created it, which is the same thread the constructor captures as the UI
        /// dispatcher.
        /// </summary>
        System.Windows.Forms.Timer _applyFilterTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Dispatcher of the thread that constructed this object. Data service callbacks and reader
        /// events are routed through it before they change bound properties or collections.
        /// </summary>
        private Dispatcher _uiThreadDispatcher;

        /// <summary>
        /// Builds the header-to-property lookup once for the type. Dictionary.Add throws if two of
        /// these resource strings are equal, so every header text must be distinct.
        /// </summary>
        static PersonRegistrationViewModel()
        {
            _columnBindingLookup = new Dictionary<string, string>();
            _columnBindingLookup.Add(Resources.Handset, "Index");
            _columnBindingLookup.Add(Resources.FirstName, "FirstName");
            _columnBindingLookup.Add(Resources.LastName, "LastName");
            _columnBindingLookup.Add(Resources.UserName, "UserName");
            _columnBindingLookup.Add(Resources.Password, "Password");
            _columnBindingLookup.Add(Resources.SmartCard, "SmartCardId");
        }

        /// <summary>
        /// The order of these steps matters. Commands are created before the menu items that refer
        /// to them. The collection view exists before UpdateColumns and SetInitialSortColumn,
        /// because ApplySortObject sets its CustomSort. Event subscriptions are made before card
        /// detection starts. At this point _registrationActions is still null, so only the fixed
        /// columns are built; attribute columns are added later, when RegistrationAttributesUpdated
        /// or a data source reset supplies the actions.
        /// </summary>
        public PersonRegistrationViewModel(
          IUnityContainer container,
          IPersonRegistrationView view,
          IPersonRegistration dataService,
          IEventAggregator eventAggregator,
          IAttributeSettingsViewModel attributeSettingsViewModel,
          IReaders reader,
          IPersonRegistrationIdentityVisibilityChanger visibilityChanger)
        {
            Log.Verbose("PersonRegistrationViewModel constructor start");
            // 500 ms pause before a typed filter is applied.
            _applyFilterTimer.Interval = 500;
            _applyFilterTimer.Tick += new EventHandler(OnApplyFilterTimerTick);
            // Captured here so that later callbacks from other threads can be sent back to this
            // thread.
            _uiThreadDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _dataService = dataService;
            _visibilityChanger = visibilityChanger;
            _eventAggregator = eventAggregator;
            _container = container;
            _reader = reader;
            View = view;
            // Two-way link: the view reads this object through its ViewModel property.
            view.ViewModel = this;
            AddPersonCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteAddPersonCommand), new Func<Object, bool>(CanExecuteAddPersonCommand));
            DeletePersonCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteDeletePersonCommand), new Func<Object, bool>(CanExecuteDeletePersonCommand));
            EditPersonCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteEditPersonCommand), new Func<Object, bool>(CanExecuteEditPersonCommand));
            SaveEditPersonCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteSaveEditPersonCommand), new Func<Object, bool>(CanExecuteSaveEditPersonCommand));
            CancelEditPersonCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteCancelEditPersonCommand));
            ImportCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteImportCommand), new Func<Object, bool>(CanExecuteImportCommand));
            ExportCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteExportCommand), new Func<Object, bool>(CanExecuteExportCommand));
            CreateSpreadSheetCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteCreateSpreadSheetCommand), new Func<Object, bool>(CanExecuteCreateSpreadSheetCommand));
            // The popup buttons are always enabled; whether each one shows is controlled
            // separately by the message model's visibility flags.
            AcceptInfoMessageCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteAcceptInfoMessageCommand), new Func<Object, bool>(o => true));
            CancelInfoMessageCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteCancelInfoMessageCommand), new Func<Object, bool>(o => true));
            CloseInfoMessageCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteCloseInfoMessageCommand), new Func<Object, bool>(o => true));

            ClearFilterCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteClearFilterCommand), new Func<Object, bool>(CanExecuteClearFilterCommand));

            RegisterSelectedHandsetIndexCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteRegisterSelectedHandsetIndexCommand), new Func<Object, bool>(CanExecuteRegisterSelectedHandsetIndexCommand));
            RegisterSelectedSmartcardCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteRegisterSelectedSmartcardCommand), new Func<Object, bool>(CanExecuteRegisterSelectedSmartcardCommand));
            RegisterSelectedUsernamePasswordCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteRegisterSelectedUsernamePasswordCommand), new Func<Object, bool>(CanExecuteRegisterSelectedUsernamePasswordCommand));

            UnregisterSelectedHandsetIndexCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteUnregisterSelectedHandsetIndexCommand), new Func<Object, bool>(CanExecuteUnregisterSelectedHandsetIndexCommand));
            UnregisterSelectedSmartcardCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteUnregisterSelectedSmartcardCommand), new Func<Object, bool>(CanExecuteUnregisterSelectedSmartcardCommand));
            UnregisterSelectedUsernamePasswordCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteUnregisterSelectedUsernamePasswordCommand), new Func<Object, bool>(CanExecuteUnregisterSelectedUsernamePasswordCommand));

            EditAttributeSettingsCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteEditAttributeSettingsCommand), new Func<Object, bool>(CanExecuteEditAttributeSettingsCommand));
            CommitAttributeSettingsEditCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteSaveAttributeSettingsCommand), new Func<Object, bool>(CanExecuteSaveAttributeSettingsCommand));
            CancelAttributeSettingsEditCommand = new DelegateCommand<Object>(new Action<Object>(ExecuteCancelAttributeSettingsEditCommand), new Func<Object, bool>(o => true));

            // Service events may arrive on other threads; each handler either queues its work on
            // _uiThreadDispatcher itself or only updates the message popup.
            _dataService.PersonsChanged += new PersonsChangedEvent(DataServicePersonsChanged);
            _dataService.DataSourceReset += new DataSourceResetEvent(DataServiceDataSourceReset);
            _dataService.DataSourceFaulted += new DataSourceFaultedEvent(DataServiceDataSourceFaulted);

            // Any publish of this event, including the null published by UnregisterPerson, makes
            // the Save button check its state again.
            eventAggregator.GetEvent<PersonBeingEditedChangedEvent>().Subscribe(OnPersonBeingEditedChangedEvent);

            _reader.OnCardInsertDetected += new EventHandler<SmartCardEventArgs>(Instance_OnCardInsertDetected);
            _reader.OnCardInserted += new EventHandler<SmartCardEventArgs>(Instance_OnCardInserted);
            _reader.OnCardRemoved += new EventHandler<SmartCardEventArgs>(Instance_OnCardRemoved);

            _menuComponents = new BetterObservableCollection<MenuComponent>();
            _menuComponents.Add(new MenuComponent()
            {
                Items = new string[] { Resources.File, Resources.CreateEmptyRegisterSpreadsheet },
                Command = CreateSpreadSheetCommand
            });

            // Import and Export receive the primary data service as their parameter. Their Execute
            // methods compare it with _dataService to decide whether to use the local cache.
            _menuComponents.Add(new MenuComponent()
            {
                Items = new string[] { Resources.File, Resources.Import },
                Command = ImportCommand,
                Parameter = _dataService
            });

            _menuComponents.Add(new MenuComponent()
            {
                Items = new string[] { Resources.File, Resources.Export },
                Command = ExportCommand,
                Parameter = _dataService
            });

            _menuComponents.Add(new MenuComponent()
            {
                Items = new string[] { Resources.File, Resources.AttributeSettings },
                Command = EditAttributeSettingsCommand
            });

            AttributeSettingsViewModel = attributeSettingsViewModel;
            // Wraps the initial empty collection; SyncWithDataService or ApplyFilter fills or
            // replaces it later.
            _personViewModelCollectionView = new ListCollectionView(_personViewModelCollection);
            PersonViewModels = _personViewModelCollectionView;

            // Builds only the identity and name columns, since no registration actions are known
            // yet.
            UpdateColumns();
            SetInitialSortColumn();
            _reader.StartCardDetection();
            dataService.RegistrationAttributesUpdated += OnRegistrationAttributesUpdated;

            // Resolved once here. InformUserWithFeedback casts SmartcardMessageBeingDisplayed to
            // this concrete type, so the container must return a SmartcardMessageViewModel.
            _userInfoMessageBeingDisplayed = (SmartcardMessageViewModel)container.Resolve<ISmartcardMessageViewModel>();

            // Must be empty rather than null: ProgressVisible compares with String.Empty, so a
            // null text would count as a visible banner and block every command guarded by it.
            ProgressText = string.Empty;

            _smartCardBulkRegistrationRunning = false;

            Log.Verbose("PersonRegistrationViewModel constructor - complete");
        }

        /// <summary>
        /// Stops the timer first so that it fires only once for each pause in typing; the next
        /// change to Filter starts it again.
        /// </summary>
        void OnApplyFilterTimerTick(object sender, EventArgs e)
        {
            _applyFilterTimer.Stop();
            ApplyFilter();
        }

        /// <summary>
        /// Lets the view turn a column header back into the property it sorts or binds on.
        /// </summary>
        public static Dictionary<string, string> ColumnBindingLookup
        {
            get
            {
                return _columnBindingLookup;
            }
        }

        public List<PersonEditorViewModel> CurrentlySelectedPeople
        {
            get { return _currentlySelectedPeople; }
            set { _currentlySelectedPeople = value; }
        }

        /// <summary>
        /// Setting the filter does not filter at once. It marks IsFiltering, which disables the
        /// grid, and restarts the debounce timer; ApplyFilter clears IsFiltering when it finishes.
        /// </summary>
        public string Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                IsFiltering = true;
                _applyFilterTimer.Stop();
                _applyFilterTimer.Start();
                OnPropertyChanged("Filter");
                // The Clear button is enabled only while the trimmed filter is not empty.
                ClearFilterCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _isFiltering = false;
        /// <summary>
        /// Also raises IsDataGridEnabled, because the grid is locked while a filter is pending.
        /// </summary>
        public bool IsFiltering
        {
            get { return _isFiltering; }
            set 
            { 
                _isFiltering = value; 
                OnPropertyChanged("IsFiltering");
                OnPropertyChanged("IsDataGridEnabled");
            }
        }

        /// <summary>
        /// Rebuilds the grid from the cache. The filter is split on spaces into words, and each
        /// word narrows the result of the previous one. A person stays in if any word in their
        /// first name, last name, an identity value or a response value starts with that word,
        /// ignoring case. For example, "jo sm" keeps "John Smith", but drops "Joan Jones" on the
        /// second word. Deleted people are left out. A fresh collection and view are built, the
        /// current sorter is applied again, and the grid is told to rebind.
        /// </summary>
        private void ApplyFilter()
        {
            lock (_persons)
            {
                // Starts as the cache itself. The first FindAll returns a new list, so the cache
                // is never changed by the additions below.
                var persons = _persons;
                _personViewModelCollection = new ObservableCollection<PersonEditorViewModel>();

                List<string> regexFilterStringList = new List<string>();
                // Blank pieces left by repeated spaces are dropped, so "a  b" gives two words. An
                // empty filter gives no words and shows every person who is not deleted.
                foreach (string filterItem in _filter.Trim().Split(new char[] { ' ' }))
                {
                    string newItem = filterItem.Trim();
                    if (newItem != string.Empty)
                        regexFilterStringList.Add(newItem);
                }

                foreach (string regex in regexFilterStringList)
                {
                    //just look for the start word boundry \b, not any special symbols, \s, return carriage, tab carriage, 
                    //   or tab char, - after the \b
                    string matchWord = String.Format(@"\b{0}", Regex.Escape(regex.Trim().ToUpper()));

                    // Keeps the list from before this word, so that last name, identity and
                    // response matches are looked for among the same people as first name matches.
                    var partialFineNamePersonList = persons;
                    persons = persons.FindAll(a => Regex.IsMatch(a.FirstName, matchWord, RegexOptions.IgnoreCase));

                    var lastNamePersonList = partialFineNamePersonList.FindAll(a => Regex.IsMatch(a.LastName, matchWord, RegexOptions.IgnoreCase));
                    // Merges matches from the other fields into the first name matches without
                    // duplicates, which makes the test an OR across fields.
                    AddPeopleToFilteredList(persons, lastNamePersonList);

                    // People with no identities or no responses are skipped by the null checks,
                    // not treated as matches.
                    var identityValuePersonList = partialFineNamePersonList.FindAll(a => a.Identities != null && a.Identities.FirstOrDefault(r => Regex.IsMatch(r.IdentityValue, matchWord, RegexOptions.IgnoreCase)) != null);
                    AddPeopleToFilteredList(persons, identityValuePersonList);

                    var responsePersonList = partialFineNamePersonList.FindAll(a => a.Responses != null && a.Responses.FirstOrDefault(r => Regex.IsMatch(r.Value, matchWord, RegexOptions.IgnoreCase)) != null);
                    AddPeopleToFilteredList(persons, responsePersonList);
                }

                foreach (var person in persons.Where(p => !p.IsDeleted))
                {
                    // A new editor view model is resolved for each row shown, so the selection
                    // state of the previous rows is not carried over.
                    PersonEditorViewModel personEditorViewModel = _container.Resolve<PersonEditorViewModel>();
                    personEditorViewModel.Parent = this;
                    personEditorViewModel.Person = person;
                    _personViewModelCollection.Add(personEditorViewModel);
                }

                // CustomSort is set on this new view by ApplySortObject; without that call the
                // rebuilt grid would show in cache order.
                _personViewModelCollectionView = new ListCollectionView(_personViewModelCollection);
                ApplySortObject();
                IsFiltering = false;
                // PersonViewModels returns the field, so raising this change makes the grid bind
                // to the new view.
                OnPropertyChanged("PersonViewModels");
            }
        }

        /// <summary>
        /// Appends each person not already present; Contains uses Person equality, so duplicates
        /// across fields are added only once.
        /// </summary>
        private void AddPeopleToFilteredList(List<Person> people, List<Person> peopleToAdd)
        {
            foreach (var person in peopleToAdd)
            {
                if (!people.Contains(person))
                    people.Add(person);
            }
        }

        public IAttributeSettingsViewModel AttributeSettingsViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// Filter rebuilds and data source resets replace the object behind this property, so
        /// bindings have to follow its change notifications.
        /// </summary>
        public ListCollectionView PersonViewModels
        {
            get { return _personViewModelCollectionView; }
            private set { _personViewModelCollectionView = value; }
        }

        public int PersonsCount
        {
            get
            {
                return _personViewModelCollection.Count;
            }
        }

        /// <summary>
        /// Counts visible people who have at least one active identity of any kind; people whose
        /// identities are all inactive are not counted.
        /// </summary>
        public int PersonsRegisteredCount
        {
            get
            {
                return
                _personViewModelCollection.Select(pvm => pvm.Person).Where(p => p.Identities.Count > 0 && p.Identities.Any(i => i.IsActive)).Count();
            }
        }

        /// <summary>
        /// For each secondary service, adds a File menu entry that exports from that service and
        /// clears the progress banner when that service reports the pending transaction.
        /// </summary>
        public List<IPersonRegistration> SecondaryDataServices
        {
            get 
            {
                return _secondaryDataServices;
            }
            set
            {
                _secondaryDataServices = value;

                foreach (var service in _secondaryDataServices)
                {
                    // Without this, an import or export running against a secondary service would
                    // never clear its banner, because only the primary service is wired to
                    // DataServicePersonsChanged.
                    service.PersonsChanged += new PersonsChangedEvent(RemoveImportingBanner);
                    _menuComponents.Add(new MenuComponent()
                    {
                        Items = new string[] { Resources.File, string.Format(Resources.ExtractFrom, service.DataSourceName) },
                        Command = ExportCommand,
                        Parameter = service
                    });
                }
            }
        }

        /// <summary>
        /// Transaction id of the bulk operation that is currently showing the progress banner. The
        /// banner is cleared when a PersonsChanged event reports this id, and the property is then
        /// reset to 0.
        /// </summary>
        public int UpdatePersonTransactionNumber { get; set; }
        public DelegateCommand<Object> AddPersonCommand { get; private set; }
        public DelegateCommand<Object> EditPersonCommand { get; private set; }
        public DelegateCommand<Object> DeletePersonCommand { get; private set; }
        public DelegateCommand<Object> SaveEditPersonCommand { get; private set; }
        public DelegateCommand<Object> CancelEditPersonCommand { get; private set; }
        public DelegateCommand<Object> ImportCommand { get; private set; }
        public DelegateCommand<Object> ExportCommand { get; private set; }
        public DelegateCommand<Object> CreateSpreadSheetCommand { get; private set; }
        public DelegateCommand<Object> EditAttributeSettingsCommand { get; private set; }
        public DelegateCommand<Object> CommitAttributeSettingsEditCommand { get; private set; }
        public DelegateCommand<Object> CancelAttributeSettingsEditCommand { get; private set; }
        public DelegateCommand<Object> RegisterSelectedHandsetIndexCommand { get; private set; }
        public DelegateCommand<Object> RegisterSelectedSmartcardCommand { get; private set; }
        public DelegateCommand<Object> RegisterSelectedUsernamePasswordCommand { get; private set; }
        public DelegateCommand<Object> UnregisterSelectedHandsetIndexCommand { get; private set; }
        public DelegateCommand<Object> UnregisterSelectedSmartcardCommand { get; private set; }
        public DelegateCommand<Object> UnregisterSelectedUsernamePasswordCommand { get; private set; }
        public DelegateCommand<Object> AcceptInfoMessageCommand { get; private set; }
        public DelegateCommand<Object> CancelInfoMessageCommand { get; private set; }
        public DelegateCommand<Object> CloseInfoMessageCommand { get; private set; }
        public DelegateCommand<Object> ClearFilterCommand { get; private set; }

        /// <summary>
        /// Setting this opens the editor, or closes it when set to null, and re-evaluates every
        /// command and the grid lock.
        /// </summary>
        public PersonEditorViewModel PersonViewModelBeingEdited
        {
            get { return _personViewModelBeingEdited; }
            set
            {
                _personViewModelBeingEdited = value;
                UpdateButtonState();
                OnPropertyChanged("IsDataGridEnabled");
            }
        }

        /// <summary>
        /// Holds the existing card holder found by HasSmartcardBeenIssued; IssueCardToPerson
        /// deactivates that person's card before saving.
        /// </summary>
        public Person PersonToBeDeregistered
        {
            get { return _personToBeDeregistered; }
            set { _personToBeDeregistered = value; }
        }

        public ISmartcardMessageViewModel SmartcardMessageBeingDisplayed
        {
            get
            {
                return _userInfoMessageBeingDisplayed;
            }
        }

        public bool CanProcessSmartcard
        {
            get { return _canProcessSmartcard; }
            set { _canProcessSmartcard = value; OnPropertyChanged("CanProcessSmartcard"); }
        }

        /// <summary>
        /// The banner is shown whenever this is not empty. The setter goes through
        /// UpdateButtonState, which raises ProgressText and ProgressVisible and re-evaluates the
        /// commands, so showing the banner disables them. It is set from background tasks as well
        /// as from the UI thread.
        /// </summary>
        public string ProgressText
        {
            get
            {
                return _progressText;
            }
            set
            {
                _progressText = value;
                UpdateButtonState();
                OnPropertyChanged("IsDataGridEnabled");
            }
        }

        public string ProgressSubText
        {
            get
            {
                return _progressSubText;
            }
            set
            {
                _progressSubText = value;
                OnPropertyChanged("ProgressSubText");
            }
        }

        /// <summary>
        /// False during a bulk smart card run, even though PersonViewModelBeingEdited is set. This
        /// keeps the editor panel hidden while the run prompts each person through the message
        /// popup.
        /// </summary>
        public bool IsEditingPerson
        {
            get
            {
                return PersonViewModelBeingEdited != null && !_smartCardBulkRegistrationRunning;
            }
        }

        public bool IsEditingAttributeSettings
        {
            get
            {
                return _isEditingAttibuteSettings;
            }
            set
            {
                _isEditingAttibuteSettings = value;
                UpdateButtonState();
                OnPropertyChanged("IsDataGridEnabled");
            }
        }

        /// <summary>
        /// The grid accepts input only when no filter is pending, no editor or attribute settings
        /// panel is open, and no progress banner is shown.
        /// </summary>
        public bool IsDataGridEnabled
        {
            get
            {
                return !IsFiltering && !IsEditingAttributeSettings && !IsEditingPerson && !ProgressVisible;
            }
        }

        public IPersonRegistrationView View
        {
            get;
            set;
        }

        public ObservableCollection<MenuComponent> MenuItems
        {
            get
            {
                return _menuComponents;
            }
        }

        public ObservableCollection<ColumnState> Columns
        {
            get
            {
                return _columns;
            }
        }

        /// <summary>
        /// Has no field of its own: the checked state is the visibility of the Handset column,
        /// which GetColumnIsVisible reports as false when that column does not exist.
        /// </summary>
        public bool HandsetViewMenuChecked
        {
            get
            {
                return GetColumnIsVisible(Resources.Handset);
            }
            set
            {
                SetColumnIsVisible(Resources.Handset, value);
                UpdateButtonState();
            }
        }

        /// <summary>
        /// The field remembers the user's choice, so UpdateColumns can keep the column visible
        /// after a rebuild even when the identity type's default visibility is false.
        /// </summary>
        public bool SmartCardViewMenuChecked
        {
            get
            {
                return GetColumnIsVisible(Resources.SmartCard);
            }
            set
            {
                _smartCardViewMenuChecked = value;
                SetColumnIsVisible(Resources.SmartCard, value);
                UpdateButtonState();
            }
        }

        /// <summary>
        /// Checks or unchecks the UserName and Password columns together; the getter reads only the
        /// UserName column.
        /// </summary>
        public bool UserNamePasswordViewMenuChecked
        {
            get
            {
                return GetColumnIsVisible(Resources.UserName);
            }
            set
            {
                _userNamePasswordViewMenuChecked = value;

                SetColumnIsVisible(Resources.UserName, value);
                SetColumnIsVisible(Resources.Password, value);

                UpdateButtonState();
            }
        }

        public bool DynamicColumnViewMenuChecked
        {
            //only used for the view menu check and uncheck state - shouldn't be displayed
            get { return true; }
            set { } //blank to prevent changing of check state
        }

        /// <summary>
        /// Compares with String.Empty, not null, so a null ProgressText would count as visible.
        /// </summary>
        public bool ProgressVisible
        {
            get
            {
                return _progressText != String.Empty;
            }
        }

        public bool IsAnyoneSelected
        {
            get
            {
                return _isAnyoneSelected;
            }
            set
            {
                _isAnyoneSelected = value;
                OnPropertyChanged("IsAnyoneSelected");
            }
        }

        public bool UserInfoMessage
        {
            get { return _showUserInfoMessage; }
            set 
            {
                _showUserInfoMessage = value;
                OnPropertyChanged("UserInfoMessage");
            }
        }

        /// <summary>
        /// Sets the username on the person's active username/password identity, or adds a new
        /// active identity when there is none. If the new username and the existing password are
        /// both empty, the identity is deactivated rather than cleared.
        /// ExecuteUnregisterSelectedUsernamePasswordCommand calls this and then SetPassword with
        /// empty strings. With no active identity, this first adds an empty one, and SetPassword
        /// then deactivates it.
        /// </summary>
        public void SetUserName(Person p, string userName)
        {
            UsernamePasswordIdentity identity = (UsernamePasswordIdentity)p.GetActiveIdentity(typeof(UsernamePasswordIdentity));
            if (identity == null)
            {
                p.Identities.Add(new UsernamePasswordIdentity { Username = userName, IsActive = true }); ;
            }
            else
            {
                if (String.IsNullOrEmpty(userName) && String.IsNullOrEmpty(identity.Password))
                {
                    identity.IsActive = false;
                }
                else
                {
                    identity.Username = userName;
                }
            }
        }


#region IDisposable Members

        /// <summary>
        /// Stops the reader so that it raises no more card events into this object.
        /// </summary>
        public void Dispose()
        {
            _reader.StopCardDetection();
        }

#endregion

        /// <summary>
        /// Closes the editor without saving, which discards the cloned person.
        /// </summary>
        public void WindowClosing()
        {
            OnCloseEditor();
        }

        /// <summary>
        /// May be raised off the UI thread, so the work is queued on the dispatcher. New actions
        /// change which attribute columns and menu items exist, so the columns are rebuilt and the
        /// sorter is applied again. The attribute settings command and menu are refreshed because
        /// both depend on the action list being non-empty.
        /// </summary>
        public void OnRegistrationAttributesUpdated(List<RegistrationAction> attrs)
        {
            _uiThreadDispatcher.BeginInvoke((System.Action)(() =>
            {
                try
                {
                    Log.Verbose("PersonRegistrationViewModel - Updating registration attributes");
                    _registrationActions = attrs;
                    UpdateColumns();
                    ApplySortObject();
                    EditAttributeSettingsCommand.RaiseCanExecuteChanged();
                    SetEditAttributeSettingsMenuVisibility();
                }
                catch (Exception ex)
                {
                    Log.Error("PersonRegistrationViewModel - OnRegistrationAttributesUpdated - exception : " + ex);
                }
            }));
        }

        /// <summary>
        /// Does nothing when no column has that name. For example, SetColumnIsVisible("Weighting",
        /// false) has no effect unless a registration action named Weighting created a column.
        /// </summary>
        public void SetColumnIsVisible(string colName, bool isVisible)
        {
            Log.Verbose("PersonRegistrationViewModel : SetColumnIsVisible - " + colName + " - " + isVisible.ToString());
            ColumnState cs = _columns.Where(c => c.Name == colName).FirstOrDefault();

            if (cs != null)
            {
                cs.Visible = isVisible;
            }
        }

        /// <summary>
        /// Merges changed people into the cache and the grid on the UI thread. A new person who is
        /// not deleted is appended, an existing one is replaced, and a deleted one is removed from
        /// both lists. People from the transaction in _selectPeopleFromThisTransaction are marked
        /// selected. When this is the transaction that started the progress banner, the banner is
        /// cleared.
        /// </summary>
        public void DataServicePersonsChanged(int transactionNumber, List<Person> people)
        {
            _uiThreadDispatcher.BeginInvoke((System.Action)(() =>
            {
                try
                {
                    Log.Verbose("PRVM.DataServicePersonsChanged begin : people.Count=" + people.Count + ". Transaction Number = " + transactionNumber);

                    lock (_persons)
                    {
                        foreach (Person person in people)
                        {
                            int ind = _persons.FindIndex(a => a.PersonId == person.PersonId);
                            // Deleted people not yet in the cache are ignored, so a delete for an
                            // unknown id changes nothing.
                            if (ind == -1)
                            {
                                if (!person.IsDeleted)
                                {
                                    _persons.Add(person);
                                }
                            }
                            else
                            {
                                if (person.IsDeleted)
                                {
                                    _persons.RemoveAt(ind);
                                }
                                else
                                {
                                    _persons[ind] = person;
                                }
                            }

                            if (person.IsDeleted)
                            {
                                // Removes every row for the id, so duplicate rows for one person
                                // are also cleared.
                                _personViewModelCollection.RemoveAll(a => a.Person.PersonId == person.PersonId);
                            }
                            else
                            {
                                //try to find the person in the view model collection - if not found create one, else update it.
                                PersonEditorViewModel local = _personViewModelCollection.Where(a => a.Person.PersonId == person.PersonId).FirstOrDefault();
                                //only set people to selected if we selected them from this transaction - otherwise we can get loads of
                                //people flinging onto the screen or being selected from unrelated transactions
                                bool setToSelected = (transactionNumber == _selectPeopleFromThisTransaction);
                                if (local == null)
                                {
                                    local = _container.Resolve<PersonEditorViewModel>();
                                    local.Parent = this;
                                    local.Person = person;
                                    local.IsSelected = setToSelected;
                                    _personViewModelCollection.Add(local);
                                    //if just added one person, automatically select them
                                    if (setToSelected && people.Count == 1)
                                    {
                                        // Raised only when the selecting transaction returned
                                        // exactly one person. Saving one new person therefore
                                        // triggers it, and bulk imports do not.
                                        PersonAdded(local);
                                    }
                                }
                                else
                                {
                                    local.Person = person;
                                    // OR keeps rows that were already selected; a later unrelated
                                    // transaction never clears a selection.
                                    local.IsSelected = local.IsSelected | setToSelected;
                                }
                            }
                        }
                    }

                    OnPropertyChanged("PersonsRegisteredCount");
                    OnPropertyChanged("PersonsCount");
                    OnPropertyChanged("PersonViewModels");

                    // The transaction number is reset to 0 here, so a repeated report of the same
                    // transaction does not clear a banner that a later operation has shown.
                    if (transactionNumber == UpdatePersonTransactionNumber)
                    {
                        this.UpdatePersonTransactionNumber = 0;
                        ProgressText = string.Empty;
                    }

                    Log.Verbose("PRVM.DataServicePersonsChanged finished. Transaction Number = " + transactionNumber);
                }
                catch (Exception ex)
                {
                    Log.Error("PersonRegistrationViewModel - DataServicePersonsChanged - exception : " + ex);
                }
            }));
        }

        public void OnSmartcardRegisteredEvent(object param)
        {
        }

        /// <summary>
        /// Handles a full reload on the UI thread. Any open editor, attribute panel, bulk run and
        /// banner are dropped, because they may refer to people that no longer exist.
        /// </summary>
        public void DataServiceDataSourceReset()
        {
            _uiThreadDispatcher.BeginInvoke((System.Action)(() =>
            {
                try
                {
                    Log.Verbose("PersonRegistrationViewModel - DataServiceDataSourceReset");
                    SyncWithDataService();
                    UpdateColumns();
                    ApplySortObject();
                    HideAllPopups();
                    EditAttributeSettingsCommand.RaiseCanExecuteChanged();
                    SetEditAttributeSettingsMenuVisibility();

                    if (_personViewModelCollection != null)
                    {
                        // The Weighting column, hidden by UpdateColumns, is shown again only when
                        // some visible person has a response with ActionId equal to 3.
                        if (_personViewModelCollection.Select(pvm => pvm.Person).SelectMany(p => p.Responses).Where(r => r.ActionId == 3).Any())
                        {
                            SetColumnIsVisible("Weighting", true);
                        }
                    }

                    OnPropertyChanged("PersonsRegisteredCount");
                    OnPropertyChanged("PersonsCount");
                    OnPropertyChanged("PersonViewModels");
                }
                catch (Exception ex)
                {
                    Log.Error("PersonRegistrationViewModel - DataServiceDataSourceReset exception : " + ex);
                }
            }));
        }

        /// <summary>
        /// Runs on the calling thread and only fills the shared popup. WrongVersion and
        /// ConnectionFaulted have their own texts; any other error shows an empty message with the
        /// Error title.
        /// </summary>
        public void DataServiceDataSourceFaulted()
        {
            Log.Verbose("PersonRegistrationViewModel - DataServiceDataSourceFaulted");
            string messageString = String.Empty;
            switch (_dataService.Error)
            {
                case ServiceConnectorError.WrongVersion:
                    messageString = Resources.IncompatibleVersion;
                    break;
                case ServiceConnectorError.ConnectionFaulted:
                    messageString = Resources.NoMeeting;
                    break;
            }

            // No buttons are enabled. HideAllPopups leaves this popup up while the service error
            // is still present.
            InformUserWithFeedback(Resources.Error, messageString, String.Empty, false, false, false, SmartcardMessageInfo.MessageType.ServicesError);
        }

        /// <summary>
        /// Resets every modal state: card input off, bulk run ended, editor and attribute panel
        /// closed, banner cleared. The message popup is hidden only when the service has no error,
        /// so a connection or version error stays on screen.
        /// </summary>
        public void HideAllPopups()
        {
            CanProcessSmartcard = false;
            _smartCardBulkRegistrationRunning = false;

            PersonViewModelBeingEdited = null;
            IsEditingAttributeSettings = false;

            ProgressText = String.Empty;

            if (_dataService.Error == ServiceConnectorError.NoError)
            {
                UserInfoMessage = false;
            }
        }

        /// <summary>
        /// Saves the edited clone, together with the deregistered card holder when there is one. On
        /// success the editor closes and the grid is updated later, when the service reports the
        /// transaction back. On failure the editor stays open and an error box lists the problems.
        /// </summary>
        public void ExecuteSaveEditPersonCommand(Object param)
        {
            // capture currently-edited person's ID for later reference in cases where the person is new and DB-generated ID is not yet available:
            int idBeingEditedBeforeEdit = _personViewModelBeingEdited.Person.PersonId;

            var ret = CommitPersonBeingEdited();
            // Success needs a result, an Errors list and zero errors; a null result or a null
            // Errors list counts as failure.
            if (ret != null && ret.Errors != null && ret.Errors.Count == 0)
            {
                // A new person has id 0 until the database assigns one. Recording the transaction
                // lets DataServicePersonsChanged find and select the new row when it arrives.
                if (idBeingEditedBeforeEdit == 0)
                {
                    _currentlySelectedPeople.Clear();
                    _selectPeopleFromThisTransaction = ret.TransactionId;
                }

                OnCloseEditor();
            }
            else
            {
                // Reports 2 attempted records when a card holder was saved with the edited person,
                // and 1 otherwise.
                ShowErrors(ret, _personToBeDeregistered == null ? 1 : 2);
            }
        }

        /// <summary>
        /// Makes this the only sorted column. A column that was Ascending becomes Descending; a
        /// column that was unsorted or Descending becomes Ascending. First throws if no column has
        /// that name.
        /// </summary>
        public void SetSortColumn(string columnName)
        {
            var col = _columns.First(c => c.Name == columnName);

            var prevDirection = col.SortDirection;

            foreach (var c in _columns)
            {
                c.SortDirection = null;
            }

            col.SortDirection = ((prevDirection.HasValue && prevDirection.Value == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending);

            ApplySortObject();
        }

        /// <summary>
        /// Called whenever selection, editing, banner or column visibility changes. It recomputes
        /// the two selection flags from the rows, re-evaluates every command's CanExecute, and
        /// raises the properties that the view's panels and menus read.
        /// </summary>
        public void UpdateButtonState()
        {
            var selPeople = GetSelectedPeople();
            int selected = selPeople == null ? 0 : selPeople.Count;

            IsAnyoneSelected = (selected > 0);
            // Kept separately from IsAnyoneSelected because Edit needs exactly one selected row.
            _isOnePersonSelected = (selected == 1);

            AddPersonCommand.RaiseCanExecuteChanged();
            EditPersonCommand.RaiseCanExecuteChanged();
            DeletePersonCommand.RaiseCanExecuteChanged();
            ImportCommand.RaiseCanExecuteChanged();
            ExportCommand.RaiseCanExecuteChanged();
            CreateSpreadSheetCommand.RaiseCanExecuteChanged();
            EditAttributeSettingsCommand.RaiseCanExecuteChanged();
            RegisterSelectedHandsetIndexCommand.RaiseCanExecuteChanged();
            RegisterSelectedSmartcardCommand.RaiseCanExecuteChanged();
            RegisterSelectedUsernamePasswordCommand.RaiseCanExecuteChanged();
            UnregisterSelectedHandsetIndexCommand.RaiseCanExecuteChanged();
            UnregisterSelectedSmartcardCommand.RaiseCanExecuteChanged();
            UnregisterSelectedUsernamePasswordCommand.RaiseCanExecuteChanged();

            OnPropertyChanged("PersonViewModelBeingEdited");
            OnPropertyChanged("IsEditingPerson");
            OnPropertyChanged("IsEditingAttributeSettings");
            OnPropertyChanged("ProgressText");
            OnPropertyChanged("ProgressVisible");
            OnPropertyChanged("HandsetViewMenuChecked");
            OnPropertyChanged("SmartCardViewMenuChecked");
            OnPropertyChanged("UserNamePasswordViewMenuChecked");
        }

        /// <summary>
        /// Writes the name onto the inserted card and stores its id on the edited person. It then
        /// saves that person, first deactivating the card on the previous holder if there is one.
        /// Only card UIDs from 40000000 to 49999999 inclusive are accepted; any other UID shows an
        /// error and leaves the person to be tried again. On a successful save the editor closes
        /// and a new person's transaction is recorded so that the person is selected.
        /// </summary>
        public void IssueCardToPerson()
        {
            Log.Verbose("PRVM.IssueCardToPerson begin");
            if (_smartcard != null)
            {
                // D10 pads to ten digits, for example 41234567 becomes "0041234567".
                string uidString = FormatSmartcardUID(_smartcard.CardUid);
                SmartcardIdentity smartcardId = new SmartcardIdentity();

                if (_smartcard.CardUid >= 40000000 && _smartcard.CardUid <= 49999999)
                {
                    if (PersonToBeDeregistered != null)
                    {
                        // Must run before CommitUser, because CommitPersonBeingEdited saves the
                        // PersonToBeDeregistered clone with its card now inactive.
                        UnregisterPerson();
                    }

                    _smartcard.Name = _nameForSmartcard;

                    // Both text fields on the card are blanked on each issue.
                    _smartcard.Text1 = String.Empty;
                    _smartcard.Text2 = String.Empty;

                    PersonViewModelBeingEdited.SetSmartCardId(FormatSmartcardUID(_smartcard.CardUid));
                    // Clears the handset index on the edited person when it gets a card.
                    PersonViewModelBeingEdited.SetIndex("");

                    // capture currently-edited person's ID for later reference in cases where the person is new and DB-generated ID is not yet available:
                    int idBeingEditedBeforeEdit = _personViewModelBeingEdited.Person.PersonId;

                    // Returns 0 on failure; CommitUser has already shown the error and set the
                    // retry flag in that case.
                    int transactionNumber = CommitUser();

                    if (transactionNumber != 0)
                    {
                        if (idBeingEditedBeforeEdit == 0)
                        {
                            _currentlySelectedPeople.Clear();
                            _selectPeopleFromThisTransaction = transactionNumber;
                        }

                        OnCloseEditor();
                    }
                }
                else
                {
                    string myMessageText = string.Format(Resources.SmartcardNotRegistered, uidString, _nameForSmartcard);
                    InformUserWithFeedback(Resources.Error, myMessageText, Resources.RemoveSmartCardToContinue, false, false, false, SmartcardMessageInfo.MessageType.Error);
                    _smartCardBulkRegShouldRetryThisPerson = true;
                }
            }

            Log.Verbose("PRVM.IssueCardToPerson finish");
        }

        /// <summary>
        /// First reader stage: the card is present but not yet read. The processing message appears
        /// at once, and the retry flag is set so that removing the card too early prompts the same
        /// person again. PersonToBeDeregistered is cleared so that an earlier card holder is not
        /// carried into this attempt.
        /// </summary>
        public void OnCardInsertDetected(SmartCardEventArgs e)
        {
            InformUserWithFeedback(GetSmartCardCounterString(), Resources.Processing, String.Empty, false, false, _smartCardBulkRegistrationRunning, SmartcardMessageInfo.MessageType.Insert);
            _smartCardBulkRegShouldRetryThisPerson = true;
            _isSmartcardInserted = true;
            PersonToBeDeregistered = null;
        }

        /// <summary>
        /// Second reader stage, handled only after a detected insert. An unformatted card is
        /// formatted first. Then the card is refused if the edited person has no name. If the card
        /// is held by someone else, the popup offers to transfer it. If the person already has a
        /// different card id typed, the popup offers to replace it. Otherwise the card is issued at
        /// once. Any exception shows the unrecognised card error and sets the retry flag.
        /// </summary>
        public void OnCardInserted(SmartCardEventArgs e)
        {
            Log.Verbose("PRVM.OnCardInserted begin");
            try
            {
                if (_isSmartcardInserted)
                {
                    // Cleared here; each refusal below that should prompt the same person again
                    // sets it back to true.
                    _smartCardBulkRegShouldRetryThisPerson = false;
                    bool doIssue = false;
                    PersonToBeDeregistered = null;

                    if (e.Card != null)
                    {
                        if (!e.Card.IsFormatted)
                        {
                            // The card is tested again after formatting; a card that still reports
                            // unformatted is refused as unrecognised.
                            e.Card.Format();
                        }
                        if (!e.Card.IsFormatted)
                        {
                            string myMessageText = String.Format(Resources.SmartcardIssueFailed, Resources.InvalidUnrecognisedCard);
                            InformUserWithFeedback(Resources.Error, myMessageText, Resources.PleaseRemoveSmartcard, false, false, false, SmartcardMessageInfo.MessageType.Error);
                            _smartCardBulkRegShouldRetryThisPerson = true;
                        }
                        else
                        {
                            _smartcard = e.Card;
                            _nameForSmartcard = helper.MakeSmartcardName(this.PersonViewModelBeingEdited.FirstName, this.PersonViewModelBeingEdited.LastName);
                            String smartcardIdTyped = this.PersonViewModelBeingEdited.SmartCardId;
                            String smartcardIdInserted = _smartcard.CardUid.ToString();

                            // A null typed id counts as empty, which allows the card to be issued
                            // directly further down.
                            smartcardIdTyped = smartcardIdTyped == null ? string.Empty : smartcardIdTyped.Trim();

                            // At least a first or a last name is needed, because the card name is
                            // built from them.
                            if (!this.NameValid())
                            {
                                string myMessageText = string.Format(Resources.OtherDetailsMissing, _nameForSmartcard, smartcardIdTyped);
                                InformUserWithFeedback(Resources.DetailsMissing, myMessageText, Resources.RemoveSmartCardToContinue, false, false, _smartCardBulkRegistrationRunning, SmartcardMessageInfo.MessageType.DetailsMissing);
                            }
                            else if (HasSmartcardBeenIssued(_smartcard.CardUid))
                            {
                                // The card already belongs to this person, either because the
                                // typed id matches or because the holder is this person. It is
                                // issued again with no deregistration.
                                if ((_smartcard.CardUid.ToString() == smartcardIdTyped) || (_personToBeDeregistered.PersonId == this.PersonViewModelBeingEdited.Person.PersonId))
                                {
                                    PersonToBeDeregistered = null;
                                    this.PersonViewModelBeingEdited.SetSmartCardId(_smartcard.CardUid.ToString());
                                    doIssue = true;
                                }
                                else
                                {
                                    string myMessageText = string.Format(Resources.SmartcardAlreadyIssuedToAnotherInDB, PersonToBeDeregistered.DisplayName);
                                    // OK is shown: accepting goes through
                                    // ExecuteAcceptInfoMessageCommand to IssueCardToPerson, which
                                    // then deregisters the current holder.
                                    InformUserWithFeedback(Resources.SmartCardInUse, myMessageText, Resources.RemoveSmartcardToTryAnother, true, false, _smartCardBulkRegistrationRunning, SmartcardMessageInfo.MessageType.AlreadyIssued);
                                    _smartCardBulkRegShouldRetryThisPerson = true;
                                }
                            }
                            else if (smartcardIdTyped == string.Empty)
                            {
                                doIssue = true;
                            }
                            else if (smartcardIdTyped == smartcardIdInserted)
                            {
                                doIssue = true;
                            }
                            else
                            {
                                // Neither case sets the retry flag. In a bulk run, removing the
                                // card moves on to the next person unless OK is pressed to issue
                                // this card instead.
                                string myMessageText = String.Format(Resources.UserAlreadyIssuedWithSmartcard, _nameForSmartcard, smartcardIdTyped);
                                string subMessageText = Resources.RemoveSmartCardToCancel;
                                if (_smartCardBulkRegistrationRunning)
                                {
                                    subMessageText = Resources.RemoveSmartCardToSkipToNextAttendee;
                                }
                                InformUserWithFeedback(Resources.AlreadyRegistered, myMessageText, subMessageText, true, false, _smartCardBulkRegistrationRunning, SmartcardMessageInfo.MessageType.AlreadyIssued);
                            }
                        }

                        if (doIssue)
                        {
                            IssueCardToPerson();
                            // An empty property name tells WPF that every property may have
                            // changed.
                            OnPropertyChanged(string.Empty);
                        }
                    }
                    else
                    {
                        string myMessageText = String.Format(Resources.SmartcardIssueFailed, Resources.InvalidUnrecognisedCard);
                        InformUserWithFeedback(Resources.Error, myMessageText, Resources.PleaseRemoveSmartcard, false, false, false, SmartcardMessageInfo.MessageType.Error);
                        _smartCardBulkRegShouldRetryThisPerson = true;
                    }
                }
            }
            catch (Exception except)
            {
                Log.Error("PersonRegistrationViewModel - Card inserted - Exception " + except.Message);

                string myMessageText = String.Format(Resources.SmartcardIssueFailed, Resources.InvalidUnrecognisedCard);
                InformUserWithFeedback(Resources.Error, myMessageText, Resources.PleaseRemoveSmartcard, false, false, false, SmartcardMessageInfo.MessageType.Error);
                _smartCardBulkRegShouldRetryThisPerson = true;
            }

            Log.Verbose("PRVM.OnCardInserted finish");
        }

        /// <summary>
        /// Hides the popup outside bulk runs. During a bulk run the popup stays up, and
        /// MoveToNextBulkCardRegistrationPerson either prompts the same person again or moves to
        /// the next one, depending on the retry flag. Outside a bulk run that call does nothing.
        /// </summary>
        public void OnCardRemoved(SmartCardEventArgs e)
        {
            try
            {
                if (_isSmartcardInserted)
                {
                    _isSmartcardInserted = false;
                    OnPropertyChanged(string.Empty);
                    if (!_smartCardBulkRegistrationRunning)
                    {
                        UserInfoMessage = false;
                    }
                    MoveToNextBulkCardRegistrationPerson();
                }
            }
            catch (Exception except)
            {
                Log.Error("PersonRegistrationViewModel - Card removed - Exception " + except.Message);
            }
        }

        /// <summary>
        /// Formats a card UID as ten zero-padded digits, the form stored as the person's smart card
        /// id.
        /// </summary>
        public string FormatSmartcardUID(UInt32 uid)
        {
            return uid.ToString("D10");
        }

        /// <summary>
        /// Opens the editor on a clone of the single selected person, so that cancelling leaves the
        /// grid row untouched. The grid row changes only when the saved person comes back from the
        /// service. Card input is enabled while the editor is open.
        /// </summary>
        public void ExecuteEditPersonCommand(Object param)
        {
            PersonEditorViewModel personEditorViewModel = _personViewModelCollection.Where(p => p.IsSelected).FirstOrDefault();

            PersonEditorViewModel peVMBeingEdited = _container.Resolve<PersonEditorViewModel>();
            peVMBeingEdited.Parent = this;

            peVMBeingEdited.Person = (Person)personEditorViewModel.Person.Clone();
            peVMBeingEdited.Person.ActivateValidation();
            CanProcessSmartcard = true;
            PersonViewModelBeingEdited = peVMBeingEdited;

            _personToBeDeregistered = null;

            OnPropertyChanged("SmartcardMessageBeingDisplayed");
        }

        /// <summary>
        /// Needs exactly one selected row, as well as no open panel and no banner.
        /// </summary>
        public bool CanExecuteEditPersonCommand(Object param)
        {
            return !IsEditingPerson && !IsEditingAttributeSettings && !ProgressVisible && _isOnePersonSelected;
        }

        /// <summary>
        /// Sends the card holder's clone, if any, before the edited person, so that one
        /// UpdatePeople call both releases and reassigns a card.
        /// </summary>
        private UpdatePersonReturn CommitPersonBeingEdited()
        {
            List<Person> peopleToSave = new List<Person>();
            if (_personToBeDeregistered != null)
            {
                peopleToSave.Add(_personToBeDeregistered);
            }
            peopleToSave.Add(PersonViewModelBeingEdited.Person);
            return _dataService.UpdatePeople(peopleToSave);
        }

        /// <returns>The transaction number of the resulting transaction</returns>
        private int CommitUser()
        {
            // Shows a success or error popup with the card details and returns the new transaction
            // id, or 0 when the save failed.
            var transaction = CommitPersonBeingEdited();
            string myMessageText;
            if (transaction != null && transaction.Errors != null && transaction.Errors.Count == 0)
            {
                //if all went well, announce the registration
                myMessageText = String.Format(Resources.SmartcardRegistered, _nameForSmartcard, FormatSmartcardUID(_smartcard.CardUid));
                InformUserWithFeedback(Resources.Success, myMessageText, Resources.RemoveSmartCardToContinue, false, false, _smartCardBulkRegistrationRunning, SmartcardMessageInfo.MessageType.Success);

                return transaction.TransactionId;
            }
            else
            {
                // The error text counts 2 attempted records when a card holder was part of the
                // save, and 1 otherwise.
                myMessageText = string.Format(Resources.SmartcardCommitError, ErrorMessageGenerator.GetErrorString(transaction, _personToBeDeregistered == null ? 1 : 2));
                InformUserWithFeedback(Resources.Error, myMessageText, Resources.RemoveSmartCardToContinue, false, false, false, SmartcardMessageInfo.MessageType.Error);
                _smartCardBulkRegShouldRetryThisPerson = true;
                return 0; ;
            }
        }

        /// <summary>
        /// Deactivates the active smart card identity on the clone in PersonToBeDeregistered; the
        /// data service sees the change only when that clone is saved. The null publish makes the
        /// Save command check its state again, and the editor refreshes its smart card field.
        /// </summary>
        void UnregisterPerson()
        {
            var smartIdentity = (SmartcardIdentity)PersonToBeDeregistered.GetActiveIdentity(typeof(SmartcardIdentity));
            if (smartIdentity != null)
            {
                smartIdentity.IsActive = false;
            }

            _eventAggregator.GetEvent<PersonBeingEditedChangedEvent>().Publish(null);

            PersonViewModelBeingEdited.SmartCardIdPropertyChanged();
        }

        /// <summary>
        /// Returns false when no column has that name.
        /// </summary>
        private bool GetColumnIsVisible(string colName)
        {
            return _columns.Where(c => c.Name == colName).Select(c => c.Visible).FirstOrDefault();
        }

        /// <summary>
        /// Shows the error box directly when called on the UI thread, which is also the only path
        /// that checks Application.Current for null. Calls from background tasks are queued on the
        /// UI dispatcher instead.
        /// </summary>
        private void ShowErrors(UpdatePersonReturn ret, int numAttempted)
        {
            if (_uiThreadDispatcher == System.Windows.Threading.Dispatcher.CurrentDispatcher)
            {
                if (System.Windows.Application.Current != null)
                {
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, ErrorMessageGenerator.GetErrorString(ret, numAttempted), Resources.ErrorUpdating, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                _uiThreadDispatcher.BeginInvoke(new System.Action(() =>
                    {
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, ErrorMessageGenerator.GetErrorString(ret, numAttempted), Resources.ErrorUpdating, MessageBoxButton.OK, MessageBoxImage.Error);
                    }));
            }
        }

        private bool CanExecuteAddPersonCommand(Object param)
        {
            return !IsEditingPerson && !IsEditingAttributeSettings && !ProgressVisible;
        }

        /// <summary>
        /// Opens the editor on a new, validated Person. When handset identities are valid and the
        /// Handset column is shown, the person is given the next free index: the highest active
        /// index in the cache plus one. For example, with active indexes 3, 7 and 12 the new person
        /// gets 13; with none, 1. No index is added once the highest active index reaches 9999.
        /// </summary>
        private void ExecuteAddPersonCommand(Object param)
        {
            try
            {
                PersonEditorViewModel vm = (PersonEditorViewModel)_container.Resolve<IPersonEditorViewModel>();
                vm.Parent = this;

                vm.Person = new Person();
                vm.Person.ActivateValidation();
                // Validating up front lets the editor show missing mandatory attributes at once.
                vm.Person.Validate(_dataService.GetRegistrationActions());
                CanProcessSmartcard = true;

                PersonToBeDeregistered = null;

                // Assign a meeting-unique computer-generated DB id if the attribute is present:
                if (_visibilityChanger.GetValidIdentityTypes().FirstOrDefault(o => o.Item1 == typeof(HandsetIndexIdentity)) != null && HandsetViewMenuChecked)
                {
                    // Use SelectMany and flatten it so that we do not have to worry about what the
                    //  underlying display order is currently or what the underlying page size is.
                    //
                    // Only select out the active handset index entries, as we know
                    //   these are all the ones we are interested in.
                    IEnumerable<int> people = _persons
                        .SelectMany(p => p.Identities, (p, i) => new { p, i })
                        .Where(a => a.i is HandsetIndexIdentity && a.i.IsActive)
                        .Select(a => ((HandsetIndexIdentity)a.i).HandsetIndex);

                    //if there are no ids already added then max will always be 0
                    //we then add in 1 to get the first number
                    int max = people.Count() == 0 ? 0 : people.Max();

                    // Prevent the registration of people beyond 9999 people (so that you can always INSERT when registering):
                    if (max < 9999)
                    {
                        // The index is only proposed here; it is saved only if the user saves the
                        // editor.
                        vm.Person.Identities.Add(new HandsetIndexIdentity { HandsetIndex = max + 1, IsActive = true });
                    }
                }

                PersonViewModelBeingEdited = vm;

                OnPropertyChanged("SmartcardMessageBeingDisplayed");
            }
            catch (Exception ex)
            {
                Log.Error("PersonRegistrationViewModel - ExecuteAddPersonCommand Exception : " + ex);
            }
        }

        /// <summary>
        /// Marks the selected people as deleted before asking for confirmation, and undoes the mark
        /// if the user says No or the service reports errors. The delete itself runs on a
        /// background task. More than 50 records show the progress banner, which is cleared when
        /// the transaction is reported back.
        /// </summary>
        private void ExecuteDeletePersonCommand(Object param)
        {
            Log.Verbose("PersonRegistrationViewModel - ExecuteDeletePersonCommand");
            List<Person> personsToDelete = new List<Person>();
            PersonEditorViewModel selectAfterDelete = null;
            lock (_persons)
            {
                //order of operations for this is important - we need to get a list of distinct people to delete
                //then get the PEVM next AFTER the last of those to delete - this what what the user will then expect
                //to be selected after the deletion. In the cases that the last is also last on the view model,
                //the last one BEFORE the last continuous delete sequence is selected after deletion.

                PersonEditorViewModel prevPevm = null;
                for (int i = 0; i < _personViewModelCollection.Count; i++)
                {
                    PersonEditorViewModel peVM = _personViewModelCollection[i];
                    if (peVM.IsSelected)
                    {
                        peVM.Person.IsDeleted = true;
                        personsToDelete.Add(peVM.Person);

                        // For example, in rows A, B, C, D with C and D selected, D is the last
                        // row, so the selection falls back to B, the last unselected row seen
                        // before it.
                        if (i == _personViewModelCollection.Count - 1)
                        {
                            //last item being deleted
                            selectAfterDelete = prevPevm;
                        }
                        else
                        {
                            selectAfterDelete = peVM;
                        }
                    }
                    else
                    {
                        prevPevm = peVM;
                    }
                }
            }

            if (View.ConfirmDeletePerson(personsToDelete.Count) == MessageBoxResult.Yes)
            {
                if (personsToDelete.Count > 50)
                {
                    // Small deletes show no banner and so do not lock the grid.
                    ProgressText = Resources.Deleting;
                    ProgressSubText = string.Format(Resources.DeletingNRecords, personsToDelete.Count);
                }

                if (selectAfterDelete != null)
                {
                    selectAfterDelete.IsSelected = true;
                }

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        UpdatePersonReturn ret = _dataService.UpdatePeople(personsToDelete);
                        // Recorded so that DataServicePersonsChanged clears the banner when this
                        // transaction comes back.
                        UpdatePersonTransactionNumber = ret.TransactionId;
                        if (ret.Errors != null && ret.Errors.Count > 0)
                        {
                            ShowErrors(ret, personsToDelete.Count);
                            foreach (Person p in personsToDelete)
                            {
                                // The flags are undone on the same Person objects the grid shows,
                                // since the delete marked them in place rather than on clones.
                                p.IsDeleted = false;
                            }
                            ProgressText = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("PersonRegistrationViewModel - ExecuteDeletePersonCommand Exception : " + ex);
                    }
                });
            }
            else
            {
                // Cancelling undoes the mark on the same objects, so none of these people stay
                // flagged.
                personsToDelete.ForEach(x => x.IsDeleted = false);
            }
        }

        private bool CanExecuteDeletePersonCommand(Object param)
        {
            return !IsEditingPerson && !IsEditingAttributeSettings && !ProgressVisible && _isAnyoneSelected;
        }

        /// <summary>
        /// Clears card input first, so that a card inserted while the editor closes is ignored.
        /// </summary>
        private void OnCloseEditor()
        {
            CanProcessSmartcard = false;
            PersonViewModelBeingEdited = null;
        }

        /// <summary>
        /// Save is enabled only while the edited person passes validation against the current
        /// registration actions.
        /// </summary>
        private bool CanExecuteSaveEditPersonCommand(Object param)
        {
            return PersonViewModelBeingEdited != null && PersonViewModelBeingEdited.Person.Validate(_dataService.GetRegistrationActions());
        }

        private void ExecuteCancelEditPersonCommand(Object param)
        {
            OnCloseEditor();
        }

        private bool CanExecuteImportCommand(Object param)
        {
            return !IsEditingPerson && !IsEditingAttributeSettings && !ProgressVisible;
        }

        /// <summary>
        /// For the primary service, the import compares against the local cache. For any other
        /// source, the people are fetched from that source.
        /// </summary>
        private void ExecuteImportCommand(Object param)
        {
            IPersonRegistration dataSource = param as IPersonRegistration;

            if (dataSource == _dataService)
            {
                ExcelImportExport.DoImport(this, _persons, dataSource);
            }
            else
            {
                ExcelImportExport.DoImport(this, dataSource.GetPeople(false), dataSource);
            }
        }

        /// <summary>
        /// Wired to secondary services only. It clears the banner when their PersonsChanged event
        /// reports the transaction that raised it, on the UI thread.
        /// </summary>
        private void RemoveImportingBanner(int transactionNumber, List<Person> people)
        {
            Log.Info("RemoveImportingBanner");
            _uiThreadDispatcher.BeginInvoke((System.Action)(() =>
            {
                if (transactionNumber == UpdatePersonTransactionNumber)
                {
                    this.UpdatePersonTransactionNumber = 0;
                    ProgressText = string.Empty;
                }
            }));
        }

        private bool CanExecuteExportCommand(Object param)
        {
            return !IsEditingPerson && !IsEditingAttributeSettings && !ProgressVisible;
        }

        /// <summary>
        /// Exports the people who are not deleted from the chosen service. They are ordered by
        /// handset index when the Handset column is visible, and otherwise by last name followed by
        /// first name.
        /// </summary>
        private void ExecuteExportCommand(Object param)
        {
            List<Person> peopleToExport = null;
            IPersonRegistration personSourceToExportFrom = param as IPersonRegistration;
            List<Person> src = null;

            if (personSourceToExportFrom == _dataService)
            {
                src = _persons;
                personSourceToExportFrom = _dataService;
            }
            else
            {
                src = personSourceToExportFrom.GetPeople(false);
            }            

            ColumnState cs = _columns.Where(a => a.Name == Resources.Handset).FirstOrDefault();
            if (cs != null && cs.Visible)
            {
                peopleToExport = src.Where(p => !p.IsDeleted).OrderBy(p =>
                {
                    // People without an active handset index sort as 0, which puts them ahead of
                    // every indexed person.
                    HandsetIndexIdentity hi = (HandsetIndexIdentity)p.GetActiveIdentity(typeof(HandsetIndexIdentity));
                    if (hi != null)
                    {
                        return hi.HandsetIndex;
                    }
                    else
                    {
                        return 0;
                    }
                }).Select(p => p).ToList();
            }
            else
            {
                // Sorts on the plain joined string, so "Lee"+"Ann" gives "LeeAnn" and sorts before
                // "Lees"+"Bob", which gives "LeesBob".
                peopleToExport = src.Where(p => !p.IsDeleted).OrderBy(p => p.LastName + p.FirstName).ToList();
            }

            ExcelImportExport.DoExport(this, peopleToExport, personSourceToExportFrom, _visibilityChanger);
        }

        private bool CanExecuteCreateSpreadSheetCommand(Object param)
        {
            return !IsEditingPerson && !IsEditingAttributeSettings && !ProgressVisible;
        }

        private void ExecuteCreateSpreadSheetCommand(Object param)
        {
            ExcelImportExport.CreateTemplateSpreadSheet(_dataService, _visibilityChanger);
        }

        /// <summary>
        /// Editing attribute settings needs at least one registration action, besides no open panel
        /// and no banner.
        /// </summary>
        private bool CanExecuteEditAttributeSettingsCommand(Object parm)
        {
            return !IsEditingPerson && !IsEditingAttributeSettings && !ProgressVisible && _registrationActions != null && _registrationActions.Count != 0; 
        }

        /// <summary>
        /// Loads the current actions into the settings panel before it opens, so that the panel
        /// starts from the latest values.
        /// </summary>
        private void ExecuteEditAttributeSettingsCommand(Object parm)
        {
            AttributeSettingsViewModel.RefreshRegistrationAttributes(_registrationActions);
            IsEditingAttributeSettings = true;
        }

        private bool CanExecuteSaveAttributeSettingsCommand(Object param)
        {
            return true;
        }

        /// <summary>
        /// Copies the CanSelfRegister and Mandatory values from the panel onto the cached actions
        /// with the same name; rows with no matching action are skipped. The whole list is then
        /// sent to the service and the panel closes.
        /// </summary>
        private void ExecuteSaveAttributeSettingsCommand(Object param)
        {
            if (_registrationActions != null)
            {
                foreach (IAttributeSettingsRowViewModel attributeSetting in AttributeSettingsViewModel.GetUpdatedAttributeSettings())
                {
                    RegistrationAction ra = _registrationActions.Find(a => a.Name == attributeSetting.Name);
                    if (ra != null)
                    {
                        ra.CanSelfRegister = attributeSetting.CanSelfRegister;
                        ra.IsRequired = attributeSetting.Mandatory;
                    }
                }
            }

            _dataService.UpdateRegistrationActions(_registrationActions);
            IsEditingAttributeSettings = false;
        }

        private void ExecuteCancelAttributeSettingsEditCommand(Object param)
        {
            IsEditingAttributeSettings = false;
        }

        /// <summary>
        /// Rebuilds the column list in a fixed order: Handset, first name, last name, smart card,
        /// username and password, then one column for each registration action. Existing
        /// ColumnState objects are reused so that their sort direction and visibility survive the
        /// rebuild. View menu items are added only when a column is first created. Columns that no
        /// longer exist keep their menu item, but it is hidden.
        /// </summary>
        private void UpdateColumns()
        {
            ColumnState cs = null;
            // Snapshot of the previous columns. Each reused column is removed from it, so whatever
            // is left at the end is stale.
            List<ColumnState> localColumns = _columns.ToList();
            _columns.Clear();

            List<Tuple<System.Type, bool>> validIdentityTypes = _visibilityChanger.GetValidIdentityTypes();

            var handsetId = validIdentityTypes.FirstOrDefault(o => o.Item1 == typeof(HandsetIndexIdentity));
            if (handsetId != null)
            {
                cs = localColumns.Where(c => c.Name == Resources.Handset).FirstOrDefault();
                if (cs == null)
                {
                    // The identity type's second value sets the default visibility of the column.
                    cs = new ColumnState { Name = Resources.Handset, Visible = handsetId.Item2, CustomSorter = new SortByIndex() };
                    _menuComponents.Add(new MenuComponent()
                    {
                        Items = new string[] { Resources.View, Resources.Handset },
                        IsCheckable = true,
                        IsCheckedBinding = new Binding("HandsetViewMenuChecked"),
                        DataContext = this
                    });
                }
                else
                {
                    cs.Visible = handsetId.Item2;
                }

                _columns.Add(cs);
                localColumns.RemoveAll(c => c.Name == Resources.Handset);
            }

            cs = localColumns.Where(c => c.Name == Resources.FirstName).FirstOrDefault();
            if (cs == null)
            {
                cs = new ColumnState { Name = Resources.FirstName, Visible = true, Enabled = true, CustomSorter = new SortByFirstName() };
            }
            _columns.Add(cs);
            localColumns.RemoveAll(c => c.Name == Resources.FirstName);

            cs = localColumns.Where(c => c.Name == Resources.LastName).FirstOrDefault();
            if (cs == null)
            {
                cs = new ColumnState { Name = Resources.LastName, Visible = true, Enabled = true, CustomSorter = new SortByLastName() };
            }
            _columns.Add(cs);
            localColumns.RemoveAll(c => c.Name == Resources.LastName);


            var cardId = validIdentityTypes.FirstOrDefault(o => o.Item1 == typeof(SmartcardIdentity));
            // Unlike handset and username, the smart card column appears only when the identity
            // type's second value is true, so there it is always visible.
            if (cardId != null && cardId.Item2)
            {
                cs = localColumns.Where(c => c.Name == Resources.SmartCard).FirstOrDefault();
                if (cs == null)
                {
                    cs = new ColumnState { Name = Resources.SmartCard, Visible = cardId.Item2 || _smartCardViewMenuChecked, CustomSorter = new SortBySmartCardId() };
                    _menuComponents.Add(new MenuComponent()
                    {
                        Items = new string[] { Resources.View, Resources.SmartCard },
                        IsCheckable = true,
                        IsCheckedBinding = new Binding("SmartCardViewMenuChecked"),
                        DataContext = this
                    });
                }
                else
                {
                    cs.Visible = cardId.Item2 || _smartCardViewMenuChecked;
                }
                _columns.Add(cs);
                localColumns.RemoveAll(c => c.Name == Resources.SmartCard);
            }

            var userAndPass = validIdentityTypes.FirstOrDefault(o => o.Item1 == typeof(UsernamePasswordIdentity));
            if (userAndPass != null)
            {
                cs = localColumns.Where(c => c.Name == Resources.UserName).FirstOrDefault();
                var csPass = localColumns.Where(c => c.Name == Resources.Password).FirstOrDefault();
                if (cs == null)
                {
                    // The username and password columns are always created together, so one
                    // existing column means the other exists too.
                    cs = new ColumnState { Name = Resources.UserName, Visible = userAndPass.Item2 || _userNamePasswordViewMenuChecked, CustomSorter = new SortByUsername() };
                    csPass = new ColumnState { Name = Resources.Password, Visible = userAndPass.Item2 || _userNamePasswordViewMenuChecked, CustomSorter = new SortByPassword() };
                }
                else
                {
                    cs.Visible = userAndPass.Item2 || _userNamePasswordViewMenuChecked;
                    csPass.Visible = userAndPass.Item2 || _userNamePasswordViewMenuChecked;
                }

                _columns.Add(cs);
                _columns.Add(csPass);
                localColumns.RemoveAll(c => c.Name == Resources.UserName);
                localColumns.RemoveAll(c => c.Name == Resources.Password);
            }

            if (_registrationActions != null)
            {
                foreach (RegistrationAction attr in _registrationActions)
                {
                    cs = localColumns.Where(c => c.Name == attr.Name).FirstOrDefault();
                    if (cs == null)
                    {
                        // Required attributes are disabled in the View menu, so they cannot be
                        // hidden. Optional attributes start visible and can be toggled.
                        cs = new ColumnState { Name = attr.Name, Visible = true, Enabled = !attr.IsRequired, CustomSorter = new SortByCustomField(attr.Name) };
                    }
                    else
                    {
                        cs.Enabled = !attr.IsRequired;

                        if (attr.IsRequired)
                        {
                            // A newly required attribute is forced visible even if the user had
                            // hidden it.
                            cs.Visible = true;
                        }
                    }
                    _columns.Add(cs);

                    // The menu item is matched on its last text, which is the attribute name. A
                    // name that matches a fixed column's menu text would therefore reuse that
                    // item.
                    MenuComponent menuItem = _menuComponents.FirstOrDefault(a => a.Items.Last() == attr.Name);
                    if (menuItem == null)
                    {
                        _menuComponents.Add(new MenuComponent()
                            {
                                Items = new string[] { Resources.View, attr.Name },
                                IsCheckable = true,
                                IsCheckedBinding = new Binding("Visible"),
                                IsEnabledBinding = new Binding("Enabled"),
                                DataContext = cs
                            });
                    }
                    else
                    {
                        // BeginEdit and EndEdit bracket the change so that the menu is refreshed
                        // once for the visibility and data context update.
                        _menuComponents.BeginEdit();
                        menuItem.IsVisible = true;
                        // Points the reused menu item at the new or reused column, so that its
                        // check box toggles the right ColumnState.
                        menuItem.DataContext = cs;
                        _menuComponents.EndEdit();
                    }

                    localColumns.RemoveAll(c => c.Name == attr.Name);
                }
            }

            // Weighting is hidden after every rebuild; DataServiceDataSourceReset shows it again
            // when matching responses exist.
            SetColumnIsVisible("Weighting", false);

            //These columns are possible no longer, so remove the menu items for them.
            foreach (var c in localColumns)
            {
                foreach (MenuComponent item in _menuComponents)
                {
                    if (item.Items.Last() == c.Name)
                    {
                        _menuComponents.BeginEdit();
                        item.IsVisible = false;
                        _menuComponents.EndEdit();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sorts ascending by handset index when that column exists and is visible, and by last
        /// name otherwise. Only runs at construction, after UpdateColumns.
        /// </summary>
        private void SetInitialSortColumn()
        {
            foreach (var c in _columns)
            {
                if (c.Name == Resources.Handset && c.Visible == true)
                {
                    c.SortDirection = ListSortDirection.Ascending;
                    ApplySortObject();
                    return;
                }
            }
            //else
            foreach (var c in _columns)
            {
                if (c.Name == Resources.LastName)
                {
                    c.SortDirection = ListSortDirection.Ascending;
                    ApplySortObject();
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the sorter of the first column that has a direction. SetSortColumn and
        /// SetInitialSortColumn keep only one column sorted. Setting CustomSort makes the
        /// ListCollectionView sort again; when no column has a direction, the view keeps its
        /// current sort.
        /// </summary>
        private void ApplySortObject()
        {
            foreach (var c in _columns)
            {
                if (c.SortDirection != null)
                {
                    _personViewModelCollectionView.CustomSort = (c.CustomSorter as IComparer);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the selected rows in the grid's sort order, so that bulk commands number people
        /// in the order they are shown.
        /// </summary>
        private List<PersonEditorViewModel> GetSelectedPeople()
        {
            var ret = _personViewModelCollection.Where(p => p.IsSelected == true).ToList();
            if (_personViewModelCollectionView != null && _personViewModelCollectionView.CustomSort != null)
            {
                var sorter = (_personViewModelCollectionView.CustomSort as IComparer<PersonEditorViewModel>);
                ret.Sort(sorter);
            }
            return ret;
        }

        /// <summary>
        /// After confirmation, and on a background task, gives each selected person the next
        /// handset index above the highest index held by anyone not selected. For example, if
        /// others hold 5 and 9 and three people are selected, they get 10, 11 and 12 in display
        /// order. Selected people's own current indexes are ignored and replaced.
        /// </summary>
        private void ExecuteRegisterSelectedHandsetIndexCommand(object param)
        {
            List<PersonEditorViewModel> tempPeople = GetSelectedPeople();
            if (MessageBox.Show(Application.Current.MainWindow,
                string.Format(Resources.ConfirmRegisterHandsetIndexes, tempPeople.Count), Resources.RegistrationModuleTitle,
                MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Selected people are left out, so their old indexes do not raise the
                        // starting point.
                        List<int> registeredIndexIdentities = _persons.Where(p => !tempPeople.Any(t => t.Person.PersonId == p.PersonId) && p.GetActiveIdentity(typeof(HandsetIndexIdentity)) != null).Select(p => ((HandsetIndexIdentity)p.GetActiveIdentity(typeof(HandsetIndexIdentity))).HandsetIndex).ToList();

                        ProgressText = Resources.RegisteringHandsetIds;
                        ProgressSubText = Resources.GeneratingUniqueData;
                        int max = 0;
                        if (registeredIndexIdentities.Count() > 0)
                        {
                            max = registeredIndexIdentities.Max();
                        }

                        // The batch is refused before anything is saved if the last index would
                        // pass 9999. For example, a highest index of 9998 with two selected people
                        // would reach 10000.
                        if ((max + tempPeople.Count) > 9999)
                        {
                            _uiThreadDispatcher.BeginInvoke(new System.Action(() =>
                            {
                                MessageBox.Show(Application.Current.MainWindow,
                                    Resources.MaxHandsetIndexExceeded, Resources.RegistrationModuleTitle,
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                            }));
                            ProgressText = string.Empty;
                            return;
                        }

                        List<Person> peopleToSave = new List<Person>();
                        foreach (PersonEditorViewModel pevm in tempPeople)
                        {
                            // Clones are changed and saved; the grid rows change only when the
                            // service reports the transaction.
                            Person p = (Person)pevm.Person.Clone();
                            HandsetIndexIdentity hi = (HandsetIndexIdentity)p.GetActiveIdentity(typeof(HandsetIndexIdentity));
                            if (hi == null)
                            {
                                hi = new HandsetIndexIdentity { IsActive = true };
                                p.Identities.Add(hi);
                            }
                            hi.HandsetIndex = ++max;
                            peopleToSave.Add(p); ;
                        }

                        ProgressSubText = String.Format(Resources.UpdatingDatabase, tempPeople.Count);
                        UpdatePersonReturn ret = _dataService.UpdatePeople(peopleToSave);
                        UpdatePersonTransactionNumber = ret.TransactionId;

                        // This path reads ret.Errors without a null check.
                        if (ret.Errors.Count > 0)
                        {
                            ShowErrors(ret, peopleToSave.Count);
                            ProgressText = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("PersonRegistrationViewModel - ExecuteRegisterSelectedHandsetIndexCommand - exception : " + ex);
                    }
                });
            }
        }

        private bool CanExecuteRegisterSelectedHandsetIndexCommand(Object param)
        {
            return (_isOnePersonSelected || _isAnyoneSelected) && !ProgressVisible && HandsetViewMenuChecked;
        }

        private bool CanExecuteClearFilterCommand(Object param)
        {
            return _filter.Trim() != string.Empty;
        }

        /// <summary>
        /// Starts a bulk card run over the selected people in display order and prompts for the
        /// first card. Card removals then drive the run forward until the list is used up or
        /// HideAllPopups ends it.
        /// </summary>
        private void ExecuteRegisterSelectedSmartcardCommand(object param)
        {
            List<PersonEditorViewModel> tempPeople = GetSelectedPeople();
            _smartCardBulkRegistrationEnumerator = tempPeople.GetEnumerator();
            _smartCardBulkRegistrationEnumeratorCurrentIndex = 0;
            _smartCardBulkRegistrationEnumeratorCount = tempPeople.Count;
            _smartCardBulkRegistrationRunning = true;
            _smartCardBulkRegShouldRetryThisPerson = false;

            MoveToNextBulkCardRegistrationPerson();
        }

        /// <summary>
        /// Prompts the next person, or the same person again while the retry flag is set, and puts
        /// that person into the editor slot without showing the editor. When the list is used up,
        /// the run ends: card input is turned off, the editor slot is cleared and the popup is
        /// hidden. Does nothing outside a bulk run.
        /// </summary>
        private void MoveToNextBulkCardRegistrationPerson()
        {
            if (_smartCardBulkRegistrationRunning)
            {
                if (!_smartCardBulkRegShouldRetryThisPerson)
                {
                    //get next person
                    _smartCardBulkRegistrationEnumeratorCurrentIndex++;
                    if (!_smartCardBulkRegistrationEnumerator.MoveNext())
                    {
                        //we ran out of people
                        _smartCardBulkRegistrationRunning = false;
                        _canProcessSmartcard = false;
                        PersonViewModelBeingEdited = null;
                        UserInfoMessage = false;
                        return;
                    }
                }

                // The field is set directly here, so no CanProcessSmartcard change notification is
                // raised.
                _canProcessSmartcard = true;
                PersonViewModelBeingEdited = _smartCardBulkRegistrationEnumerator.Current;
                string insertMessage = String.Format(Resources.InsertSmartCardToRegister, PersonViewModelBeingEdited.Person.DisplayName);
                InformUserWithFeedback(GetSmartCardCounterString(), insertMessage, String.Empty, false, false, _smartCardBulkRegistrationRunning, SmartcardMessageInfo.MessageType.Insert);
            }
        }

        /// <summary>
        /// During a bulk run, the title is filled with the current position and the total, for
        /// example 2 and 5 for the second of five people; otherwise the plain smart card title is
        /// used.
        /// </summary>
        private string GetSmartCardCounterString()
        {
            if (_smartCardBulkRegistrationRunning)
            {
                return string.Format(Resources.SmartcardBulkBurnInsertTitle, _smartCardBulkRegistrationEnumeratorCurrentIndex, _smartCardBulkRegistrationEnumeratorCount);
            }
            else
            {
                return Resources.SmartcardTitle;
            }
        }

        private bool CanExecuteRegisterSelectedSmartcardCommand(Object param)
        {
            return (_isOnePersonSelected || _isAnyoneSelected) && !ProgressVisible && SmartCardViewMenuChecked;
        }

        /// <summary>
        /// After confirmation, and on a background task, gives each selected person a new unique
        /// username and a five-digit password. Names and passwords held by people not selected are
        /// collected first, so that the new ones avoid them. Each new pair is added to the sets
        /// before the next person is handled, so the batch never repeats itself either.
        /// </summary>
        private void ExecuteRegisterSelectedUsernamePasswordCommand(Object param)
        {
            List<PersonEditorViewModel> tempPeople = GetSelectedPeople();
            if (MessageBox.Show(Application.Current.MainWindow,
                string.Format(Resources.ConfirmRegisterUsernamePasswords, tempPeople.Count), Resources.RegistrationModuleTitle,
                MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        HashSet<string> usernamesSoFar = new HashSet<string>();
                        HashSet<string> passwordsSoFar = new HashSet<string>();

                        // Only people with an active username/password identity add to the sets; a
                        // null username or password is added as a null entry.
                        _persons.Where(p => !tempPeople.Any(t => t.Person.PersonId == p.PersonId)).ToList().ForEach(a => 
                        {
                            UsernamePasswordIdentity identity = (UsernamePasswordIdentity)a.GetActiveIdentity(typeof(UsernamePasswordIdentity));
                            if (identity != null)
                            {
                                usernamesSoFar.Add(identity.Username);
                                passwordsSoFar.Add(identity.Password);
                            }
                        });

                        ProgressText = Resources.RegisteringUserPass;
                        ProgressSubText = Resources.GeneratingUniqueData;
                        List<Person> peopleToSave = new List<Person>();

                        foreach (PersonEditorViewModel pevm in tempPeople)
                        {
                            Person p = (Person)pevm.Person.Clone();
                            {
                                string username;
                                string password;
                                GetUniqueUsernamePassword(p, usernamesSoFar, passwordsSoFar, out username, out password);
                                UsernamePasswordIdentity identity = (UsernamePasswordIdentity)p.GetActiveIdentity(typeof(UsernamePasswordIdentity));
                                if (identity == null)
                                {
                                    identity = new UsernamePasswordIdentity { IsActive = true };
                                    p.Identities.Add(identity);
                                }
                                identity.Username = username;
                                identity.Password = password;
                                peopleToSave.Add(p);

                                usernamesSoFar.Add(username);
                                passwordsSoFar.Add(password);
                            }
                        }

                        ProgressSubText = String.Format(Resources.UpdatingDatabase, tempPeople.Count);
                        UpdatePersonReturn ret = _dataService.UpdatePeople(peopleToSave);
                        UpdatePersonTransactionNumber = ret.TransactionId;

                        if (ret.Errors.Count > 0)
                        {
                            ShowErrors(ret, peopleToSave.Count);
                            ProgressText = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("PersonRegistrationViewModel - ExecuteRegisterSelectedUsernamePasswordCommand - exception : " + ex);
                    }
                });
            }
        }

        /// <summary>
        /// Removes accents, then everything that is not an ASCII letter or digit. For example, "Zoë
        /// O'Neil" becomes "ZoeONeil".
        /// </summary>
        private string StripName(string nameIn)
        {
            return Regex.Replace(RemoveDiacritics(nameIn, true), "[^a-zA-Z0-9]", String.Empty);
        }

        /// <summary>
        /// Builds the username from the stripped full name. When it is longer than 10 characters
        /// and both names are present, it becomes the first initial followed by the stripped last
        /// name, cut to 10 characters. On a clash a number is appended, shortening the base so that
        /// the result still fits in 10. For example, "Anna-Maria Schröder" gives "ASchroder", then
        /// "ASchroder1" on a clash, and "ASchrode10" on the tenth clash. The password is five
        /// random digits, drawn again until it is not already in use.
        /// </summary>
        private void GetUniqueUsernamePassword(Person p, HashSet<string> usernamesSoFar, HashSet<string> passwordsSoFar, out string username, out string password)
        {
            password = string.Empty;

            username = StripName(p.FirstName + p.LastName);

            if (username.Length > 10)
            {
                if (!String.IsNullOrEmpty(p.FirstName) && !String.IsNullOrEmpty(p.LastName))
                {
                    // username[0] is the first character of the stripped full name, so it is the
                    // first name's initial only when the stripped first name is not empty.
                    username = username[0].ToString() + StripName(p.LastName);
                }

                if (username.Length > 10)
                {
                    username = username.Substring(0, 10);
                }
            }

            bool gotUsername = false;
            int usernameSuffix = 0;
            string usernameToTry = username;
            while (!gotUsername)
            {
                if (usernamesSoFar.Contains(usernameToTry))
                {
                    usernameSuffix++;
                    usernameToTry = username;
                    // Cuts the base so that base plus suffix stays at 10 characters; a two-digit
                    // suffix leaves 8 characters of the base.
                    if (usernameToTry.Length + usernameSuffix.ToString().Length > 10)
                    {
                        usernameToTry = usernameToTry.Substring(0, 10 - usernameSuffix.ToString().Length);
                    }
                    usernameToTry = usernameToTry + usernameSuffix.ToString();
                }
                else
                {
                    username = usernameToTry;
                    gotUsername = true;
                }
            }

            bool gotValidPassword = false;
            // Only 100000 five-digit passwords exist; the loop keeps drawing until it finds one
            // not in passwordsSoFar.
            while (!gotValidPassword)
            {
                password = String.Empty;
                for (int n = 0; n < 5; n++)
                {
                    password = password + NextRandomDigit().ToString();
                }

                if (!passwordsSoFar.Contains(password))
                {
                    gotValidPassword = true;
                }
            }
        }

        /// <summary>
        /// Turns four cryptographic random bytes into an unsigned integer and takes it modulo 10,
        /// giving a digit from 0 to 9.
        /// </summary>
        private int NextRandomDigit()
        {
            byte[] buffer = new byte[4];
            lock (_random)
            {
                _random.GetBytes(buffer);
            }
            return (int)(BitConverter.ToUInt32(buffer, 0) % 10);
        }

        /// <summary>
        /// Decomposes the text, with compatibility forms when compatNorm is true, and drops the
        /// separated combining marks. For example, "é" splits into "e" plus an accent, and only "e"
        /// is kept. With compatibility form, a ligature such as "ﬁ" also becomes "fi". Every other
        /// character goes through customFolding.
        /// </summary>
        private IEnumerable<char> RemoveDiacriticsEnum(String src, bool compatNorm, Func<char, char> customFolding)
        {
            foreach (var c in src.Normalize(compatNorm ? NormalizationForm.FormKD : NormalizationForm.FormD))
            {
                switch (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c))
                {
                    case System.Globalization.UnicodeCategory.NonSpacingMark:
                    case System.Globalization.UnicodeCategory.SpacingCombiningMark:
                    case System.Globalization.UnicodeCategory.EnclosingMark:
                        break;
                    default:
                        yield return customFolding(c);
                        break;
                }
            }
        }

        private IEnumerable<char> RemoveDiacriticsEnum(String src, bool compatNorm)
        {
            // Returns the folded string itself, which is an IEnumerable<char>.
            return RemoveDiacritics(src, compatNorm, c => c);
        }

        private String RemoveDiacritics(String src, bool compatNorm, Func<char, char> customFolding)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var c in RemoveDiacriticsEnum(src, compatNorm, customFolding))
                builder.Append(c);
            return builder.ToString();
        }

        private String RemoveDiacritics(String src, bool compatNorm)
        {
            return RemoveDiacritics(src, compatNorm, c => c);
        }

        private bool CanExecuteRegisterSelectedUsernamePasswordCommand(Object param)
        {
            return (_isOnePersonSelected || _isAnyoneSelected) && !ProgressVisible && UserNamePasswordViewMenuChecked;
        }


        /// <summary>
        /// Puts the people's names into the confirmation text. Five people or fewer are listed one
        /// per line after a blank line; more than five are summarised with a count. Trim removes
        /// the surrounding line breaks that the list would otherwise leave at the ends of the
        /// message.
        /// </summary>
        private string CreateMessageNames(string formatString, List<PersonEditorViewModel> tempPeople)
        {
            string name = string.Empty;

            if (tempPeople.Count <= 5)
            {
                name = Environment.NewLine + Environment.NewLine;
                foreach (var p in tempPeople)
                {
                    name += string.Format(Resources.FirstNameLastNameFormat, p.FirstName, p.LastName) + Environment.NewLine;
                }
            }
            else
            {
                name = String.Format(Resources.ForXPeople, tempPeople.Count);
            }

            return string.Format(formatString, name).Trim();
        }

        /// <summary>
        /// After confirmation, and on a background task, deactivates the active handset index on
        /// clones of the selected people and saves them. The banner stays until the transaction is
        /// reported back, or is cleared at once on error.
        /// </summary>
        private void ExecuteUnregisterSelectedHandsetIndexCommand(object param)
        {
            List<PersonEditorViewModel> tempPeople = GetSelectedPeople();
            if (tempPeople.Count > 0 && 
                View.ConfirmAction(CreateMessageNames(Resources.ConfirmUnregisterHandsetIndex, tempPeople)) == MessageBoxResult.Yes)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ProgressText = Resources.UnregisteringHandIndex;
                        ProgressSubText = Resources.GatheringData;
                        List<Person> peopleToSave = new List<Person>();
                        foreach (PersonEditorViewModel pevm in tempPeople)
                        {
                            Person p = (Person)pevm.Person.Clone();
                            // An index of 0 means remove: SetHandsetIndex deactivates the identity
                            // and never creates one.
                            SetHandsetIndex(p, 0);
                            peopleToSave.Add(p);
                        }
                        ProgressSubText = String.Format(Resources.UpdatingDatabase, peopleToSave.Count);
                        UpdatePersonReturn ret = _dataService.UpdatePeople(peopleToSave);
                        UpdatePersonTransactionNumber = ret.TransactionId;
                        if (ret.Errors != null && ret.Errors.Count > 0)
                        {
                            ShowErrors(ret, peopleToSave.Count);
                            ProgressText = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("PersonRegistrationViewModel - ExecuteUnregisterSelectedHandsetIndexCommand - exception : " + ex);
                    }
                });
            }
        }

        private bool CanExecuteUnregisterSelectedHandsetIndexCommand(Object param)
        {
            return (_isOnePersonSelected || _isAnyoneSelected) && !ProgressVisible && HandsetViewMenuChecked;
        }

        private void ExecuteUnregisterSelectedSmartcardCommand(object param)
        {
            List<PersonEditorViewModel> tempPeople = GetSelectedPeople();
            if (tempPeople.Count > 0 &&
                View.ConfirmAction(CreateMessageNames(Resources.ConfirmUnregisterSmartcard, tempPeople)) == MessageBoxResult.Yes)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ProgressText = Resources.UnregisteringSCIndex;
                        ProgressSubText = Resources.GatheringData;
                        List<Person> peopleToSave = new List<Person>();
                        foreach (PersonEditorViewModel pevm in tempPeople)
                        {
                            Person p = (Person)pevm.Person.Clone();
                            // A card id of 0 deactivates the active smart card identity, as for
                            // handset indexes.
                            SetSmartcardID(p, 0);
                            peopleToSave.Add(p); ;
                        }
                        ProgressSubText = String.Format(Resources.UpdatingDatabase, peopleToSave.Count);
                        UpdatePersonReturn ret = _dataService.UpdatePeople(peopleToSave);
                        UpdatePersonTransactionNumber = ret.TransactionId;
                        if (ret.Errors != null && ret.Errors.Count > 0)
                        {
                            ShowErrors(ret, peopleToSave.Count);
                            ProgressText = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("PersonRegistrationViewModel - ExecuteUnregisterSelectedSmartcardCommand - exception : " + ex);
                    }
                });
            }
        }

        private bool CanExecuteUnregisterSelectedSmartcardCommand(Object param)
        {
            return (_isOnePersonSelected || _isAnyoneSelected)  && !ProgressVisible && SmartCardViewMenuChecked;
        }

        private void ExecuteUnregisterSelectedUsernamePasswordCommand(object param)
        {
            List<PersonEditorViewModel> tempPeople = GetSelectedPeople();
            if (tempPeople.Count > 0 &&
                View.ConfirmAction(CreateMessageNames(Resources.ConfirmDeleteUsernamePassword, tempPeople)) == MessageBoxResult.Yes)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ProgressText = Resources.UnregisteringUserPass;
                        ProgressSubText = Resources.GatheringData;
                        List<Person> peopleToSave = new List<Person>();
                        foreach (PersonEditorViewModel pevm in tempPeople)
                        {
                            Person p = (Person)pevm.Person.Clone();
                            // Clearing the username first and then the password deactivates the
                            // identity: the second call sees both values empty.
                            SetUserName(p, string.Empty);
                            SetPassword(p, string.Empty);
                            peopleToSave.Add(p);
                        }
                        ProgressSubText = String.Format(Resources.UpdatingDatabase, peopleToSave.Count);
                        UpdatePersonReturn ret = _dataService.UpdatePeople(peopleToSave);
                        UpdatePersonTransactionNumber = ret.TransactionId;
                        if (ret.Errors != null && ret.Errors.Count > 0)
                        {
                            ShowErrors(ret, peopleToSave.Count);
                            ProgressText = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("PersonRegistrationViewModel - ExecuteUnregisterSelectedUsernamePasswordCommand - exception : " + ex);
                    }
                });
            }
        }

        private bool CanExecuteUnregisterSelectedUsernamePasswordCommand(Object param)
        {
            return (_isOnePersonSelected || _isAnyoneSelected) && !ProgressVisible && UserNamePasswordViewMenuChecked;
        }

        private void OnPersonBeingEditedChangedEvent(object param)
        {
            SaveEditPersonCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// OK on an "already issued" popup: issues the card to the edited person, releasing it from
        /// the current holder if there is one. The retry flag is then cleared, so that removing the
        /// card moves a bulk run on to the next person.
        /// </summary>
        private void ExecuteAcceptInfoMessageCommand(object param)
        {
            IssueCardToPerson();
            _smartCardBulkRegShouldRetryThisPerson = false;
            OnPropertyChanged("PersonViewModelBeingEdited");
        }

        private void ExecuteCancelInfoMessageCommand(object param)
        {
            //hide the replace user popup and return to the bulk registration session
            _personToBeDeregistered = null;
            MoveToNextBulkCardRegistrationPerson();
        }

        /// <summary>
        /// Closing ends any bulk run and closes every panel; see HideAllPopups.
        /// </summary>
        private void ExecuteCloseInfoMessageCommand(object param)
        {
            HideAllPopups();
        }

        private void ExecuteClearFilterCommand(object param)
        {
            Filter = string.Empty;
        }

        /// <summary>
        /// Fills the single shared popup and shows it. canAccept controls OK, canCancel controls
        /// Cancel and canClose controls Close. Callers pass the bulk running flag as canClose, so
        /// the Close button appears only during bulk runs.
        /// </summary>
        private void InformUserWithFeedback(string title, string message, string subMessage, bool canAccept, bool canCancel, bool canClose, SmartcardMessageInfo.MessageType type)
        {
            SmartcardMessageViewModel messageViewModel = (SmartcardMessageViewModel)SmartcardMessageBeingDisplayed;  
            if (messageViewModel != null)
            {
                messageViewModel.Title = title;
                messageViewModel.InfoMessage = message;
                messageViewModel.SubMessage = subMessage;
                messageViewModel.OKVisible = canAccept;
                messageViewModel.CloseVisible = canClose;
                messageViewModel.CancelVisible = canCancel;
                messageViewModel.Type = type;

                UserInfoMessage = true;
            }
        }

        /// <summary>
        /// Sets, changes or removes the active handset index. An index of 0 removes it by
        /// deactivating the identity; with no active identity, 0 does nothing, and any other value
        /// adds an active identity.
        /// </summary>
        private void SetHandsetIndex(Person p, int index)
        {
            HandsetIndexIdentity hi = (HandsetIndexIdentity)p.GetActiveIdentity(typeof(HandsetIndexIdentity));
            if (hi == null)
            {
                if (index != 0)
                {
                    p.Identities.Add(new HandsetIndexIdentity { HandsetIndex = index, IsActive = true });
                }
            }
            else
            {
                //if had an index, now setting to zero means we are removing it
                if (index == 0)
                {
                    hi.IsActive = false;
                }
                else
                {
                    hi.HandsetIndex = index;
                }
            }
        }

        /// <summary>
        /// Same rules as SetHandsetIndex, applied to the active smart card identity and its UID.
        /// </summary>
        private void SetSmartcardID(Person p, int cardId)
        {
            SmartcardIdentity idCard = (SmartcardIdentity)p.GetActiveIdentity(typeof(SmartcardIdentity));
            if (idCard == null)
            {
                if (cardId != 0)
                {
                    p.Identities.Add(new SmartcardIdentity { SmartcardUid = cardId, IsActive = true });
                }
            }
            else
            {
                //if had a card, now setting to zero means we are removing it
                if (cardId == 0)
                {
                    idCard.IsActive = false;
                }
                else
                {
                    idCard.SmartcardUid = cardId;
                }
            }
        }

        /// <summary>
        /// Mirror of SetUserName: with no active identity a new one is added even for an empty
        /// password. An existing identity is deactivated only when both the password and the
        /// username are empty.
        /// </summary>
        private void SetPassword(Person p, String password)
        {
            UsernamePasswordIdentity userPass = (UsernamePasswordIdentity)p.GetActiveIdentity(typeof(UsernamePasswordIdentity));
            if (userPass == null)
            {
                p.Identities.Add(new UsernamePasswordIdentity { Password = password, IsActive = true });
            }
            else
            {
                //don't remove the record if the user name is still valid...
                if (String.IsNullOrEmpty(password) && String.IsNullOrEmpty(userPass.Username))
                {
                    userPass.IsActive = false;
                }
                else
                {
                    userPass.Password = password;
                }
            }
        }

        /// <summary>
        /// Reloads the actions and all people from the service, rebuilding the cache and the grid
        /// rows under the cache lock. Deleted people are kept in the cache but get no row. The
        /// collection is cleared in place, so the current view and its sorter stay attached.
        /// </summary>
        private void SyncWithDataService()
        {
            _registrationActions = _dataService.GetRegistrationActions();
            EditAttributeSettingsCommand.RaiseCanExecuteChanged();
            SetEditAttributeSettingsMenuVisibility();

            lock (_persons)
            {
                _persons.Clear();
                _personViewModelCollection.Clear();
                foreach (var person in _dataService.GetPeople(false))
                {
                    _persons.Add(person);
                    if (!person.IsDeleted)
                    {
                        PersonEditorViewModel personEditorViewModel = _container.Resolve<PersonEditorViewModel>();
                        personEditorViewModel.Parent = this;
                        personEditorViewModel.Person = person;
                        _personViewModelCollection.Add(personEditorViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Reader events arrive on the reader's thread. Dispatcher.Invoke runs the handler on the
        /// UI thread and blocks the reader until it finishes, so each insert is handled in order.
        /// </summary>
        private void Instance_OnCardInsertDetected(object sender, SmartCardEventArgs e)
        {
            if (CanProcessSmartcard)
            {
                _uiThreadDispatcher.Invoke(new System.Action(() =>
                    {
                        OnCardInsertDetected(e);
                    }));
            }
        }

        private void Instance_OnCardInserted(object sender, SmartCardEventArgs e)
        {
            if (CanProcessSmartcard)
            {
                _uiThreadDispatcher.Invoke(new System.Action(() =>
                    {
                        OnCardInserted(e);
                    }));
            }
        }

        /// <summary>
        /// Removals are passed on even when card input is off, so that a card inserted during
        /// editing still ends its step when removed.
        /// </summary>
        private void Instance_OnCardRemoved(object sender, SmartCardEventArgs e)
        {
            _uiThreadDispatcher.Invoke(new System.Action(() =>
                {
                    OnCardRemoved(e);
                }));
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when either the first name or the last
        /// name is non-null and non-empty.
        /// </summary>
        private bool NameValid()
        {
            return PersonViewModelBeingEdited.FirstName != null && PersonViewModelBeingEdited.FirstName != string.Empty
                || PersonViewModelBeingEdited.LastName != null && PersonViewModelBeingEdited.LastName != string.Empty;
        }

        /// <summary>
        /// Looks for an undeleted person in the current, possibly filtered, view whose active smart
        /// card has this UID. When one is found, a clone of that person is stored in
        /// PersonToBeDeregistered. The result reports whether that property is set, which relies on
        /// OnCardInserted clearing it before the call.
        /// </summary>
        private bool HasSmartcardBeenIssued(UInt32 uid)
        {
            var existingCardUser = PersonViewModels.Cast<PersonEditorViewModel>().Where(p => !p.Person.IsDeleted && (SmartcardIdentity)p.Person.GetActiveIdentity(typeof(SmartcardIdentity)) != null &&
                    ((SmartcardIdentity)p.Person.GetActiveIdentity(typeof(SmartcardIdentity))).SmartcardUid == uid).FirstOrDefault();
            if (existingCardUser != null)
            {
                PersonToBeDeregistered = (Person)existingCardUser.Person.Clone();
            }

            return PersonToBeDeregistered != null;
        }

        /// <summary>
        /// Shows the File menu's attribute settings entry only when at least one registration
        /// action exists. Menu items are matched by any of their texts equal to the attribute
        /// settings resource.
        /// </summary>
        private void SetEditAttributeSettingsMenuVisibility()
        {
            bool vis = (_registrationActions != null && _registrationActions.Count != 0);

            foreach (MenuComponent c in MenuItems)
            {
                foreach (string s in c.Items)
                {
                    if (s == Resources.AttributeSettings)
                    {
                        c.IsVisible = vis;
                        break;
                    }
                }
            }
        }

    }

}
