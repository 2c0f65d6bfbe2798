/*
 * Models one participant as a serializable entity whose scalar setters raise change notifications
 * and push its change tracker toward Modified. Its navigation setters and collection handlers keep
 * both ends of each relationship in step, along with the tracker's recorded originals, additions
 * and removals. Static helpers fold one participant list into another by PersonId, copying names
 * and identities onto existing entries, and shorten a first and last name to a length limit.
 * Validation only reports anything after ActivateValidation has installed a validator.
 * Deserialization sets IsDeserializing so that setters skip relationship fixup, and switches
 * tracking on once it finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Talrelia.Data
{
    /// <summary>
    /// Person entity class.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(Identity))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(Picture))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(Response))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(AudioUsage))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(Message))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(ManualScore))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(Payment))]
    public class Person : EntityBase, System.ComponentModel.IDataErrorInfo, Talrelia.Data.IObjectWithChangeTracker, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These strings equal the property names passed to OnPropertyChanged, so a listener or
        /// validator can match a notification or an error to its field by the same text.
        /// </summary>
        public const string TitleColumnName = "Title";
        public const string FirstNameColumnName = "FirstName";
        public const string LastNameColumnName = "LastName";
        public const string SuffixColumnName = "Suffix";
        public const string ShortNameColumnName = "ShortName";
        public const string FullNameColumnName = "FullName";
        public const string DisplayNameColumnName = "DisplayName";

        /// <summary>
        /// CorrectFields cuts Title, FirstName, LastName and Suffix to their own limits, builds
        /// FullName with FullNameMaxLength and the other two derived names with DisplayNameMaxLength.
        /// </summary>
        public const int TitleMaxLength = 25;
        public const int FirstNameMaxLength = 30;
        public const int LastNameMaxLength = 30;
        public const int SuffixMaxLength = 20;
        public const int ShortNameMaxLength = 22;
        public const int FullNameMaxLength = 108;
        public const int DisplayNameMaxLength = 22;

        #region Primitive Properties
        
        #region IsLoggedOn Method

        /// <summary>
        /// Unlike the other scalars, this setter raises no PropertyChanged and never moves the
        /// change tracker to Modified, so toggling it alone leaves the tracked state as it was.
        /// </summary>
        [DataMember]
        public bool IsLoggedOn
        {
            get
            {
                return _isLoggedOn;
            }
            set
            {
                _isLoggedOn = value;
            }
        }
        private bool _isLoggedOn;

        #endregion

        #region Active Identities properties and Methods

        /// <summary>
        /// A new list is built on every read, so adding to or removing from the result does not
        /// change Identities, and each read filters the collection again.
        /// </summary>
        public List<Identity> ActiveIdentities 
        {
            get { return Identities.Where(i => i.IsActive).ToList(); }
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Joins first and last with a space. When that is longer than maxLen, it falls back to the
        /// initial plus the last name, to the last name alone if there is no first name, or to the
        /// first name alone if there is no last name, and then hard-cuts to maxLen. Example with
        /// maxLen 22: "Alexandra" and "Montgomery-Smithson" give 29 characters, so the result is "A
        /// Montgomery-Smithson" at 21. A negative maxLen makes the final Substring throw.
        /// </summary>
        public static string IntelligentlyTruncateName
            (string firstName, string lastName, int maxLen)
        {
            string s = string.Empty;
            string i = string.Empty;
            // Nulls become empty strings so the format and the length checks never see null; two
            // nulls yield an empty result.
            string first = firstName == null ? string.Empty : firstName;
            string last = lastName == null ? string.Empty : lastName;

            // Trim drops the joining space when either part is empty, so an empty first name and
            // "Lee" give "Lee" rather than " Lee".
            s = string.Format("{0} {1}", first, last).Trim();

            if (s.Length > maxLen)
            {
                if (!string.IsNullOrEmpty(first))
                    i = first.Substring(0, 1);
                // An empty initial means there is no first name, so only the last name is kept.
                // Example with maxLen 10: "Christopher" and no last name is 11 characters, the
                // initial is "C" but the last name is empty, so s stays "Christopher" and the
                // final cut makes it "Christophe".
                if (i == string.Empty)
                    s = last;
                else if (!string.IsNullOrEmpty(last))
                    s = string.Format("{0} {1}", i, last);
                else
                    s = first;
            }
            // The fallback can still be too long, for example an initial plus a 30-character last
            // name gives 32, so this final cut is what keeps the result within maxLen.
            s = s.Trim();
            if (s.Length > maxLen)
                s = s.Substring(0, maxLen);

            return s;
        }
        #endregion

        /// <summary>
        /// Processes people2 in order. If it holds two entries with the same PersonId, the first is
        /// appended to people1 and the second is then copied onto that same instance by SetValues.
        /// </summary>
        public static void Merge(List<Person> people1, List<Person> people2)
        {
            foreach (var personToAdd in people2)
            {
                Merge(people1, personToAdd);
            }
        }

        /// <summary>
        /// Matches on PersonId only. Every existing entry with that id is overwritten in place, and
        /// an unmatched person is appended as the same instance the caller passed in.
        /// </summary>
        public static void Merge(List<Person> people, Person person)
        {
            var foundPeople = people.FindAll((Person c) =>
                                             c.PersonId == person.PersonId);

            if (foundPeople.Count > 0)
            {
                foreach (var foundPerson in foundPeople)
                {
                    // The ids already match here, so the PersonId assignment inside SetValues
                    // changes nothing and its key guard cannot throw on this path.
                    foundPerson.SetValues(person);
                }
            }
            else
            {
                people.Add(person);
            }
        }

        /// <summary>
        /// Compares the runtime type exactly, so an identity whose type derives from t does not
        /// match. Returns null when no active identity of that type exists.
        /// </summary>
        public Identity GetActiveIdentity(Type t)
        {
            return Identities.Where(i => (i.GetType() == t) && i.IsActive).FirstOrDefault();
        }

        /// <summary>
        /// Copies the key, name fields, flags and identities. PictureId, ThumbnailId, Picture,
        /// Thumbnail and the other child collections keep their current values. Each scalar goes
        /// through its setter, so a changed value raises a notification and may mark this object
        /// Modified. If tracking is on and this object is not Added, a different PersonId makes the
        /// key setter throw.
        /// </summary>
        public void SetValues(Person person)
        {
            PersonId = person.PersonId;
            DisplayName = person.DisplayName;
            FirstName = person.FirstName;
            FullName = person.FullName;
            IsDeleted = person.IsDeleted;
            IsLoggedOn = person.IsLoggedOn;
            LastName = person.LastName;
            ShortName = person.ShortName;
            Suffix = person.Suffix;
            Title = person.Title;

            // Clearing runs FixupIdentities for the removed items. Each Add then passes the result
            // of ShallowClone through FixupIdentities, which sets that item's Person to this
            // object and subscribes its cascade handler to this object's tracker.
            Identities.Clear();
            foreach (var ident in person.Identities)
            {
                Identities.Add(ident.ShallowClone() as Identity);
            }

        }
        #endregion

        #region Attribute Methods

        /// <summary>
        /// Installs the validator once and keeps it on repeated calls. Validate(list) returns false
        /// until this has run.
        /// </summary>
        public void ActivateValidation()
        {
            if (this.EntityValidator == null)
            {
                this.EntityValidator = new PersonValidator(this);
            }
        }

        /// <summary>
        /// Null first and last names are replaced with empty strings first, so the derived names
        /// are never built from null.
        /// </summary>
        public void CorrectFields()
        {
            // Attempt to clean up and truncate fields if they are too long.

            if (FirstName == null)  FirstName = string.Empty;
            if (LastName == null)   LastName = string.Empty;

            // DisplayName and ShortName come from the same call with the same inputs and limit, so
            // they end up equal. For "Alexandra Montgomery-Smithson" each becomes "A
            // Montgomery-Smithson", while FullName keeps the whole name within its longer limit.
            // They are built before FirstName and LastName are cut below, so
            // they use the names at their full length.
            FullName    = IntelligentlyTruncateName(FirstName, LastName, FullNameMaxLength);
            DisplayName = IntelligentlyTruncateName(FirstName, LastName, DisplayNameMaxLength);
            ShortName   = IntelligentlyTruncateName(FirstName, LastName, DisplayNameMaxLength);

            Title   = TruncateStringField(Title, TitleMaxLength);
            FirstName = TruncateStringField(FirstName, FirstNameMaxLength);
            LastName  = TruncateStringField(LastName, LastNameMaxLength);
            Suffix  = TruncateStringField(Suffix, SuffixMaxLength);
        }

        /// <summary>
        /// Returns false without touching the error list when ActivateValidation has not run.
        /// Otherwise earlier errors are cleared so they do not linger, and each validator message
        /// is added under its column name. "Error" is then raised so IDataErrorInfo bindings read
        /// the summary again.
        /// </summary>
        public bool Validate(List<RegistrationAction> registrationActions)
        {
            if (this.EntityValidator == null) return false;

            this.ErrorList.Clear();

            var validationMessages = ((PersonValidator)this.EntityValidator).ValidateEntity(registrationActions);

            foreach (var validationMessage in validationMessages)
            {
                AddError(validationMessage.ColumnName, validationMessage.Message);
            }
            OnPropertyChanged("Error");

            return this.IsValid;
        }

        /// <summary>
        /// This overload always throws, so callers must use the overload that takes the
        /// registration actions.
        /// </summary>
        public bool Validate()
        {
            throw new Exception("You should call the other Person.Validate method.");
        }

        /// <summary>
        /// Only active identities are compared; inactive ones never affect the result. Different
        /// counts mean a change. Otherwise each of this object's active identities must have an
        /// IsSameAs match among p's, or the method reports a change.
        /// </summary>
        public bool HasIdentitiesChanged(Person p)
        {
            if (ActiveIdentities.Count != p.ActiveIdentities.Count)
                return true;

            foreach (Identity orig in ActiveIdentities)
            {

                Identity ident = p.ActiveIdentities.FirstOrDefault(c => c.IsSameAs(orig));

                if (ident == null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the action whose Name equals fieldName and returns the Value of the first response
        /// in _responses with that ActionId, or an empty string when none matches. If no action has
        /// that name, FirstOrDefault yields null and reading ActionId throws, and the catch turns
        /// that into an empty string. The field is read directly, so a Responses collection never
        /// accessed is still null and also ends in the catch.
        /// </summary>
        public string RegistrationResponse(List<RegistrationAction> registrationActions, string fieldName)
        {
            try
            {
                var actionId = registrationActions.FirstOrDefault(c => c.Name == fieldName).ActionId;

                foreach (var response in _responses)
                {
                    if (response.ActionId == actionId)
                        return response.Value;
                }

                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #endregion

        #region Complex Properties
    
        /// <summary>
        /// PersonId is the entity key. While tracking is on, it may change only in the Added state;
        /// otherwise the setter throws. Assigning the current value is a no-op and never throws.
        /// </summary>
        [DataMember]
        public int PersonId
        {
            get { return _personId; }
            set
            {
                if (_personId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
						if (ChangeTracker.State != ObjectState.Added)
                        {
							throw new InvalidOperationException("The property 'PersonId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
						}
                    }

                    _personId = value;
                    OnPropertyChanged("PersonId");
                }
            }
        }
        private int _personId;

        /// <summary>
        /// The name setters skip equal values, so reassigning the same string raises no
        /// notification and leaves the tracked state unchanged.
        /// </summary>
        [DataMember]
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(TitleColumnName);
                }
            }
        }
        private string _title;
        [DataMember]
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged(FirstNameColumnName);
                }
            }
        }
        private string _firstName;
        [DataMember]
        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged(LastNameColumnName);
                }
            }
        }
        private string _lastName;
        [DataMember]
        public string Suffix
        {
            get { return _suffix; }
            set
            {
                if (_suffix != value)
                {
                    _suffix = value;
                    OnPropertyChanged(SuffixColumnName);
                }
            }
        }
        private string _suffix;
        [DataMember]
        public string ShortName
        {
            get { return _shortName; }
            set
            {
                if (_shortName != value)
                {
                    _shortName = value;
                    OnPropertyChanged(ShortNameColumnName);
                }
            }
        }
        private string _shortName;
        [DataMember]
        public string FullName
        {
            get { return _fullName; }
            set
            {
                if (_fullName != value)
                {
                    _fullName = value;
                    OnPropertyChanged(FullNameColumnName);
                }
            }
        }
        private string _fullName;
        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged(DisplayNameColumnName);
                }
            }
        }
        private string _displayName;
        /// <summary>
        /// Records the old key before changing it. A loaded Picture whose PictureId differs from
        /// the new key is dropped, so the navigation property never points at a different picture
        /// than the key. When FixupPicture sets this key from Picture, the ids already match, so
        /// Picture is kept and the two setters do not call each other in a loop.
        /// </summary>
        [DataMember]
        public Nullable<int> PictureId
        {
            get { return _pictureId; }
            set
            {
                if (_pictureId != value)
                {
                    ChangeTracker.RecordOriginalValue("PictureId", _pictureId);
                    // While deserializing, the key and Picture are each restored as stored, so the
                    // key setter leaves Picture alone.
                    if (!IsDeserializing)
                    {
                        if (this.Picture != null && this.Picture.PictureId != value)
                        {
                            this.Picture = null;
                        }
                    }
                    _pictureId = value;
                    OnPropertyChanged("PictureId");
                }
            }
        }
        private Nullable<int> _pictureId;
        /// <summary>
        /// Works as PictureId does, but pairs ThumbnailId with Thumbnail. Thumbnail is also a
        /// Picture, so the check compares against its PictureId.
        /// </summary>
        [DataMember]
        public Nullable<int> ThumbnailId
        {
            get { return _thumbnailId; }
            set
            {
                if (_thumbnailId != value)
                {
                    ChangeTracker.RecordOriginalValue("ThumbnailId", _thumbnailId);
                    if (!IsDeserializing)
                    {
                        if (this.Thumbnail != null && this.Thumbnail.PictureId != value)
                        {
                            this.Thumbnail = null;
                        }
                    }
                    _thumbnailId = value;
                    OnPropertyChanged("ThumbnailId");
                }
            }
        }
        private Nullable<int> _thumbnailId;
        /// <summary>
        /// The setter goes through OnPropertyChanged, which marks the object Modified, not Deleted;
        /// this flag is separate from the tracker's Deleted state.
        /// </summary>
        [DataMember]
        public bool IsDeleted
        {
            get { return _isDeleted; }
            set
            {
                if (_isDeleted != value)
                {
                    _isDeleted = value;
                    OnPropertyChanged("IsDeleted");
                }
            }
        }
        private bool _isDeleted;
        
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Created on first read with FixupIdentities attached, so Identities is never null and
        /// every add or remove updates the identity's Person and the tracker's records.
        /// </summary>
        [DataMember]
        public TrackableCollection<Identity> Identities
        {
            get
            {
                if (_identities == null)
                {
                    _identities = new TrackableCollection<Identity>();
                    _identities.CollectionChanged += FixupIdentities;
                }
                return _identities;
            }
            // A whole collection can be replaced only while tracking is off, as during
            // deserialization before OnDeserializedMethod enables it. The fixup handler and each
            // identity's cascade handler move from the old collection to the new one, so a delete
            // of this person reaches only the current identities. Items in the new collection do
            // not pass through FixupIdentities, so their Person is not set here.
            set
            {
                if (!ReferenceEquals(_identities, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    if (_identities != null)
                    {
                        _identities.CollectionChanged -= FixupIdentities;
                        foreach (var item in _identities)
                        {
                            this.ChangeTracker.ObjectStateChanging -= item.HandleCascadeDelete;
                        }
                    }
                    _identities = value;
                    if (_identities != null)
                    {
                        _identities.CollectionChanged += FixupIdentities;
                        foreach (var item in _identities)
                        {
                            this.ChangeTracker.ObjectStateChanging += item.HandleCascadeDelete;
                        }
                    }
                    OnNavigationPropertyChanged("Identities");
                }
            }
        }
        private TrackableCollection<Identity> _identities;
    
        /// <summary>
        /// Setting Picture calls FixupPicture with the old value, which syncs PictureId and records
        /// the original. The navigation notification itself does not mark the object Modified, but
        /// the PictureId change made inside the fixup does.
        /// </summary>
        [DataMember]
        public Picture Picture
        {
            get { return _picture; }
            set
            {
                if (!ReferenceEquals(_picture, value))
                {
                    var previousValue = _picture;
                    _picture = value;
                    FixupPicture(previousValue);
                    OnNavigationPropertyChanged("Picture");
                }
            }
        }
        private Picture _picture;
    
        /// <summary>
        /// Works like Picture, with FixupThumbnail keeping ThumbnailId in step.
        /// </summary>
        [DataMember]
        public Picture Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                if (!ReferenceEquals(_thumbnail, value))
                {
                    var previousValue = _thumbnail;
                    _thumbnail = value;
                    FixupThumbnail(previousValue);
                    OnNavigationPropertyChanged("Thumbnail");
                }
            }
        }
        private Picture _thumbnail;
    
        /// <summary>
        /// Responses, AudioUsages, Messages, ManualScores and Payments follow the Identities
        /// pattern of lazy creation and guarded replacement, but with no cascade-delete
        /// subscriptions; only the fixup handler moves to a replacement collection.
        /// </summary>
        [DataMember]
        public TrackableCollection<Response> Responses
        {
            get
            {
                if (_responses == null)
                {
                    _responses = new TrackableCollection<Response>();
                    _responses.CollectionChanged += FixupResponses;
                }
                return _responses;
            }
            set
            {
                if (!ReferenceEquals(_responses, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    if (_responses != null)
                    {
                        _responses.CollectionChanged -= FixupResponses;
                    }
                    _responses = value;
                    if (_responses != null)
                    {
                        _responses.CollectionChanged += FixupResponses;
                    }
                    OnNavigationPropertyChanged("Responses");
                }
            }
        }
        private TrackableCollection<Response> _responses;
    
        [DataMember]
        public TrackableCollection<AudioUsage> AudioUsages
        {
            get
            {
                if (_audioUsages == null)
                {
                    _audioUsages = new TrackableCollection<AudioUsage>();
                    _audioUsages.CollectionChanged += FixupAudioUsages;
                }
                return _audioUsages;
            }
            set
            {
                if (!ReferenceEquals(_audioUsages, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    if (_audioUsages != null)
                    {
                        _audioUsages.CollectionChanged -= FixupAudioUsages;
                    }
                    _audioUsages = value;
                    if (_audioUsages != null)
                    {
                        _audioUsages.CollectionChanged += FixupAudioUsages;
                    }
                    OnNavigationPropertyChanged("AudioUsages");
                }
            }
        }
        private TrackableCollection<AudioUsage> _audioUsages;
    
        [DataMember]
        public TrackableCollection<Message> Messages
        {
            get
            {
                if (_messages == null)
                {
                    _messages = new TrackableCollection<Message>();
                    _messages.CollectionChanged += FixupMessages;
                }
                return _messages;
            }
            set
            {
                if (!ReferenceEquals(_messages, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    if (_messages != null)
                    {
                        _messages.CollectionChanged -= FixupMessages;
                    }
                    _messages = value;
                    if (_messages != null)
                    {
                        _messages.CollectionChanged += FixupMessages;
                    }
                    OnNavigationPropertyChanged("Messages");
                }
            }
        }
        private TrackableCollection<Message> _messages;
    
        [DataMember]
        public TrackableCollection<ManualScore> ManualScores
        {
            get
            {
                if (_manualScores == null)
                {
                    _manualScores = new TrackableCollection<ManualScore>();
                    _manualScores.CollectionChanged += FixupManualScores;
                }
                return _manualScores;
            }
            set
            {
                if (!ReferenceEquals(_manualScores, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    if (_manualScores != null)
                    {
                        _manualScores.CollectionChanged -= FixupManualScores;
                    }
                    _manualScores = value;
                    if (_manualScores != null)
                    {
                        _manualScores.CollectionChanged += FixupManualScores;
                    }
                    OnNavigationPropertyChanged("ManualScores");
                }
            }
        }
        private TrackableCollection<ManualScore> _manualScores;
    
        [DataMember]
        public TrackableCollection<Payment> Payments
        {
            get
            {
                if (_payments == null)
                {
                    _payments = new TrackableCollection<Payment>();
                    _payments.CollectionChanged += FixupPayments;
                }
                return _payments;
            }
            set
            {
                if (!ReferenceEquals(_payments, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    if (_payments != null)
                    {
                        _payments.CollectionChanged -= FixupPayments;
                    }
                    _payments = value;
                    if (_payments != null)
                    {
                        _payments.CollectionChanged += FixupPayments;
                    }
                    OnNavigationPropertyChanged("Payments");
                }
            }
        }
        private TrackableCollection<Payment> _payments;

        #endregion

        #region ChangeTracking
    
        /// <summary>
        /// Any scalar change moves an Unchanged or Modified object to Modified, whether or not
        /// tracking is enabled. Added and Deleted are left as they are, so a scalar edit never
        /// turns an added or deleted object into a modified one. The event is raised after the
        /// state change, so handlers see the new state.
        /// </summary>
        protected override void OnPropertyChanged(String propertyName)
        {
            if (ChangeTracker.State != ObjectState.Added && ChangeTracker.State != ObjectState.Deleted)
            {
                ChangeTracker.State = ObjectState.Modified;
            }
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        /// <summary>
        /// Navigation changes only notify; any state change comes from the key setters that the
        /// fixups call.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        /// <summary>
        /// Implemented explicitly, so listeners attach through the INotifyPropertyChanged interface
        /// rather than a public event on Person.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        /// <summary>
        /// Not serialized, so a deserialized copy starts with no listeners.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;
        
        /// <summary>
        /// Created on first read with this object's state-change handler attached. The setter moves
        /// that handler, so a tracker assigned from outside, for example by deserialization, still
        /// clears navigation properties on delete.
        /// </summary>
        [DataMember]
        public ObjectChangeTracker ChangeTracker
        {
            get
            {
                if (_changeTracker == null)
                {
                    _changeTracker = new ObjectChangeTracker();
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return _changeTracker;
            }
            set
            {
                if (_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging -= HandleObjectStateChanging;
                }
                _changeTracker = value;
                if (_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
            }
        }
        private ObjectChangeTracker _changeTracker;
    
        /// <summary>
        /// Only the move to Deleted matters here. Other state changes leave the relationships
        /// untouched.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
    
        // This entity type is the dependent end in at least one association that performs cascade deletes.
        // This event handler will process notifications that occur when the principal end is deleted.
        internal void HandleCascadeDelete(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                this.MarkAsDeleted();
            }
        }
    
        /// <summary>
        /// True only between OnDeserializingMethod and OnDeserializedMethod. The key setters and
        /// every fixup check it, so values restored by the serializer are not re-linked or recorded
        /// as edits.
        /// </summary>
        protected bool IsDeserializing { get; private set; }
    
        /// <summary>
        /// Runs before members are restored. DataMember properties are assigned through their
        /// setters, which is why the setters and fixups check this flag.
        /// </summary>
        [global::System.Runtime.Serialization.OnDeserializingAttribute()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }
    
        /// <summary>
        /// Runs after members are restored. Tracking is switched on here, so later edits are
        /// recorded, and from now on the collection setters refuse to replace a whole collection.
        /// </summary>
        [global::System.Runtime.Serialization.OnDeserializedAttribute()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }
        /// <summary>
        /// Clears all navigation properties. Used when object’ state changes to Deleted.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            Identities.Clear();
            // These go through the navigation setters, so a loaded Picture or Thumbnail set to
            // null also nulls PictureId or ThumbnailId through its fixup.
            this.Picture = null;
            Thumbnail = null;
            Responses.Clear();
            AudioUsages.Clear();
            Messages.Clear();
            ManualScores.Clear();
            Payments.Clear();
        }

		// This method is called by Picture in an effort to fix up this end of the relationship.
		// This event only gets raised when the property is set and not when an item is added or removed from a collection.
		private void FixupPicture(Picture previousValue, bool skipKeys = false)
		{
			// Skipped during deserialization, when PictureId and Picture are both restored
			// directly.
			if (IsDeserializing)
			{
				return;
			}
    		// The key follows the navigation property. With skipKeys, a null Picture leaves
    		// PictureId as it is; the setter uses the default, so clearing Picture also nulls
    		// PictureId.
    		if (this.Picture != null)
    		{
    		    PictureId = this.Picture.PictureId;
    		}
    		else if (!skipKeys)
    		{
    		    PictureId = null;
    		}
    
            // Setting Picture back to the value recorded as original drops that record, so the
            // relationship no longer counts as changed; any other change records the previous
            // value. A newly attached picture is put under tracking so its own edits are recorded
            // too.
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("Picture") 
                    && (this.Picture == ChangeTracker.OriginalValues["Picture"]))
                {
                    ChangeTracker.OriginalValues.Remove("Picture");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Picture", previousValue);
                }
                if (this.Picture != null && !this.Picture.ChangeTracker.ChangeTrackingEnabled)
                {
                    this.Picture.StartTracking();
                }
            }
		}
    
        // This method is called by Thumbnail in an effort to fix up this end of the relationship.
        // This event only gets raised when the property is set and not when an item is added or removed from a collection.
        private void FixupThumbnail(Picture previousValue, bool skipKeys = false)
        {
            if (IsDeserializing)
            {
                return;
            }
            if (Thumbnail != null)
            {
                ThumbnailId = Thumbnail.PictureId;
            }
            else if (!skipKeys)
            {
                ThumbnailId = null;
            }
            
            // Same bookkeeping as for Picture. Example: changing Thumbnail from A to B records A,
            // and changing it back to A removes that record.
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("Thumbnail") 
                    && (Thumbnail == ChangeTracker.OriginalValues["Thumbnail"]))
                {
                    ChangeTracker.OriginalValues.Remove("Thumbnail");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Thumbnail", previousValue);
                }
                if (Thumbnail != null && !Thumbnail.ChangeTracker.ChangeTrackingEnabled)
                {
                    Thumbnail.StartTracking();
                }
            }
        }
        
		// This method is called by the CollectionChanged event when an item is added to or removed from the Identities collection.
		private void FixupIdentities(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsDeserializing)
			{
				return;
			}
    
			// New identities are pointed at this person and, while tracking is on, put under
			// tracking and recorded as additions. Each one's cascade handler is subscribed whether
			// or not tracking is on, so deleting this person reaches every identity in the
			// collection.
			if (e.NewItems != null)
			{
				foreach (Identity item in e.NewItems)
				{
					item.Person = this;
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						if (!item.ChangeTracker.ChangeTrackingEnabled)
						{
							item.StartTracking();
						}
    
						ChangeTracker.RecordAdditionToCollectionProperties("Identities", item);
					}
                    ChangeTracker.ObjectStateChanging += item.HandleCascadeDelete;
				}
			}
    
			// A removed identity's Person is cleared only if it still points here, so an identity
			// already linked to another person keeps that link. Its cascade handler is
			// unsubscribed either way.
			if (e.OldItems != null)
			{
				foreach (Identity item in e.OldItems)
				{
					if (ReferenceEquals(item.Person, this))
					{
						item.Person = null;
					}
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						ChangeTracker.RecordRemovalFromCollectionProperties("Identities", item);
					}
                    ChangeTracker.ObjectStateChanging -= item.HandleCascadeDelete;
				}
			}
		}

		// This method is called by the CollectionChanged event when an item is added to or removed from the Responses collection.
		private void FixupResponses(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsDeserializing)
			{
				return;
			}
    
			// Same add and remove bookkeeping as FixupIdentities, recorded under "Responses", with
			// no cascade handler.
			if (e.NewItems != null)
			{
				foreach (Response item in e.NewItems)
				{
					item.Person = this;
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						if (!item.ChangeTracker.ChangeTrackingEnabled)
						{
							item.StartTracking();
						}
    
						ChangeTracker.RecordAdditionToCollectionProperties("Responses", item);
					}
				}
			}
    
			if (e.OldItems != null)
			{
				foreach (Response item in e.OldItems)
				{
					if (ReferenceEquals(item.Person, this))
					{
						item.Person = null;
					}
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						ChangeTracker.RecordRemovalFromCollectionProperties("Responses", item);
					}
				}
			}
		}

		// This method is called by the CollectionChanged event when an item is added to or removed from the AudioUsages collection.
		private void FixupAudioUsages(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsDeserializing)
			{
				return;
			}
    
			// Audio usages get the same back-reference and tracking treatment, recorded under
			// "AudioUsages".
			if (e.NewItems != null)
			{
				foreach (AudioUsage item in e.NewItems)
				{
					item.Person = this;
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						if (!item.ChangeTracker.ChangeTrackingEnabled)
						{
							item.StartTracking();
						}
    
						ChangeTracker.RecordAdditionToCollectionProperties("AudioUsages", item);
					}
				}
			}
    
			if (e.OldItems != null)
			{
				foreach (AudioUsage item in e.OldItems)
				{
					if (ReferenceEquals(item.Person, this))
					{
						item.Person = null;
					}
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						ChangeTracker.RecordRemovalFromCollectionProperties("AudioUsages", item);
					}
				}
			}
		}

		// This method is called by the CollectionChanged event when an item is added to or removed from the Messages collection.
		private void FixupMessages(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsDeserializing)
			{
				return;
			}
    
			// Messages are linked and recorded the same way under "Messages".
			if (e.NewItems != null)
			{
				foreach (Message item in e.NewItems)
				{
					item.Person = this;
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						if (!item.ChangeTracker.ChangeTrackingEnabled)
						{
							item.StartTracking();
						}
    
						ChangeTracker.RecordAdditionToCollectionProperties("Messages", item);
					}
				}
			}
    
			if (e.OldItems != null)
			{
				foreach (Message item in e.OldItems)
				{
					if (ReferenceEquals(item.Person, this))
					{
						item.Person = null;
					}
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						ChangeTracker.RecordRemovalFromCollectionProperties("Messages", item);
					}
				}
			}
		}

		// This method is called by the CollectionChanged event when an item is added to or removed from the ManualScores collection.
		private void FixupManualScores(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsDeserializing)
			{
				return;
			}
    
			// Manual scores are linked and recorded the same way under "ManualScores".
			if (e.NewItems != null)
			{
				foreach (ManualScore item in e.NewItems)
				{
					item.Person = this;
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						if (!item.ChangeTracker.ChangeTrackingEnabled)
						{
							item.StartTracking();
						}
    
						ChangeTracker.RecordAdditionToCollectionProperties("ManualScores", item);
					}
				}
			}
    
			if (e.OldItems != null)
			{
				foreach (ManualScore item in e.OldItems)
				{
					if (ReferenceEquals(item.Person, this))
					{
						item.Person = null;
					}
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						ChangeTracker.RecordRemovalFromCollectionProperties("ManualScores", item);
					}
				}
			}
		}

		// This method is called by the CollectionChanged event when an item is added to or removed from the Payments collection.
		private void FixupPayments(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsDeserializing)
			{
				return;
			}
    
			// Payments are linked and recorded the same way under "Payments"; tracking records are
			// made only while this object's tracking is on.
			if (e.NewItems != null)
			{
				foreach (Payment item in e.NewItems)
				{
					item.Person = this;
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						if (!item.ChangeTracker.ChangeTrackingEnabled)
						{
							item.StartTracking();
						}
    
						ChangeTracker.RecordAdditionToCollectionProperties("Payments", item);
					}
				}
			}
    
			if (e.OldItems != null)
			{
				foreach (Payment item in e.OldItems)
				{
					// Only a back-reference that still points here is cleared, so a payment
					// already linked to another person stays attached to it.
					if (ReferenceEquals(item.Person, this))
					{
						item.Person = null;
					}
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						ChangeTracker.RecordRemovalFromCollectionProperties("Payments", item);
					}
				}
			}
		}
        #endregion
    }
}
