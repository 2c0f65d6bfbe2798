/*
 * Self-tracking entities of the model that the files beside this one link to. They follow the
 * pattern of Talrelia.edmx.cs: scalar setters report to the change tracker, reference setters and
 * collection handlers keep both ends of a link in step, and deserialization switches tracking on.
 */
namespace Talrelia.Data
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    #region Classes

    /// <summary>
    /// A meeting session; its polls and messages point back at it through SessionId.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Poll))]
    [KnownType(typeof(Message))]
    public class Session : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// SessionId is the session's key. Once the tracker is enabled and the entity is not in the
        /// Added state, changing it to a different value throws. Assigning the value it already
        /// holds does nothing, because of the equality check below. For example, a session that
        /// arrived through deserialization has tracking switched on and a state other than Added
        /// unless it was marked so. Setting its SessionId from 4 to 5 therefore throws.
        /// </summary>
        [DataMember()]
        public int SessionId
        {
            get { return _sessionId; }
            set
            {
                if (_sessionId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'SessionId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _sessionId = value;
                    // Reporting the change lets OnPropertyChanged move the tracker to Modified and
                    // notify any PropertyChanged subscribers with the name "SessionId".
                    OnPropertyChanged("SessionId");
                }
            }
        }
        private int _sessionId;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Polls is created on first read with FixupPolls attached. Callers never see null, and
        /// every Add, Remove or Clear on the collection passes through the fixup handler.
        /// </summary>
        [DataMember()]
        public TrackableCollection<Poll> Polls
        {
            get
            {
                if (_polls == null)
                {
                    _polls = new TrackableCollection<Poll>();
                    _polls.CollectionChanged += FixupPolls;
                }
                return _polls;
            }
            set
            {
                // A new collection can be swapped in only while tracking is off, such as while the
                // serializer fills this member. With tracking on, the throw keeps every recorded
                // addition and removal tied to the one collection instance the tracker already
                // knows.
                if (!ReferenceEquals(_polls, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_polls != null)
                    {
                        // The fixup handler moves with the instance. Detaching it from the old
                        // collection stops later edits there from touching this session, and
                        // attaching it to the new one keeps the links repaired. A null value is
                        // stored as it is, and the next read of Polls creates a fresh empty
                        // collection.
                        _polls.CollectionChanged -= FixupPolls;
                    }
                    _polls = value;
                    if (_polls != null)
                    {
                        _polls.CollectionChanged += FixupPolls;
                    }
                    // Swapping the collection only notifies listeners. The session is not marked
                    // Modified, because link changes are recorded through the tracker's collection
                    // records rather than through the entity state.
                    OnNavigationPropertyChanged("Polls");
                }
            }
        }
        private TrackableCollection<Poll> _polls;

        /// <summary>
        /// Messages follows the same lazy-create rule as Polls. FixupMessages keeps each message's
        /// Session reference in step with membership here.
        /// </summary>
        [DataMember()]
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
                    // The same rule as for Polls applies: replacing the Messages instance is
                    // refused once tracking is on, so recorded message additions stay tied to one
                    // collection.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_messages != null)
                    {
                        // Unhooking FixupMessages from the outgoing collection means messages
                        // later added to it no longer get their Session set to this object.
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

        #endregion

        #region ChangeTracking

        /// <summary>
        /// A scalar change marks the entity Modified unless it is Added or Deleted. Those two
        /// states already tell the persistence side to insert or delete the row, and overwriting
        /// them with Modified would lose that. Listeners are then told which property changed.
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
        /// Navigation changes raise PropertyChanged without touching the tracker state. The link
        /// itself is recorded by the fixup methods through OriginalValues or the collection
        /// records.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The interface event is implemented explicitly over a private event field. Subscribers
        /// can attach only through INotifyPropertyChanged, and the field can be kept out of
        /// serialization.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        /// <summary>
        /// Marking the backing field NonSerialized keeps subscribers out of a binary serialization
        /// of the entity. After such a round trip the event starts with no handlers.
        /// </summary>
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// The tracker is a data member, so its state and recorded original values travel with the
        /// session. When none has been set, one is created lazily and HandleObjectStateChanging is
        /// attached before it is returned.
        /// </summary>
        [DataMember()]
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
                // DataContractSerializer assigns data members through their setters, so this
                // setter is how a deserialized tracker gets HandleObjectStateChanging attached.
                // Unhooking the old tracker stops a discarded one from clearing this session's
                // links when its state changes. A null value leaves no handler, and the getter
                // builds a new tracker on the next read.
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

        /// <summary>
        /// When the tracker is about to enter Deleted, the session empties Polls and Messages. The
        /// collection fixups then clear each removed item's Session reference where it still points
        /// here and record each removal.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        /// <summary>
        /// The serializer calls this before it sets any member. Fixup handlers check
        /// IsDeserializing and return at once while it is true, because the serializer restores
        /// both ends of each link itself and repairing them midway would disturb the graph.
        /// </summary>
        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            // Tracking is enabled only after IsDeserializing is cleared. Any change made by later
            // code is therefore both fixed up and recorded, while nothing done by the serializer
            // is recorded as a change.
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        /// <summary>
        /// The flag is true only between the OnDeserializing and OnDeserialized callbacks. A
        /// session built with new keeps it false for its whole life.
        /// </summary>
        protected bool IsDeserializing { get; private set; }

        #endregion

        /// <summary>
        /// Clearing goes through the property getters rather than the fields. This way the fixup
        /// handlers see the removed items, and a collection that was never read is simply created
        /// empty and cleared.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            Polls.Clear();
            Messages.Clear();
        }

        #region Association Fixup

        /// <summary>
        /// This runs on every change to Polls. It does nothing during deserialization, so the graph
        /// the serializer built is left exactly as it arrived.
        /// </summary>
        private void FixupPolls(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (e.NewItems != null)
            {
                foreach (Poll item in e.NewItems)
                {
                    // Pointing the added poll back at this session keeps both ends of the link in
                    // step. The poll's own Session setter is what updates its side.
                    item.Session = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // A poll added to a tracked session starts tracking too, so its own later
                        // edits are recorded. The addition is then recorded against the "Polls"
                        // key. While this session is untracked, neither step happens and only the
                        // back-reference is set.
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("Polls", item);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (Poll item in e.OldItems)
                {
                    // The back-reference is cleared only if it still points here. If a poll has
                    // already been given another session, leaving it alone keeps that newer link
                    // intact.
                    if (ReferenceEquals(item.Session, this))
                    {
                        item.Session = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // Removals are recorded only while tracking is on. Before that, removing a
                        // poll changes the object graph but leaves no trace in the tracker.
                        ChangeTracker.RecordRemovalFromCollectionProperties("Polls", item);
                    }
                }
            }
        }

        /// <summary>
        /// FixupMessages mirrors FixupPolls for the Messages collection. It sets or clears each
        /// message's Session and records the change under the "Messages" key.
        /// </summary>
        private void FixupMessages(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (e.NewItems != null)
            {
                foreach (Message item in e.NewItems)
                {
                    // Setting Session on the message is what links it from the message's side.
                    // Adding the same message a second time sets the same reference again.
                    item.Session = this;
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
                    // A message that already belongs to a different session keeps that session.
                    // Only a message still pointing here loses its Session.
                    if (ReferenceEquals(item.Session, this))
                    {
                        item.Session = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Messages", item);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A vote run by a voting service, holding the question asked and the polls it opened.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Question))]
    [KnownType(typeof(Poll))]
    public class VoteAction : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// ActionId is the vote action's key. After tracking starts, changing it throws unless the
        /// action is in the Added state. For example, a new VoteAction marked Added can still be
        /// given its key, but one that was loaded and deserialized cannot.
        /// </summary>
        [DataMember()]
        public int ActionId
        {
            get { return _actionId; }
            set
            {
                if (_actionId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'ActionId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _actionId = value;
                    OnPropertyChanged("ActionId");
                }
            }
        }
        private int _actionId;

        /// <summary>
        /// Name, Description and ApplicationId compare with string equality before storing.
        /// Assigning an equal string raises nothing and does not mark the action Modified.
        /// </summary>
        [DataMember()]
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private string _name;

        [DataMember()]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        private string _description;

        [DataMember()]
        public string ApplicationId
        {
            get { return _applicationId; }
            set
            {
                if (_applicationId != value)
                {
                    _applicationId = value;
                    OnPropertyChanged("ApplicationId");
                }
            }
        }
        private string _applicationId;

        /// <summary>
        /// IsStarted is a plain flag. Flipping it marks a loaded action Modified through
        /// OnPropertyChanged, like any other scalar.
        /// </summary>
        [DataMember()]
        public bool IsStarted
        {
            get { return _isStarted; }
            set
            {
                if (_isStarted != value)
                {
                    _isStarted = value;
                    OnPropertyChanged("IsStarted");
                }
            }
        }
        private bool _isStarted;

        /// <summary>
        /// AgendaId is nullable, and lifted comparison treats null and null as equal. Clearing an
        /// AgendaId that is already empty therefore raises nothing.
        /// </summary>
        [DataMember()]
        public Nullable<int> AgendaId
        {
            get { return _agendaId; }
            set
            {
                if (_agendaId != value)
                {
                    _agendaId = value;
                    OnPropertyChanged("AgendaId");
                }
            }
        }
        private Nullable<int> _agendaId;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Question is a one-way reference. FixupQuestion records the change with the tracker but
        /// adds this action to no collection on the question.
        /// </summary>
        [DataMember()]
        public Question Question
        {
            get { return _question; }
            set
            {
                if (!ReferenceEquals(_question, value))
                {
                    // The previous value is captured before the field changes, so the fixup can
                    // hand it to the tracker as the original.
                    var previousValue = _question;
                    _question = value;
                    FixupQuestion(previousValue);
                    OnNavigationPropertyChanged("Question");
                }
            }
        }
        private Question _question;

        /// <summary>
        /// Polls is this action's end of the poll link. FixupPolls sets each added poll's
        /// VoteAction to this object and clears it again on removal.
        /// </summary>
        [DataMember()]
        public TrackableCollection<Poll> Polls
        {
            get
            {
                if (_polls == null)
                {
                    _polls = new TrackableCollection<Poll>();
                    _polls.CollectionChanged += FixupPolls;
                }
                return _polls;
            }
            set
            {
                if (!ReferenceEquals(_polls, value))
                {
                    // As with every collection here, replacing the instance while tracking is on
                    // throws. Edits go through Add and Remove on the existing collection instead.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_polls != null)
                    {
                        _polls.CollectionChanged -= FixupPolls;
                    }
                    _polls = value;
                    if (_polls != null)
                    {
                        _polls.CollectionChanged += FixupPolls;
                    }
                    OnNavigationPropertyChanged("Polls");
                }
            }
        }
        private TrackableCollection<Poll> _polls;

        #endregion

        #region ChangeTracking

        /// <summary>
        /// This follows the same rule as the other entities: only Unchanged or Modified actions
        /// become Modified. Added and Deleted actions keep their state when a scalar changes.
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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// The tracker and its recorded values are serialized with the action. The lazy getter and
        /// the setter both keep HandleObjectStateChanging attached to whichever tracker is current.
        /// </summary>
        [DataMember()]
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

        /// <summary>
        /// Entering Deleted clears Question and empties Polls. Each poll removed this way has its
        /// VoteAction cleared if it still points here.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        /// <summary>
        /// Setting Question to null runs FixupQuestion. With tracking on, the old question is
        /// therefore recorded as the original value before the link is dropped.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            Question = null;
            Polls.Clear();
        }

        #region Association Fixup

        /// <summary>
        /// Only the tracker is touched here, since there is no inverse collection on Question to
        /// keep in step. During deserialization nothing is recorded at all.
        /// </summary>
        private void FixupQuestion(Question previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // If the new value equals the recorded original, the change has been undone, so
                // the entry is removed rather than kept. For example, with question Q1 loaded,
                // setting Q2 records Q1. Setting Q1 again finds OriginalValues["Question"] equal
                // to Question and removes the entry.
                if (ChangeTracker.OriginalValues.ContainsKey("Question")
                    && ChangeTracker.OriginalValues["Question"] == Question)
                {
                    ChangeTracker.OriginalValues.Remove("Question");
                }
                else
                {
                    // Otherwise the previous reference, which may be null, goes to
                    // RecordOriginalValue under the "Question" key.
                    ChangeTracker.RecordOriginalValue("Question", previousValue);
                }
                // A newly linked question that is not yet tracked starts tracking, so edits to it
                // are recorded alongside this action's.
                if (Question != null && !Question.ChangeTracker.ChangeTrackingEnabled)
                {
                    Question.StartTracking();
                }
            }
        }

        /// <summary>
        /// This keeps each poll's VoteAction in step with membership in this collection. It is
        /// skipped during deserialization.
        /// </summary>
        private void FixupPolls(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (e.NewItems != null)
            {
                foreach (Poll item in e.NewItems)
                {
                    // Assigning VoteAction gives the poll its side of the link. Tracking on the
                    // poll is started only when this action is itself tracked.
                    item.VoteAction = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("Polls", item);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (Poll item in e.OldItems)
                {
                    // A poll that has since been moved to another vote action keeps that action.
                    // Only a poll still pointing here has VoteAction set to null.
                    if (ReferenceEquals(item.VoteAction, this))
                    {
                        item.VoteAction = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Polls", item);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// One keypad answer in a poll, with the device, person and identity that gave it.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Poll))]
    [KnownType(typeof(Identity))]
    public class VoteResponse : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// ActionId and SessionId are plain integers on a response. No navigation property is kept
        /// in step with them, and neither is a key guarded by the tracker.
        /// </summary>
        [DataMember()]
        public int ActionId
        {
            get { return _actionId; }
            set
            {
                if (_actionId != value)
                {
                    _actionId = value;
                    OnPropertyChanged("ActionId");
                }
            }
        }
        private int _actionId;

        [DataMember()]
        public int SessionId
        {
            get { return _sessionId; }
            set
            {
                if (_sessionId != value)
                {
                    _sessionId = value;
                    OnPropertyChanged("SessionId");
                }
            }
        }
        private int _sessionId;

        /// <summary>
        /// PollId is a foreign key that the setter and FixupPoll keep in agreement with the Poll
        /// reference.
        /// </summary>
        [DataMember()]
        public int PollId
        {
            get { return _pollId; }
            set
            {
                if (_pollId != value)
                {
                    // The old value goes to the tracker before anything changes, so the original
                    // key is known even if Poll is then cleared.
                    ChangeTracker.RecordOriginalValue("PollId", _pollId);
                    // Outside deserialization, a loaded Poll with a different id is dropped,
                    // because the reference and the key would otherwise disagree. For example,
                    // with Poll.PollId 7, setting PollId to 9 sets Poll to null. That removes this
                    // response from poll 7's VoteResponses, and then the field becomes 9. During
                    // deserialization the check is skipped, since Poll may not be set yet.
                    if (!IsDeserializing)
                    {
                        if (Poll != null && Poll.PollId != value)
                        {
                            Poll = null;
                        }
                    }
                    _pollId = value;
                    OnPropertyChanged("PollId");
                }
            }
        }
        private int _pollId;

        /// <summary>
        /// Value holds the answer as text. String equality decides whether a new assignment counts
        /// as a change.
        /// </summary>
        [DataMember()]
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }
        private string _value;

        [DataMember()]
        public DateTime TimeCreated
        {
            get { return _timeCreated; }
            set
            {
                if (_timeCreated != value)
                {
                    _timeCreated = value;
                    OnPropertyChanged("TimeCreated");
                }
            }
        }
        private DateTime _timeCreated;

        [DataMember()]
        public string DeviceId
        {
            get { return _deviceId; }
            set
            {
                if (_deviceId != value)
                {
                    _deviceId = value;
                    OnPropertyChanged("DeviceId");
                }
            }
        }
        private string _deviceId;

        [DataMember()]
        public Nullable<int> PersonId
        {
            get { return _personId; }
            set
            {
                if (_personId != value)
                {
                    _personId = value;
                    OnPropertyChanged("PersonId");
                }
            }
        }
        private Nullable<int> _personId;

        /// <summary>
        /// IdentityId is nullable and kept in step with Identity. Clearing a mismatched Identity
        /// runs FixupIdentity, which sets IdentityId to null and so re-enters this setter before
        /// the outer call stores the new value. For example, with Identity.IdentityId 3, setting
        /// IdentityId to 5 first stores null through the inner call, raising one change, and then
        /// stores 5.
        /// </summary>
        [DataMember()]
        public Nullable<int> IdentityId
        {
            get { return _identityId; }
            set
            {
                if (_identityId != value)
                {
                    ChangeTracker.RecordOriginalValue("IdentityId", _identityId);
                    if (!IsDeserializing)
                    {
                        if (Identity != null && Identity.IdentityId != value)
                        {
                            Identity = null;
                        }
                    }
                    _identityId = value;
                    OnPropertyChanged("IdentityId");
                }
            }
        }
        private Nullable<int> _identityId;

        /// <summary>
        /// ResponseDelay is nullable. A response created without one stays null, and null compared
        /// with null raises nothing.
        /// </summary>
        [DataMember()]
        public Nullable<int> ResponseDelay
        {
            get { return _responseDelay; }
            set
            {
                if (_responseDelay != value)
                {
                    _responseDelay = value;
                    OnPropertyChanged("ResponseDelay");
                }
            }
        }
        private Nullable<int> _responseDelay;

        [DataMember()]
        public bool IsValidResponse
        {
            get { return _isValidResponse; }
            set
            {
                if (_isValidResponse != value)
                {
                    _isValidResponse = value;
                    OnPropertyChanged("IsValidResponse");
                }
            }
        }
        private bool _isValidResponse;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Poll is the reference end of the poll link. FixupPoll keeps Poll.VoteResponses and
        /// PollId in step with it.
        /// </summary>
        [DataMember()]
        public Poll Poll
        {
            get { return _poll; }
            set
            {
                if (!ReferenceEquals(_poll, value))
                {
                    var previousValue = _poll;
                    _poll = value;
                    FixupPoll(previousValue);
                    OnNavigationPropertyChanged("Poll");
                }
            }
        }
        private Poll _poll;

        /// <summary>
        /// Identity is linked one way. FixupIdentity keeps IdentityId in step but adds this
        /// response to no collection on the identity.
        /// </summary>
        [DataMember()]
        public Identity Identity
        {
            get { return _identity; }
            set
            {
                if (!ReferenceEquals(_identity, value))
                {
                    var previousValue = _identity;
                    _identity = value;
                    FixupIdentity(previousValue);
                    OnNavigationPropertyChanged("Identity");
                }
            }
        }
        private Identity _identity;

        #endregion

        #region ChangeTracking

        /// <summary>
        /// No check on ChangeTrackingEnabled happens here. The state assignment is made whenever
        /// the state is neither Added nor Deleted, and how the tracker treats it is up to
        /// ObjectChangeTracker.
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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted sets Poll and Identity to null. That removes the response from the
        /// poll's VoteResponses and sets IdentityId to null.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            // Poll is cleared before Identity. Each assignment runs its own fixup, so the two
            // links are released one after the other.
            Poll = null;
            Identity = null;
        }

        #region Association Fixup

        /// <summary>
        /// This is skipped during deserialization. Otherwise it moves the response out of the old
        /// poll's VoteResponses and into the new one's, then copies the poll's key into PollId.
        /// </summary>
        private void FixupPoll(Poll previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // The Contains checks keep the response from being removed from a poll that does not
            // hold it, or added twice to one that already does.
            if (previousValue != null && previousValue.VoteResponses.Contains(this))
            {
                previousValue.VoteResponses.Remove(this);
            }

            if (Poll != null)
            {
                if (!Poll.VoteResponses.Contains(this))
                {
                    Poll.VoteResponses.Add(this);
                }
                // The key is copied through the PollId setter, so its checks run too. Because
                // Poll.PollId now equals the value, Poll is kept. When Poll is set to null, PollId
                // keeps its last value, since it is a non-nullable int.
                PollId = Poll.PollId;
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // An undo is detected by comparing the recorded original with the current Poll.
                // Setting P2 and then back to P1 removes the "Poll" entry instead of recording P2
                // as an original.
                if (ChangeTracker.OriginalValues.ContainsKey("Poll")
                    && ChangeTracker.OriginalValues["Poll"] == Poll)
                {
                    ChangeTracker.OriginalValues.Remove("Poll");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Poll", previousValue);
                }
                // The newly linked poll is made to track as well, so its own changes are recorded
                // alongside this response.
                if (Poll != null && !Poll.ChangeTracker.ChangeTrackingEnabled)
                {
                    Poll.StartTracking();
                }
            }
        }

        /// <summary>
        /// For Identity, only the key is kept in step. A set identity's IdentityId is copied, and a
        /// null identity sets IdentityId to null.
        /// </summary>
        private void FixupIdentity(Identity previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (Identity != null)
            {
                IdentityId = Identity.IdentityId;
            }
            else
            {
                IdentityId = null;
            }

            // The tracker bookkeeping follows the same undo rule as FixupPoll, this time under the
            // "Identity" key.
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("Identity")
                    && ChangeTracker.OriginalValues["Identity"] == Identity)
                {
                    ChangeTracker.OriginalValues.Remove("Identity");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Identity", previousValue);
                }
                if (Identity != null && !Identity.ChangeTracker.ChangeTrackingEnabled)
                {
                    Identity.StartTracking();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A summarised result of a poll.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Poll))]
    public class ResponseSummary : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Navigation Properties

        /// <summary>
        /// Poll is the summary's only link. FixupPoll keeps Poll.VoteResponseSummaries in step, and
        /// there is no key property to copy into.
        /// </summary>
        [DataMember()]
        public Poll Poll
        {
            get { return _poll; }
            set
            {
                if (!ReferenceEquals(_poll, value))
                {
                    var previousValue = _poll;
                    _poll = value;
                    FixupPoll(previousValue);
                    OnNavigationPropertyChanged("Poll");
                }
            }
        }
        private Poll _poll;

        #endregion

        #region ChangeTracking

        /// <summary>
        /// No property of this class calls this method. Its state rule is kept so that all entities
        /// share the same change behaviour.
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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted sets Poll to null, which takes the summary out of its poll's
        /// VoteResponseSummaries.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Poll = null;
        }

        #region Association Fixup

        /// <summary>
        /// This moves the summary between polls' VoteResponseSummaries collections and records the
        /// old poll. It is skipped during deserialization.
        /// </summary>
        private void FixupPoll(Poll previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // The summary is removed from the previous poll only if that poll still lists it, so a
            // poll that has already dropped it is left unchanged.
            if (previousValue != null && previousValue.VoteResponseSummaries.Contains(this))
            {
                previousValue.VoteResponseSummaries.Remove(this);
            }

            if (Poll != null)
            {
                // Adding only when absent keeps the summary listed once, even when the poll's
                // collection already received it before this setter ran.
                if (!Poll.VoteResponseSummaries.Contains(this))
                {
                    Poll.VoteResponseSummaries.Add(this);
                }
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // If the poll has been set back to the recorded original, the "Poll" entry is
                // removed. Otherwise the previous poll is recorded.
                if (ChangeTracker.OriginalValues.ContainsKey("Poll")
                    && ChangeTracker.OriginalValues["Poll"] == Poll)
                {
                    ChangeTracker.OriginalValues.Remove("Poll");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Poll", previousValue);
                }
                if (Poll != null && !Poll.ChangeTracker.ChangeTrackingEnabled)
                {
                    Poll.StartTracking();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// An answer kept for a person and identity; RegistrationResponse adds the registration attribute.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(RegistrationResponse))]
    [KnownType(typeof(Identity))]
    [KnownType(typeof(Person))]
    public class Response : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// ResponseId is the key of a response. It is frozen once tracking is on, unless the
        /// response is in the Added state.
        /// </summary>
        [DataMember()]
        public int ResponseId
        {
            get { return _responseId; }
            set
            {
                if (_responseId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'ResponseId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _responseId = value;
                    OnPropertyChanged("ResponseId");
                }
            }
        }
        private int _responseId;

        /// <summary>
        /// ActionId is a plain integer here with no related navigation property, so changing it
        /// touches no other object.
        /// </summary>
        [DataMember()]
        public int ActionId
        {
            get { return _actionId; }
            set
            {
                if (_actionId != value)
                {
                    _actionId = value;
                    OnPropertyChanged("ActionId");
                }
            }
        }
        private int _actionId;

        [DataMember()]
        public string Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }
        private string _value;

        /// <summary>
        /// TimeCreated uses DateTime equality, which compares ticks only. Two values that differ
        /// only in Kind count as equal and raise nothing.
        /// </summary>
        [DataMember()]
        public DateTime TimeCreated
        {
            get { return _timeCreated; }
            set
            {
                if (_timeCreated != value)
                {
                    _timeCreated = value;
                    OnPropertyChanged("TimeCreated");
                }
            }
        }
        private DateTime _timeCreated;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Identity links the response into Identity.Responses through FixupIdentity. There is no
        /// key property to keep in step.
        /// </summary>
        [DataMember()]
        public Identity Identity
        {
            get { return _identity; }
            set
            {
                if (!ReferenceEquals(_identity, value))
                {
                    var previousValue = _identity;
                    _identity = value;
                    FixupIdentity(previousValue);
                    OnNavigationPropertyChanged("Identity");
                }
            }
        }
        private Identity _identity;

        /// <summary>
        /// Person links the response into Person.Responses in the same way. A response can carry
        /// both links at once, each fixed up on its own.
        /// </summary>
        [DataMember()]
        public Person Person
        {
            get { return _person; }
            set
            {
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

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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
                // Deleting a response clears both Identity and Person. Each fixup then removes it
                // from the matching Responses collection.
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Identity = null;
            Person = null;
        }

        #region Association Fixup

        /// <summary>
        /// This takes the response out of the old identity's Responses and puts it into the new
        /// one's. With tracking on, the change is also recorded.
        /// </summary>
        private void FixupIdentity(Identity previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // Removal from the previous identity happens only if it still lists this response.
            // Otherwise that collection is left as it is.
            if (previousValue != null && previousValue.Responses.Contains(this))
            {
                previousValue.Responses.Remove(this);
            }

            if (Identity != null)
            {
                // The Contains check stops the response from appearing twice in Identity.Responses
                // if it is already there.
                if (!Identity.Responses.Contains(this))
                {
                    Identity.Responses.Add(this);
                }
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // A return to the original identity removes the recorded entry. Any other change
                // records the previous identity, which may be null.
                if (ChangeTracker.OriginalValues.ContainsKey("Identity")
                    && ChangeTracker.OriginalValues["Identity"] == Identity)
                {
                    ChangeTracker.OriginalValues.Remove("Identity");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Identity", previousValue);
                }
                if (Identity != null && !Identity.ChangeTracker.ChangeTrackingEnabled)
                {
                    Identity.StartTracking();
                }
            }
        }

        /// <summary>
        /// FixupPerson does for Person.Responses what FixupIdentity does for Identity.Responses,
        /// recording under the "Person" key.
        /// </summary>
        private void FixupPerson(Person previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // The old person keeps no stale entry, because the response is removed from its
            // Responses whenever that collection still holds it.
            if (previousValue != null && previousValue.Responses.Contains(this))
            {
                previousValue.Responses.Remove(this);
            }

            if (Person != null)
            {
                if (!Person.Responses.Contains(this))
                {
                    Person.Responses.Add(this);
                }
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("Person")
                    && ChangeTracker.OriginalValues["Person"] == Person)
                {
                    ChangeTracker.OriginalValues.Remove("Person");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Person", previousValue);
                }
                // A newly linked person that is not yet tracked starts tracking, so later edits to
                // it are recorded.
                if (Person != null && !Person.ChangeTracker.ChangeTrackingEnabled)
                {
                    Person.StartTracking();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A registration attribute asked of each person, optionally bound to a question.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Question))]
    [KnownType(typeof(RegistrationResponse))]
    public class RegistrationAction : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// ActionId is the registration action's key. It can change freely before tracking starts,
        /// or while the action is Added.
        /// </summary>
        [DataMember()]
        public int ActionId
        {
            get { return _actionId; }
            set
            {
                if (_actionId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'ActionId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _actionId = value;
                    OnPropertyChanged("ActionId");
                }
            }
        }
        private int _actionId;

        [DataMember()]
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private string _name;

        /// <summary>
        /// IsRequired and CanSelfRegister are plain flags. Each real change marks a loaded action
        /// Modified.
        /// </summary>
        [DataMember()]
        public bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                if (_isRequired != value)
                {
                    _isRequired = value;
                    OnPropertyChanged("IsRequired");
                }
            }
        }
        private bool _isRequired;

        [DataMember()]
        public bool CanSelfRegister
        {
            get { return _canSelfRegister; }
            set
            {
                if (_canSelfRegister != value)
                {
                    _canSelfRegister = value;
                    OnPropertyChanged("CanSelfRegister");
                }
            }
        }
        private bool _canSelfRegister;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Question is a one-way reference. FixupQuestion only records the change and starts
        /// tracking the question.
        /// </summary>
        [DataMember()]
        public Question Question
        {
            get { return _question; }
            set
            {
                if (!ReferenceEquals(_question, value))
                {
                    var previousValue = _question;
                    _question = value;
                    FixupQuestion(previousValue);
                    OnNavigationPropertyChanged("Question");
                }
            }
        }
        private Question _question;

        /// <summary>
        /// RegistrationResponses is created lazily with FixupRegistrationResponses attached. Each
        /// response added here gets its RegistrationAction set to this object.
        /// </summary>
        [DataMember()]
        public TrackableCollection<RegistrationResponse> RegistrationResponses
        {
            get
            {
                if (_registrationResponses == null)
                {
                    _registrationResponses = new TrackableCollection<RegistrationResponse>();
                    _registrationResponses.CollectionChanged += FixupRegistrationResponses;
                }
                return _registrationResponses;
            }
            set
            {
                if (!ReferenceEquals(_registrationResponses, value))
                {
                    // Replacing this collection while tracking is on throws, for the same reason
                    // as the other collections: recorded additions must stay tied to one instance.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_registrationResponses != null)
                    {
                        _registrationResponses.CollectionChanged -= FixupRegistrationResponses;
                    }
                    _registrationResponses = value;
                    if (_registrationResponses != null)
                    {
                        _registrationResponses.CollectionChanged += FixupRegistrationResponses;
                    }
                    OnNavigationPropertyChanged("RegistrationResponses");
                }
            }
        }
        private TrackableCollection<RegistrationResponse> _registrationResponses;

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted clears Question and empties RegistrationResponses. Each response
        /// removed this way loses its RegistrationAction if it still points here.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Question = null;
            RegistrationResponses.Clear();
        }

        #region Association Fixup

        /// <summary>
        /// There is no inverse collection on Question, so only the original value and the
        /// question's tracking are handled here.
        /// </summary>
        private void FixupQuestion(Question previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Setting the question back to the one first recorded removes the "Question"
                // entry. For example, Q1 to Q2 records Q1, and Q2 back to Q1 erases that record.
                if (ChangeTracker.OriginalValues.ContainsKey("Question")
                    && ChangeTracker.OriginalValues["Question"] == Question)
                {
                    ChangeTracker.OriginalValues.Remove("Question");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Question", previousValue);
                }
                if (Question != null && !Question.ChangeTracker.ChangeTrackingEnabled)
                {
                    Question.StartTracking();
                }
            }
        }

        /// <summary>
        /// This keeps RegistrationAction on each response in step with membership in
        /// RegistrationResponses. It is skipped during deserialization.
        /// </summary>
        private void FixupRegistrationResponses(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (e.NewItems != null)
            {
                foreach (RegistrationResponse item in e.NewItems)
                {
                    // The response's own RegistrationAction setter handles its side of the link.
                    // Tracking on the response starts only if this action is tracked.
                    item.RegistrationAction = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("RegistrationResponses", item);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (RegistrationResponse item in e.OldItems)
                {
                    // A response that already points at a different registration action keeps it.
                    // Only a response still pointing here is set to null.
                    if (ReferenceEquals(item.RegistrationAction, this))
                    {
                        item.RegistrationAction = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("RegistrationResponses", item);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// One use of a microphone by an identity and its person.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Identity))]
    [KnownType(typeof(Person))]
    public class AudioUsage : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Navigation Properties

        /// <summary>
        /// Identity links the usage into Identity.AudioUsages through FixupIdentity.
        /// </summary>
        [DataMember()]
        public Identity Identity
        {
            get { return _identity; }
            set
            {
                if (!ReferenceEquals(_identity, value))
                {
                    var previousValue = _identity;
                    _identity = value;
                    FixupIdentity(previousValue);
                    OnNavigationPropertyChanged("Identity");
                }
            }
        }
        private Identity _identity;

        /// <summary>
        /// Person links the usage into Person.AudioUsages. Both links are independent, and either
        /// may be null.
        /// </summary>
        [DataMember()]
        public Person Person
        {
            get { return _person; }
            set
            {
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

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted clears Identity and Person, so the usage leaves both AudioUsages
        /// collections.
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
            // Only a principal's move to Deleted matters here. Other state changes on the sender
            // leave this usage untouched.
            if (e.NewState == ObjectState.Deleted)
            {
                // MarkAsDeleted is applied to this usage itself, not to the sender whose deletion
                // triggered the handler.
                this.MarkAsDeleted();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        /// <summary>
        /// Identity is cleared before Person, and each assignment runs its own fixup and removal.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            Identity = null;
            Person = null;
        }

        #region Association Fixup

        /// <summary>
        /// This moves the usage between identities' AudioUsages collections and, with tracking on,
        /// records the previous identity.
        /// </summary>
        private void FixupIdentity(Identity previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // The usage is removed from the old identity only if that identity still lists it.
            if (previousValue != null && previousValue.AudioUsages.Contains(this))
            {
                previousValue.AudioUsages.Remove(this);
            }

            if (Identity != null)
            {
                // The Contains check keeps the usage listed once in Identity.AudioUsages.
                if (!Identity.AudioUsages.Contains(this))
                {
                    Identity.AudioUsages.Add(this);
                }
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("Identity")
                    && ChangeTracker.OriginalValues["Identity"] == Identity)
                {
                    ChangeTracker.OriginalValues.Remove("Identity");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Identity", previousValue);
                }
                if (Identity != null && !Identity.ChangeTracker.ChangeTrackingEnabled)
                {
                    Identity.StartTracking();
                }
            }
        }

        /// <summary>
        /// FixupPerson keeps Person.AudioUsages in step in the same way, recording under the
        /// "Person" key.
        /// </summary>
        private void FixupPerson(Person previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // A previous person that still lists the usage loses it here. A previous person that
            // no longer lists it is left alone.
            if (previousValue != null && previousValue.AudioUsages.Contains(this))
            {
                previousValue.AudioUsages.Remove(this);
            }

            if (Person != null)
            {
                if (!Person.AudioUsages.Contains(this))
                {
                    Person.AudioUsages.Add(this);
                }
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("Person")
                    && ChangeTracker.OriginalValues["Person"] == Person)
                {
                    ChangeTracker.OriginalValues.Remove("Person");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Person", previousValue);
                }
                if (Person != null && !Person.ChangeTracker.ChangeTrackingEnabled)
                {
                    Person.StartTracking();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A check-in of an identity; TimeCheckedOut stays null while it is checked in.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Identity))]
    public class Attendance : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// IdentityId is nullable and kept in step with Identity. A mismatched Identity is cleared,
        /// and FixupIdentity then sets IdentityId to null through a nested call. For example, with
        /// Identity.IdentityId 3, setting IdentityId to 5 first stores null inside the nested call,
        /// then 5. Two change notifications are raised.
        /// </summary>
        [DataMember()]
        public Nullable<int> IdentityId
        {
            get { return _identityId; }
            set
            {
                if (_identityId != value)
                {
                    ChangeTracker.RecordOriginalValue("IdentityId", _identityId);
                    if (!IsDeserializing)
                    {
                        if (Identity != null && Identity.IdentityId != value)
                        {
                            Identity = null;
                        }
                    }
                    _identityId = value;
                    OnPropertyChanged("IdentityId");
                }
            }
        }
        private Nullable<int> _identityId;

        /// <summary>
        /// TimeCheckedOut is nullable. Clearing a value that is already null raises nothing,
        /// because null compared with null is equal.
        /// </summary>
        [DataMember()]
        public Nullable<DateTime> TimeCheckedOut
        {
            get { return _timeCheckedOut; }
            set
            {
                if (_timeCheckedOut != value)
                {
                    _timeCheckedOut = value;
                    OnPropertyChanged("TimeCheckedOut");
                }
            }
        }
        private Nullable<DateTime> _timeCheckedOut;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Identity links the attendance into Identity.Attendances and drives IdentityId through
        /// FixupIdentity.
        /// </summary>
        [DataMember()]
        public Identity Identity
        {
            get { return _identity; }
            set
            {
                if (!ReferenceEquals(_identity, value))
                {
                    var previousValue = _identity;
                    _identity = value;
                    FixupIdentity(previousValue);
                    OnNavigationPropertyChanged("Identity");
                }
            }
        }
        private Identity _identity;

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted sets Identity to null. That removes the attendance from
        /// Identity.Attendances and sets IdentityId to null.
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
            // A deleted principal cascades here. This attendance marks itself deleted, and any
            // other new state is ignored.
            if (e.NewState == ObjectState.Deleted)
            {
                this.MarkAsDeleted();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Identity = null;
        }

        #region Association Fixup

        /// <summary>
        /// Unlike the one-way VoteResponse link, this fixup updates both Identity.Attendances and
        /// IdentityId, then records the change.
        /// </summary>
        private void FixupIdentity(Identity previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // The attendance leaves the previous identity's Attendances only if that identity
            // still holds it.
            if (previousValue != null && previousValue.Attendances.Contains(this))
            {
                previousValue.Attendances.Remove(this);
            }

            if (Identity != null)
            {
                if (!Identity.Attendances.Contains(this))
                {
                    Identity.Attendances.Add(this);
                }
                // The key is copied after the attendance joins Identity.Attendances. Since the
                // values then match, the IdentityId setter keeps the Identity reference.
                IdentityId = Identity.IdentityId;
            }
            else
            {
                // A null identity also clears IdentityId, so the key never names an identity that
                // is no longer linked.
                IdentityId = null;
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Going back to the identity first recorded removes the "Identity" entry. Any
                // other change records the previous identity.
                if (ChangeTracker.OriginalValues.ContainsKey("Identity")
                    && ChangeTracker.OriginalValues["Identity"] == Identity)
                {
                    ChangeTracker.OriginalValues.Remove("Identity");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Identity", previousValue);
                }
                if (Identity != null && !Identity.ChangeTracker.ChangeTrackingEnabled)
                {
                    Identity.StartTracking();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A payment made by an identity and its person.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Identity))]
    [KnownType(typeof(Person))]
    public class Payment : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Navigation Properties

        /// <summary>
        /// Identity links the payment into Identity.Payments through FixupIdentity. No key property
        /// is kept in step.
        /// </summary>
        [DataMember()]
        public Identity Identity
        {
            get { return _identity; }
            set
            {
                if (!ReferenceEquals(_identity, value))
                {
                    var previousValue = _identity;
                    _identity = value;
                    FixupIdentity(previousValue);
                    OnNavigationPropertyChanged("Identity");
                }
            }
        }
        private Identity _identity;

        /// <summary>
        /// Person links the payment into Person.Payments. Person and Identity are fixed up
        /// separately.
        /// </summary>
        [DataMember()]
        public Person Person
        {
            get { return _person; }
            set
            {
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

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted clears both links, so the payment leaves both Payments collections.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Identity = null;
            Person = null;
        }

        #region Association Fixup

        /// <summary>
        /// This moves the payment between identities' Payments collections and records the previous
        /// identity while tracking is on.
        /// </summary>
        private void FixupIdentity(Identity previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // The payment is removed from the old identity only when that identity still lists it.
            if (previousValue != null && previousValue.Payments.Contains(this))
            {
                previousValue.Payments.Remove(this);
            }

            if (Identity != null)
            {
                // The Contains check keeps the payment from being listed twice under the new
                // identity.
                if (!Identity.Payments.Contains(this))
                {
                    Identity.Payments.Add(this);
                }
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("Identity")
                    && ChangeTracker.OriginalValues["Identity"] == Identity)
                {
                    ChangeTracker.OriginalValues.Remove("Identity");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Identity", previousValue);
                }
                if (Identity != null && !Identity.ChangeTracker.ChangeTrackingEnabled)
                {
                    Identity.StartTracking();
                }
            }
        }

        /// <summary>
        /// FixupPerson keeps Person.Payments in step in the same way, under the "Person" key.
        /// </summary>
        private void FixupPerson(Person previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // A previous person keeps no stale entry for this payment once the link moves.
            if (previousValue != null && previousValue.Payments.Contains(this))
            {
                previousValue.Payments.Remove(this);
            }

            if (Person != null)
            {
                if (!Person.Payments.Contains(this))
                {
                    Person.Payments.Add(this);
                }
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("Person")
                    && ChangeTracker.OriginalValues["Person"] == Person)
                {
                    ChangeTracker.OriginalValues.Remove("Person");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Person", previousValue);
                }
                if (Person != null && !Person.ChangeTracker.ChangeTrackingEnabled)
                {
                    Person.StartTracking();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A score entered by hand for a person.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Person))]
    public class ManualScore : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Navigation Properties

        /// <summary>
        /// Person is the manual score's only link. FixupPerson keeps Person.ManualScores in step.
        /// </summary>
        [DataMember()]
        public Person Person
        {
            get { return _person; }
            set
            {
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

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted sets Person to null, so the score leaves its person's ManualScores.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Person = null;
        }

        #region Association Fixup

        /// <summary>
        /// This moves the score between people's ManualScores collections and, with tracking on,
        /// records the previous person.
        /// </summary>
        private void FixupPerson(Person previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // The score is removed only from a previous person that still lists it.
            if (previousValue != null && previousValue.ManualScores.Contains(this))
            {
                previousValue.ManualScores.Remove(this);
            }

            if (Person != null)
            {
                // The Contains check keeps the score listed once under the new person.
                if (!Person.ManualScores.Contains(this))
                {
                    Person.ManualScores.Add(this);
                }
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Restoring the person first recorded erases the "Person" entry. For example, A to
                // B records A, and B back to A removes it.
                if (ChangeTracker.OriginalValues.ContainsKey("Person")
                    && ChangeTracker.OriginalValues["Person"] == Person)
                {
                    ChangeTracker.OriginalValues.Remove("Person");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Person", previousValue);
                }
                if (Person != null && !Person.ChangeTracker.ChangeTrackingEnabled)
                {
                    Person.StartTracking();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A stored picture; people use it for their picture and thumbnail.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class Picture : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// PictureId is the key of a picture and is frozen once tracking is on, unless the picture
        /// is Added.
        /// </summary>
        [DataMember()]
        public int PictureId
        {
            get { return _pictureId; }
            set
            {
                if (_pictureId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'PictureId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _pictureId = value;
                    OnPropertyChanged("PictureId");
                }
            }
        }
        private int _pictureId;

        #endregion

        #region ChangeTracking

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

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Picture has no navigation properties, so its tracker gets no state-change handler. The
        /// setter just stores whatever tracker it is given.
        /// </summary>
        [DataMember()]
        public ObjectChangeTracker ChangeTracker
        {
            get
            {
                if (_changeTracker == null)
                {
                    _changeTracker = new ObjectChangeTracker();
                }
                return _changeTracker;
            }
            set { _changeTracker = value; }
        }
        private ObjectChangeTracker _changeTracker;

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            // Even without links to repair, a deserialized picture still has tracking switched on
            // here, like every other entity.
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

    }

    /// <summary>
    /// The messaging action that messages belong to.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Message))]
    public class MessageAction : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// ActionId is the messaging action's key and follows the same freeze rule once tracking is
        /// on.
        /// </summary>
        [DataMember()]
        public int ActionId
        {
            get { return _actionId; }
            set
            {
                if (_actionId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'ActionId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _actionId = value;
                    OnPropertyChanged("ActionId");
                }
            }
        }
        private int _actionId;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Messages is created lazily with FixupMessages attached. Each message added here gets its
        /// MessageAction set to this object.
        /// </summary>
        [DataMember()]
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
                    // Replacing the Messages collection is refused once tracking is on, so
                    // recorded additions stay tied to one instance.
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

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted empties Messages. Each removed message loses its MessageAction if it
        /// still points here.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Messages.Clear();
        }

        #region Association Fixup

        /// <summary>
        /// This keeps MessageAction on each message in step with membership here. It is skipped
        /// during deserialization.
        /// </summary>
        private void FixupMessages(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (e.NewItems != null)
            {
                foreach (Message item in e.NewItems)
                {
                    // The message's own MessageAction setter makes its side of the link. Additions
                    // are recorded under the "Messages" key only while tracking is on.
                    item.MessageAction = this;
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
                    // A message that has already moved to another messaging action keeps it. Only
                    // a message still pointing here is cleared.
                    if (ReferenceEquals(item.MessageAction, this))
                    {
                        item.MessageAction = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Messages", item);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// The audience display state of one message.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Message))]
    public class MessageAudienceDisplay : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Navigation Properties

        /// <summary>
        /// Message is a one-to-one link. FixupMessage sets the message's MessageAudienceDisplay to
        /// this object rather than adding to a collection.
        /// </summary>
        [DataMember()]
        public Message Message
        {
            get { return _message; }
            set
            {
                if (!ReferenceEquals(_message, value))
                {
                    var previousValue = _message;
                    _message = value;
                    FixupMessage(previousValue);
                    OnNavigationPropertyChanged("Message");
                }
            }
        }
        private Message _message;

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted sets Message to null, which clears the message's MessageAudienceDisplay
        /// if it still points here.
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
            // A deleted principal cascades to this display, which marks itself deleted. Other
            // states are ignored.
            if (e.NewState == ObjectState.Deleted)
            {
                this.MarkAsDeleted();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Message = null;
        }

        #region Association Fixup

        /// <summary>
        /// This keeps the one-to-one link consistent on both sides and records the previous message
        /// while tracking is on.
        /// </summary>
        private void FixupMessage(Message previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // The old message's MessageAudienceDisplay is cleared only if it still refers to this
            // display. A message that has already taken another display keeps it.
            if (previousValue != null && ReferenceEquals(previousValue.MessageAudienceDisplay, this))
            {
                previousValue.MessageAudienceDisplay = null;
            }

            if (Message != null)
            {
                // The new message is pointed at this display, so both ends refer to each other
                // after the assignment.
                Message.MessageAudienceDisplay = this;
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // A return to the first recorded message removes the "Message" entry. Any other
                // change records the previous message.
                if (ChangeTracker.OriginalValues.ContainsKey("Message")
                    && ChangeTracker.OriginalValues["Message"] == Message)
                {
                    ChangeTracker.OriginalValues.Remove("Message");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Message", previousValue);
                }
                if (Message != null && !Message.ChangeTracker.ChangeTrackingEnabled)
                {
                    Message.StartTracking();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A queued showing of a message on the audience display.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Message))]
    public class MessageAudienceDisplayQueue : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Navigation Properties

        /// <summary>
        /// Message links the queue entry into Message.MessageAudienceDisplayQueue through
        /// FixupMessage. Unlike the display, a message can hold many of these.
        /// </summary>
        [DataMember()]
        public Message Message
        {
            get { return _message; }
            set
            {
                if (!ReferenceEquals(_message, value))
                {
                    var previousValue = _message;
                    _message = value;
                    FixupMessage(previousValue);
                    OnNavigationPropertyChanged("Message");
                }
            }
        }
        private Message _message;

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted sets Message to null, so the entry leaves its message's queue
        /// collection.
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
            // When a principal is deleted, this queue entry marks itself deleted as well.
            if (e.NewState == ObjectState.Deleted)
            {
                this.MarkAsDeleted();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Message = null;
        }

        #region Association Fixup

        /// <summary>
        /// This moves the entry between messages' queue collections and, with tracking on, records
        /// the previous message.
        /// </summary>
        private void FixupMessage(Message previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }

            // The entry is removed only from a previous message whose queue still holds it.
            if (previousValue != null && previousValue.MessageAudienceDisplayQueue.Contains(this))
            {
                previousValue.MessageAudienceDisplayQueue.Remove(this);
            }

            if (Message != null)
            {
                // The Contains check keeps the entry from appearing twice in the new message's
                // queue.
                if (!Message.MessageAudienceDisplayQueue.Contains(this))
                {
                    Message.MessageAudienceDisplayQueue.Add(this);
                }
            }

            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("Message")
                    && ChangeTracker.OriginalValues["Message"] == Message)
                {
                    ChangeTracker.OriginalValues.Remove("Message");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Message", previousValue);
                }
                if (Message != null && !Message.ChangeTracker.ChangeTrackingEnabled)
                {
                    Message.StartTracking();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A folder that groups messages.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Message))]
    public class MessageFolder : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// MessageFolderId is the folder's key and is frozen once tracking is on, unless the folder
        /// is Added.
        /// </summary>
        [DataMember()]
        public int MessageFolderId
        {
            get { return _messageFolderId; }
            set
            {
                if (_messageFolderId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'MessageFolderId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _messageFolderId = value;
                    OnPropertyChanged("MessageFolderId");
                }
            }
        }
        private int _messageFolderId;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Messages is created lazily with FixupMessages attached. Each message added here gets its
        /// MessageFolder set to this folder.
        /// </summary>
        [DataMember()]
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

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted empties Messages. Each removed message loses its MessageFolder if it
        /// still points here.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        protected virtual void ClearNavigationProperties()
        {
            Messages.Clear();
        }

        #region Association Fixup

        /// <summary>
        /// This keeps MessageFolder on each message in step with membership in this folder. It is
        /// skipped during deserialization.
        /// </summary>
        private void FixupMessages(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (e.NewItems != null)
            {
                foreach (Message item in e.NewItems)
                {
                    // The message's MessageFolder setter makes its side of the link. Additions and
                    // removals are recorded under the "Messages" key only while tracking is on.
                    item.MessageFolder = this;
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
                    // A message already placed in another folder keeps that folder. Only a message
                    // still pointing here is cleared.
                    if (ReferenceEquals(item.MessageFolder, this))
                    {
                        item.MessageFolder = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Messages", item);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A question asked by a vote or a registration attribute; the subtypes carry the kind.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(ChoiceQuestion))]
    [KnownType(typeof(ValueQuestion))]
    [KnownType(typeof(TextQuestion))]
    public abstract class Question : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// QuestionId is the key shared by all question subtypes. It is frozen once tracking is on,
        /// unless the question is Added.
        /// </summary>
        [DataMember()]
        public int QuestionId
        {
            get { return _questionId; }
            set
            {
                if (_questionId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'QuestionId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _questionId = value;
                    OnPropertyChanged("QuestionId");
                }
            }
        }
        private int _questionId;

        /// <summary>
        /// QuestionGuid is nullable. Assigning null to a question that has none raises nothing.
        /// </summary>
        [DataMember()]
        public Nullable<Guid> QuestionGuid
        {
            get { return _questionGuid; }
            set
            {
                if (_questionGuid != value)
                {
                    _questionGuid = value;
                    OnPropertyChanged("QuestionGuid");
                }
            }
        }
        private Nullable<Guid> _questionGuid;

        [DataMember()]
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private string _name;

        /// <summary>
        /// QuestionTypeId is a plain integer here. The class itself does not check it against the
        /// subtype.
        /// </summary>
        [DataMember()]
        public int QuestionTypeId
        {
            get { return _questionTypeId; }
            set
            {
                if (_questionTypeId != value)
                {
                    _questionTypeId = value;
                    OnPropertyChanged("QuestionTypeId");
                }
            }
        }
        private int _questionTypeId;

        #endregion

        #region Validation

        /// <summary>
        /// The validation switch is not a data member and is marked NonSerialized, so it is false
        /// on any question that arrives through serialization until ActivateValidation is called.
        /// </summary>
        [NonSerialized]
        private bool _isValidationActive;

        /// <summary>
        /// ActivateValidation has no matching switch-off. Once called, every later Validate call on
        /// this instance runs ValidateValue.
        /// </summary>
        public void ActivateValidation()
        {
            _isValidationActive = true;
        }

        /// <summary>
        /// Checks an answer given to this question; false until ActivateValidation has run.
        /// </summary>
        public bool Validate(string value)
        {
            // The error list is cleared first, so errors from an earlier call do not survive, even
            // when validation is inactive and nothing new is checked.
            ErrorList.Clear();
            // An inactive question reports false rather than true, so an answer to it never counts
            // as valid until ActivateValidation has run.
            if (!_isValidationActive) return false;
            // The subtype adds any errors it finds. The result is whatever IsValid reports once
            // those errors are in place.
            ValidateValue(value);
            return IsValid;
        }

        /// <summary>
        /// The base check adds no errors. A subtype that does not override it accepts any answer
        /// once validation is active.
        /// </summary>
        protected virtual void ValidateValue(string value)
        {
        }

        #endregion

        #region ChangeTracking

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

        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        [DataMember()]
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

        /// <summary>
        /// Entering Deleted calls ClearNavigationProperties, which a subtype overrides to release
        /// its own links.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

        /// <summary>
        /// The base question has no links of its own, so there is nothing to clear. Subtypes such
        /// as ChoiceQuestion extend this.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
        }
    }

    /// <summary>
    /// A question answered by picking from its choices.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(ChoiceSet))]
    public class ChoiceQuestion : Question
    {
        #region Primitive Properties

        /// <summary>
        /// IsDisplayable and IsSearchable are plain flags. Each real change marks a loaded question
        /// Modified through the base OnPropertyChanged.
        /// </summary>
        [DataMember()]
        public bool IsDisplayable
        {
            get { return _isDisplayable; }
            set
            {
                if (_isDisplayable != value)
                {
                    _isDisplayable = value;
                    OnPropertyChanged("IsDisplayable");
                }
            }
        }
        private bool _isDisplayable;

        [DataMember()]
        public bool IsSearchable
        {
            get { return _isSearchable; }
            set
            {
                if (_isSearchable != value)
                {
                    _isSearchable = value;
                    OnPropertyChanged("IsSearchable");
                }
            }
        }
        private bool _isSearchable;

        /// <summary>
        /// MaxChoices is stored as given. Nothing in this class checks it against Choices,
        /// including in ValidateValue.
        /// </summary>
        [DataMember()]
        public int MaxChoices
        {
            get { return _maxChoices; }
            set
            {
                if (_maxChoices != value)
                {
                    _maxChoices = value;
                    OnPropertyChanged("MaxChoices");
                }
            }
        }
        private int _maxChoices;

        [DataMember()]
        public bool IsMaxChoicesRequired
        {
            get { return _isMaxChoicesRequired; }
            set
            {
                if (_isMaxChoicesRequired != value)
                {
                    _isMaxChoicesRequired = value;
                    OnPropertyChanged("IsMaxChoicesRequired");
                }
            }
        }
        private bool _isMaxChoicesRequired;

        [DataMember()]
        public bool IsRanked
        {
            get { return _isRanked; }
            set
            {
                if (_isRanked != value)
                {
                    _isRanked = value;
                    OnPropertyChanged("IsRanked");
                }
            }
        }
        private bool _isRanked;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Choices is created lazily with FixupChoices attached. ChoiceSet has no reference back to
        /// the question, so only the tracker is kept informed.
        /// </summary>
        [DataMember()]
        public TrackableCollection<ChoiceSet> Choices
        {
            get
            {
                if (_choices == null)
                {
                    _choices = new TrackableCollection<ChoiceSet>();
                    _choices.CollectionChanged += FixupChoices;
                }
                return _choices;
            }
            set
            {
                if (!ReferenceEquals(_choices, value))
                {
                    // Replacing Choices is refused once tracking is on, like every other tracked
                    // collection.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
                    if (_choices != null)
                    {
                        _choices.CollectionChanged -= FixupChoices;
                    }
                    _choices = value;
                    if (_choices != null)
                    {
                        _choices.CollectionChanged += FixupChoices;
                    }
                    OnNavigationPropertyChanged("Choices");
                }
            }
        }
        private TrackableCollection<ChoiceSet> _choices;

        #endregion

        /// <summary>
        /// The base clear runs first, then Choices is emptied, so each removed choice is recorded
        /// as a removal while tracking is on.
        /// </summary>
        protected override void ClearNavigationProperties()
        {
            base.ClearNavigationProperties();
            Choices.Clear();
        }

        #region Association Fixup

        /// <summary>
        /// Because ChoiceSet carries only QuestionId and no navigation reference, this handler sets
        /// no back-reference. It starts tracking on added choices and records additions and
        /// removals.
        /// </summary>
        private void FixupChoices(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }

            if (e.NewItems != null)
            {
                // A choice added to a tracked question starts tracking itself, and the addition is
                // recorded under the "Choices" key.
                foreach (ChoiceSet item in e.NewItems)
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("Choices", item);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (ChoiceSet item in e.OldItems)
                {
                    // Removals are recorded only while tracking is on. Before that, removing a
                    // choice leaves no trace.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Choices", item);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A question answered with a number between MinValue and MaxValue.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(ValueBand))]
    public class ValueQuestion : Question
    {
        #region Primitive Properties

        /// <summary>
        /// MinValue and MaxValue are decimals, and ValidateValue treats both as inclusive bounds.
        /// </summary>
        [DataMember()]
        public decimal MinValue
        {
            get { return _minValue; }
            set
            {
                if (_minValue != value)
                {
                    _minValue = value;
                    OnPropertyChanged("MinValue");
                }
            }
        }
        private decimal _minValue;

        [DataMember()]
        public decimal MaxValue
        {
            get { return _maxValue; }
            set
            {
                if (_maxValue != value)
                {
                    _maxValue = value;
                    OnPropertyChanged("MaxValue");
                }
            }
        }
        private decimal _maxValue;

        [DataMember()]
        public string MinLabel
        {
            get { return _minLabel; }
            set
            {
                if (_minLabel != value)
                {
                    _minLabel = value;
                    OnPropertyChanged("MinLabel");
                }
            }
        }
        private string _minLabel;

        [DataMember()]
        public string MaxLabel
        {
            get { return _maxLabel; }
            set
            {
                if (_maxLabel != value)
                {
                    _maxLabel = value;
                    OnPropertyChanged("MaxLabel");
                }
            }
        }
        private string _maxLabel;

        /// <summary>
        /// DecimalPlaces is stored as given. Nothing in this class applies it to the answer.
        /// </summary>
        [DataMember()]
        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            set
            {
                if (_decimalPlaces != value)
                {
                    _decimalPlaces = value;
                    OnPropertyChanged("DecimalPlaces");
                }
            }
        }
        private int _decimalPlaces;

        #endregion

        /// <summary>
        /// The answer is parsed as a decimal, then checked against the inclusive range. Any error
        /// is added under the "Value" key with a resource name and its format parameters.
        /// </summary>
        protected override void ValidateValue(string value)
        {
            decimal number;
            // decimal.TryParse with no culture argument uses the current culture, so "2,5" and
            // "2.5" may parse differently on different machines. A null or empty value fails to
            // parse and is reported as not a number.
            if (!decimal.TryParse(value, out number))
            {
                // The collection initializer adds Name to the EntityError's existing Parameters
                // collection rather than assigning a new one.
                AddError("Value", new EntityError { ResourceName = "EntityNotNumber", Parameters = { Name } });
            }
            else if (number < MinValue || number > MaxValue)
            {
                // Both bounds are inclusive. With MinValue 1 and MaxValue 10, "10" passes, "0.5"
                // fails as out of range with Name, 1 and 10 as parameters, and "ten" fails earlier
                // as not a number.
                AddError("Value", new EntityError { ResourceName = "EntityOutOfRange", Parameters = { Name, MinValue, MaxValue } });
            }
        }

        /// <summary>
        /// The value bands are carried with the question; they are not tracked.
        /// </summary>
        [DataMember()]
        public TrackableCollection<ValueBand> ValueBands
        {
            // ValueBands is created lazily with no fixup handler, so adding or removing bands
            // records nothing with the tracker.
            get
            {
                if (_valueBands == null)
                {
                    _valueBands = new TrackableCollection<ValueBand>();
                }
                return _valueBands;
            }
            // The setter stores any value, including null, without a tracking check. The getter
            // then creates a fresh empty collection on the next read.
            set { _valueBands = value; }
        }
        private TrackableCollection<ValueBand> _valueBands;

    }

    /// <summary>
    /// A question answered with free text of at most MaxLength characters.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class TextQuestion : Question
    {
        #region Primitive Properties

        /// <summary>
        /// MaxLength is the largest accepted answer length in characters, and the check in
        /// ValidateValue is inclusive.
        /// </summary>
        [DataMember()]
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                if (_maxLength != value)
                {
                    _maxLength = value;
                    OnPropertyChanged("MaxLength");
                }
            }
        }
        private int _maxLength;

        #endregion

        /// <summary>
        /// Only the length of the answer is checked. With MaxLength 10, a 10-character answer
        /// passes, and an 11-character one adds an EntityTooLong error with Name and 10 as
        /// parameters.
        /// </summary>
        protected override void ValidateValue(string value)
        {
            if (value.Length > MaxLength)
            {
                AddError("Value", new EntityError { ResourceName = "EntityTooLong", Parameters = { Name, MaxLength } });
            }
        }

    }

    /// <summary>
    /// One choice of a choice question.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class ChoiceSet : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties

        /// <summary>
        /// ChoiceId is the choice's key and is frozen once tracking is on, unless the choice is
        /// Added.
        /// </summary>
        [DataMember()]
        public int ChoiceId
        {
            get { return _choiceId; }
            set
            {
                if (_choiceId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'ChoiceId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _choiceId = value;
                    OnPropertyChanged("ChoiceId");
                }
            }
        }
        private int _choiceId;

        /// <summary>
        /// QuestionId names the owning question by key only. ChoiceSet has no navigation property,
        /// so nothing keeps this value in step with a ChoiceQuestion's Choices.
        /// </summary>
        [DataMember()]
        public int QuestionId
        {
            get { return _questionId; }
            set
            {
                if (_questionId != value)
                {
                    _questionId = value;
                    OnPropertyChanged("QuestionId");
                }
            }
        }
        private int _questionId;

        /// <summary>
        /// Sequence and Value are plain integers. Each real change marks a loaded choice Modified.
        /// </summary>
        [DataMember()]
        public int Sequence
        {
            get { return _sequence; }
            set
            {
                if (_sequence != value)
                {
                    _sequence = value;
                    OnPropertyChanged("Sequence");
                }
            }
        }
        private int _sequence;

        [DataMember()]
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    OnPropertyChanged("Text");
                }
            }
        }
        private string _text;

        [DataMember()]
        public int Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }
        private int _value;

        /// <summary>
        /// IsPartOfPercentageCalc is a plain flag, stored and reported like the other scalars.
        /// </summary>
        [DataMember()]
        public bool IsPartOfPercentageCalc
        {
            get { return _isPartOfPercentageCalc; }
            set
            {
                if (_isPartOfPercentageCalc != value)
                {
                    _isPartOfPercentageCalc = value;
                    OnPropertyChanged("IsPartOfPercentageCalc");
                }
            }
        }
        private bool _isPartOfPercentageCalc;

        #endregion

        #region ChangeTracking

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

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Like Picture, ChoiceSet has no links to clear on deletion, so its tracker is stored
        /// without a state-change handler.
        /// </summary>
        [DataMember()]
        public ObjectChangeTracker ChangeTracker
        {
            get
            {
                if (_changeTracker == null)
                {
                    _changeTracker = new ObjectChangeTracker();
                }
                return _changeTracker;
            }
            set { _changeTracker = value; }
        }
        private ObjectChangeTracker _changeTracker;

        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }

        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // Change tracking starts only once WCF has materialized the whole object graph.
            IsDeserializing = false;
            // Tracking switches on after deserialization. Later edits to a choice received from a
            // service are then recorded, and its key becomes frozen unless the choice is marked
            // Added.
            ChangeTracker.ChangeTrackingEnabled = true;
        }

        protected bool IsDeserializing { get; private set; }

        #endregion

    }

    #endregion
}
