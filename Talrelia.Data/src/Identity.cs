/*
 * Holds one participant identity record with its validity window, active flag and optional owning
 * person, and keeps both ends of every relationship consistent while it records changes for later
 * saving. Scalar setters go through OnPropertyChanged, which moves the shared ObjectChangeTracker
 * to Modified. Navigation setters and the collections' CollectionChanged handlers go through the
 * Fixup methods, which set the back-reference on the related entity, start tracking it and record
 * additions, removals and original values. When the tracker moves to Deleted, all links are
 * cleared and attached audio usages and attendances are marked deleted too. During deserialization
 * a flag turns every fixup into a no-op until the graph is complete, and then change tracking is
 * switched on.
 */
namespace Talrelia.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// IsReference = true makes the data contract serializer keep object identity, so the two-way
    /// links between an identity, its person and its child records serialize as references rather
    /// than endless copies. The KnownType list lets the serializer rebuild those concrete types
    /// wherever the declared type is Identity or a related entity.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable()]
    [KnownType(typeof(UsernamePasswordIdentity))]
    [KnownType(typeof(SmartcardIdentity))]
    [KnownType(typeof(HandsetIndexIdentity))]
    [KnownType(typeof(AudioUsage))]
    [KnownType(typeof(Attendance))]
    [KnownType(typeof(Person))]
    [KnownType(typeof(Message))]
    [KnownType(typeof(Payment))]
    [KnownType(typeof(Response))]
    public abstract class Identity : EntityBase, IDataErrorInfo, IObjectWithChangeTracker, INotifyPropertyChanged
    {
    
        #region Primitive Properties
    
        /// <summary>
        /// The base returns an empty string. A concrete identity type has to override this to
        /// expose a usable value.
        /// </summary>
        public virtual string IdentityValue
        {
            get { return string.Empty; }
        }
    
        /// <summary>
        /// Like IdentityValue, this returns an empty string unless a derived type overrides it.
        /// </summary>
        public virtual string IdentityAllData
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Fills in unset validity dates so that an unset start means "from now" and an unset end
        /// means "open ended". For example, a new object whose EffectiveFrom is still
        /// default(DateTime) gets the current local time. EffectiveTo is nullable, so a null value
        /// does not equal DateTime.MinValue and stays null; only an explicit MinValue is widened to
        /// MaxValue.
        /// </summary>
        public virtual void CorrectFields()
        {
            if (EffectiveFrom == DateTime.MinValue)
                EffectiveFrom = DateTime.Now;

            if (EffectiveTo == DateTime.MinValue)
                EffectiveTo = DateTime.MaxValue;
        }

        /// <summary>
        /// Copies only the scalar columns from another identity, not navigation properties or
        /// tracker state. A null argument throws NullReferenceException on the first line. Copying
        /// IdentityId comes first and throws InvalidOperationException when this object is tracked
        /// and not in the Added state and the ids differ, so no field is copied in that case.
        /// </summary>
        public virtual void SetValues(Identity identity)
        {
            this.IdentityId = identity.IdentityId;
            this.EffectiveFrom = identity.EffectiveFrom;
            this.EffectiveTo = identity.EffectiveTo;
            this.IsActive = identity.IsActive;
            this.PersonId = identity.PersonId;
        }

        /// <summary>
        /// The base returns false, so two identities never match unless the concrete type overrides
        /// this.
        /// </summary>
        public virtual bool IsSameAs(Identity other)
        {
            return false;
        }

        /// <summary>
        /// As with IsSameAs, the base treats nothing as a duplicate, and a derived type must
        /// override it to detect clashes.
        /// </summary>
        public virtual bool IsDuplicateIdentity(Identity other)
        {
            return false;
        }
        [DataMember]
        public int IdentityId
        {
            get { return _identityId; }
            set
            {
                // Setting the same id again is a no-op, so the key guard below only fires on a
                // real change.
                if (_identityId != value)
                {
                    // The key may change freely before tracking starts, or while the object is
                    // still Added because no stored row exists yet. Otherwise the change would
                    // break the link between this object and the row it stands for, so it is
                    // refused.
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'IdentityId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _identityId = value;
                    OnPropertyChanged("IdentityId");
                }
            }
        }
        private int _identityId;
    
        [DataMember]
        public Nullable<int> PersonId
        {
            get { return _personId; }
            set
            {
                if (_personId != value)
                {
                    // The previous key is handed to the tracker before it is overwritten, so the
                    // change can be persisted against the original value.
                    ChangeTracker.RecordOriginalValue("PersonId", _personId);
                    if (!IsDeserializing)
                    {
                        // A loaded Person whose key no longer matches is dropped so the reference
                        // and the key cannot disagree. Setting Person to null runs FixupPerson,
                        // which sets PersonId to null through this same setter before the outer
                        // call stores the new value. For example, moving from 5 to 7 while Person
                        // has PersonId 5 clears Person, briefly sets the key to null and then to
                        // 7, and raises PersonId change twice. The check is skipped while
                        // deserializing, because Person may not be filled in yet.
                        if (Person != null && Person.PersonId != value)
                        {
                            Person = null;
                        }
                    }
                    _personId = value;
                    OnPropertyChanged("PersonId");
                }
            }
        }
        private Nullable<int> _personId;
    
        [DataMember]
        public System.DateTime EffectiveFrom
        {
            get { return _effectiveFrom; }
            set
            {
                // Unlike PersonId, the date and flag setters record no original value; they only
                // raise the change, which marks the object Modified.
                if (_effectiveFrom != value)
                {
                    _effectiveFrom = value;
                    OnPropertyChanged("EffectiveFrom");
                }
            }
        }
        private System.DateTime _effectiveFrom;
    
        [DataMember]
        public Nullable<System.DateTime> EffectiveTo
        {
            get { return _effectiveTo; }
            set
            {
                if (_effectiveTo != value)
                {
                    _effectiveTo = value;
                    OnPropertyChanged("EffectiveTo");
                }
            }
        }
        private Nullable<System.DateTime> _effectiveTo;
    
        [DataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }
        private bool _isActive;

        #endregion

        #region Navigation Properties
    
        [DataMember]
        public TrackableCollection<AudioUsage> AudioUsages
        {
            get
            {
                // The collection is created on first read and hooked to FixupAudioUsages at once.
                // Code that adds through this getter therefore always gets back-reference and
                // tracking fixup.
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
                    // Replacing the whole collection is allowed only before tracking starts, for
                    // example while the serializer is filling the object. A swap after that would
                    // bypass the per-item addition and removal records.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    // Each item in the old collection listens to this identity's tracker for
                    // cascade delete, so those handlers are removed before the collection is
                    // swapped and added again for each item in the new one. Messages, Payments and
                    // Responses are not wired this way, so only audio usages and attendances
                    // follow this identity into the Deleted state.
                    if (_audioUsages != null)
                    {
                        _audioUsages.CollectionChanged -= FixupAudioUsages;
						foreach (var item in _audioUsages)
                        {
                            ChangeTracker.ObjectStateChanging -= item.HandleCascadeDelete;
                        }
                    }
                    _audioUsages = value;
                    if (_audioUsages != null)
                    {
                        _audioUsages.CollectionChanged += FixupAudioUsages;
						foreach (var item in _audioUsages)
                        {
                            ChangeTracker.ObjectStateChanging += item.HandleCascadeDelete;
                        }
                    }
                    OnNavigationPropertyChanged("AudioUsages");
                }
            }
        }
        private TrackableCollection<AudioUsage> _audioUsages;
    
        [DataMember]
        public TrackableCollection<Attendance> Attendances
        {
            get
            {
                if (_attendances == null)
                {
                    _attendances = new TrackableCollection<Attendance>();
                    _attendances.CollectionChanged += FixupAttendances;
                }
                return _attendances;
            }
            set
            {
                if (!ReferenceEquals(_attendances, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    if (_attendances != null)
                    {
                        _attendances.CollectionChanged -= FixupAttendances;
						foreach (var item in _attendances)
                        {
                            ChangeTracker.ObjectStateChanging -= item.HandleCascadeDelete;
                        }
                    }
                    _attendances = value;
                    if (_attendances != null)
                    {
                        _attendances.CollectionChanged += FixupAttendances;
						foreach (var item in _attendances)
                        {
                            ChangeTracker.ObjectStateChanging += item.HandleCascadeDelete;
                        }
                    }
                    OnNavigationPropertyChanged("Attendances");
                }
            }
        }
        private TrackableCollection<Attendance> _attendances;
    
        [DataMember]
        public Person Person
        {
            get { return _person; }
            set
            {
                // The assignment happens before FixupPerson so the fixup sees the new Person and
                // gets the old one as an argument, which it needs to detach this identity from the
                // previous owner.
                if (!ReferenceEquals(_person, value))
                {
                    var previousValue = _person;
                    _person = value;
                    FixupPerson(previousValue);
                    OnNavigationPropertyChanged("Person");
                }
            }
        }
        private Person _person;
    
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

        #endregion

        #region ChangeTracking
    
        protected override void OnPropertyChanged(String propertyName)
        {
            // Any scalar change moves an Unchanged object to Modified. Added and Deleted are kept,
            // because an Added object is inserted anyway and a Deleted one must stay deleted.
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
        /// Navigation changes only notify listeners. The tracker state is left alone, because the
        /// Fixup methods record relationship changes through the tracker separately.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    
        /// <summary>
        /// The event is implemented explicitly over a private field, so binding code reaches it
        /// through INotifyPropertyChanged while the field can be kept out of serialization.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }
        /// <summary>
        /// Marked NonSerialized so that subscribers such as UI bindings are not pulled into a
        /// binary-serialized graph.
        /// </summary>
        [field: NonSerialized]
        private event PropertyChangedEventHandler _propertyChanged;
    
        [DataMember]
        public ObjectChangeTracker ChangeTracker
        {
            get
            {
                // The tracker is created lazily. It is hooked to HandleObjectStateChanging the
                // moment it exists, so a move to Deleted always clears the navigation properties.
                if (_changeTracker == null)
                {
                    _changeTracker = new ObjectChangeTracker();
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return _changeTracker;
            }
            // The tracker is a data member, so on deserialization the serializer sets a new
            // instance here. The handler is moved from the old tracker to the new one so that
            // delete handling follows the live tracker.
            set
            {
                if(_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging -= HandleObjectStateChanging;
                }
                _changeTracker = value;
                if(_changeTracker != null)
                {
                    _changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
            }
        }
        private ObjectChangeTracker _changeTracker;

        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
    
        /// <summary>
        /// Attached to another entity's ObjectStateChanging event. When that entity moves to
        /// Deleted, this identity marks itself deleted as well. This file attaches the same-named
        /// handlers of its audio usages and attendances to its own tracker in the same way.
        /// </summary>
        internal void HandleCascadeDelete(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                this.MarkAsDeleted();
            }
        }
        /// <summary>
        /// True between the OnDeserializing and OnDeserialized callbacks. The fixup code checks it
        /// so that the serializer filling fields and collections does not fire back-reference
        /// updates or tracking records against a half-built graph.
        /// </summary>
        protected bool IsDeserializing { get; private set; }
        
        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }
        
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Tracking starts only after the whole object is read, so values set by the serializer
            // are not recorded as user changes.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }
    
        /// <summary>
        /// Runs when this object moves to Deleted, so no live entity keeps pointing at a deleted
        /// identity. Each Clear goes through the collection's fixup handler, and setting Person to
        /// null goes through FixupPerson, which removes this identity from the person's Identities
        /// and clears PersonId.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            AudioUsages.Clear();
            Attendances.Clear();
            Person = null;
            Messages.Clear();
            Payments.Clear();
            Responses.Clear();
        }

        #endregion
    
        #region Association Fixup
    
        /// <summary>
        /// Keeps Person, PersonId and the person's Identities collection in step after Person
        /// changes. skipKeys lets a caller detach the reference while keeping PersonId, but within
        /// this class it is always false.
        /// </summary>
        private void FixupPerson(Person previousValue, bool skipKeys=false)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            // The Contains check keeps the remove from running again when the old person's own
            // collection fixup started this change.
            if (previousValue != null && previousValue.Identities.Contains(this))
            {
                previousValue.Identities.Remove(this);
            }
    
            if (Person != null)
            {
                // The Contains check stops a duplicate entry and ends the loop when the person's
                // collection handler has already added this identity and then set Person here.
                if (!Person.Identities.Contains(this))
                {
                    Person.Identities.Add(this);
                }
                // The foreign key is copied from the new owner, so PersonId always follows a
                // non-null Person.
                PersonId = Person.PersonId;
            }
            else if (!skipKeys)
            {
                PersonId = null;
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // When the stored original equals the new Person, the change has been undone, so
                // the record is dropped. For example, moving from person A to B records A, and
                // moving back to A finds A stored and removes the entry. Otherwise the previous
                // person is recorded.
                if (ChangeTracker.OriginalValues.ContainsKey("Person") && ChangeTracker.OriginalValues["Person"] == Person)
                {
                    ChangeTracker.OriginalValues.Remove("Person");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Person", previousValue);
                }
                // A newly attached person that is not yet tracked starts tracking, so the related
                // graph saves as one.
                if (Person != null && !Person.ChangeTracker.ChangeTrackingEnabled)
                {
                    Person.StartTracking();
                }
            }
        }
    
        private void FixupAudioUsages(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                // Each added audio usage gets this identity as its owner. When this identity is
                // tracked, the item starts tracking too and the addition is recorded under the
                // collection's name. The cascade-delete handler is attached whether or not
                // tracking is on.
                foreach (AudioUsage item in e.NewItems)
                {
                    item.Identity = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("AudioUsages", item);
                    }
                    ChangeTracker.ObjectStateChanging += item.HandleCascadeDelete;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (AudioUsage item in e.OldItems)
                {
                    // The back-reference is cleared only if it still points here. An item that has
                    // already been given a different identity was moved there, and clearing it
                    // would cut that new link.
                    if (ReferenceEquals(item.Identity, this))
                    {
                        item.Identity = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("AudioUsages", item);
                    }
                    ChangeTracker.ObjectStateChanging -= item.HandleCascadeDelete;
                }
            }
        }
    
        private void FixupAttendances(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                // Same steps as for audio usages: set the back-reference, start tracking the item
                // when this identity is tracked, record the addition, and attach cascade delete.
                foreach (Attendance item in e.NewItems)
                {
                    item.Identity = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("Attendances", item);
                    }
                    ChangeTracker.ObjectStateChanging += item.HandleCascadeDelete;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Attendance item in e.OldItems)
                {
                    // The reference check keeps an attendance that has moved to another identity
                    // linked there, while the removal is still recorded and its cascade handler
                    // detached.
                    if (ReferenceEquals(item.Identity, this))
                    {
                        item.Identity = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Attendances", item);
                    }
                    ChangeTracker.ObjectStateChanging -= item.HandleCascadeDelete;
                }
            }
        }
    
        private void FixupMessages(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                // Messages get the back-reference and tracking records but no cascade-delete
                // handler. Deleting this identity therefore clears their Identity link through
                // ClearNavigationProperties rather than marking them deleted.
                foreach (Message item in e.NewItems)
                {
                    item.Identity = this;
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
                    // Only a message still pointing at this identity is detached. The removal is
                    // recorded only while tracking is on.
                    if (ReferenceEquals(item.Identity, this))
                    {
                        item.Identity = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Messages", item);
                    }
                }
            }
        }
    
        private void FixupPayments(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                // Payments follow the same pattern as messages: back-reference and tracking
                // records, and no cascade delete.
                foreach (Payment item in e.NewItems)
                {
                    item.Identity = this;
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
                    // A payment that was already moved to another identity keeps that link, and
                    // only the removal from this collection is recorded.
                    if (ReferenceEquals(item.Identity, this))
                    {
                        item.Identity = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Payments", item);
                    }
                }
            }
        }
    
        private void FixupResponses(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                // Responses are also linked without cascade delete. When tracking is on, a newly
                // added untracked response starts tracking before its addition is recorded.
                foreach (Response item in e.NewItems)
                {
                    item.Identity = this;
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
                    // The reference check keeps the removal from breaking a response that has been
                    // moved to another identity.
                    if (ReferenceEquals(item.Identity, this))
                    {
                        item.Identity = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Responses", item);
                    }
                }
            }
        }
        #endregion
    }
}
