/*
 * Defines serializable entity classes that keep both ends of each link in step and report their
 * edits to a per-object change tracker. Setting a reference property calls a Fixup method. That
 * method removes the object from the old partner's collection, adds it to the new partner's
 * collection, copies the partner's key into the foreign-key property, and records the previous
 * reference. Adding to or removing from a collection raises CollectionChanged, whose handler sets
 * each item's back-reference, so either side of a link can be edited first. Foreign-key setters
 * work the other way: they drop a loaded reference whose key no longer matches. During
 * deserialization all of this syncing is skipped, tracking is switched on only afterwards, and
 * marking an object Deleted clears its links.
 */
namespace Talrelia.Data
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    
    #region Classes
    
    /// <summary>
    /// Poll entity with scalar columns, links to a Session, a VoteAction and an optional PollRound,
    /// and collections of VoteResponse and ResponseSummary items. The KnownType attributes let the
    /// DataContract serializer read those linked types inside a Poll graph. IsReference=true writes
    /// shared objects once, so cycles such as a poll and its round's Polls list survive a round
    /// trip.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Session))]
    [KnownType(typeof(VoteResponse))]
    [KnownType(typeof(VoteAction))]
    [KnownType(typeof(ResponseSummary))]
    [KnownType(typeof(PollRound))]
    public class Poll : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties
    
        /// <summary>
        /// Key property. The setter throws when tracking is enabled and the state is anything other
        /// than Added, so a new poll can take its key before saving but a tracked existing one
        /// cannot. Unlike the foreign keys below, no original value is recorded for it.
        /// </summary>
        [DataMember()]
        public int PollId
        {
            get
            {
                return _pollId;
            }
            set
            {
                if (_pollId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'PollId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _pollId = value;
                    OnPropertyChanged("PollId");
                }
            }
        }
        private int _pollId;
    
        [DataMember()]
        public int ActionId
        {
            get
            {
                return _actionId;
            }
            set
            {
                if (_actionId != value)
                {
                    // The old key is handed to the tracker before anything else changes, so it
                    // sees the pre-edit value even though clearing VoteAction below can run more
                    // fixup code.
                    ChangeTracker.RecordOriginalValue("ActionId", _actionId);
                    // Link checks are skipped while deserializing, so the key and reference keep
                    // whatever values were read.
                    if (!IsDeserializing)
                    {
                        // A loaded VoteAction whose key differs no longer matches the new
                        // ActionId. Nulling it runs FixupVoteAction, which removes this poll from
                        // that action's Polls and leaves ActionId alone. Example: with ActionId 5
                        // and a VoteAction keyed 5, setting 7 clears the reference and then stores
                        // 7.
                        if (VoteAction != null && VoteAction.ActionId != value)
                        {
                            VoteAction = null;
                        }
                    }
                    _actionId = value;
                    OnPropertyChanged("ActionId");
                }
            }
        }
        private int _actionId;
    
        [DataMember()]
        public int SessionId
        {
            get
            {
                return _sessionId;
            }
            set
            {
                if (_sessionId != value)
                {
                    // The old SessionId is recorded first, for the same reason as with ActionId.
                    ChangeTracker.RecordOriginalValue("SessionId", _sessionId);
                    if (!IsDeserializing)
                    {
                        // A loaded Session with a different key is dropped, and FixupSession takes
                        // this poll out of that session's Polls. A matching Session is kept, which
                        // is what lets FixupSession call this setter without undoing its own work.
                        if (Session != null && Session.SessionId != value)
                        {
                            Session = null;
                        }
                    }
                    _sessionId = value;
                    OnPropertyChanged("SessionId");
                }
            }
        }
        private int _sessionId;
    
        [DataMember()]
        public string PollType
        {
            get
            {
                return _pollType;
            }
            set
            {
                // String comparison is by value, so assigning identical text raises no event and
                // does not mark the poll Modified.
                if (_pollType != value)
                {
                    _pollType = value;
                    OnPropertyChanged("PollType");
                }
            }
        }
        private string _pollType;
    
        [DataMember()]
        public Nullable<DateTime> TimeOpened
        {
            get
            {
                return _timeOpened;
            }
            set
            {
                // The lifted != treats two nulls as equal and null versus a value as different, so
                // clearing a set time still counts as a change.
                if (_timeOpened != value)
                {
                    _timeOpened = value;
                    OnPropertyChanged("TimeOpened");
                }
            }
        }
        private Nullable<DateTime> _timeOpened;
    
        [DataMember()]
        public Nullable<DateTime> TimeClosed
        {
            get
            {
                return _timeClosed;
            }
            set
            {
                if (_timeClosed != value)
                {
                    _timeClosed = value;
                    OnPropertyChanged("TimeClosed");
                }
            }
        }
        private Nullable<DateTime> _timeClosed;
    
        [DataMember()]
        public bool IsVoid
        {
            get
            {
                return _isVoid;
            }
            set
            {
                if (_isVoid != value)
                {
                    _isVoid = value;
                    OnPropertyChanged("IsVoid");
                }
            }
        }
        private bool _isVoid;
    
        /// <summary>
        /// Optional foreign key to a round. FixupPollRound writes null here when the round
        /// reference is removed, so null pairs with a null PollRound.
        /// </summary>
        [DataMember()]
        public Nullable<int> PollRoundId
        {
            get
            {
                return _pollRoundId;
            }
            set
            {
                if (_pollRoundId != value)
                {
                    // The previous key is recorded before the round check, because that check can
                    // re-enter this setter.
                    ChangeTracker.RecordOriginalValue("PollRoundId", _pollRoundId);
                    if (!IsDeserializing)
                    {
                        if (PollRound != null)
                        {
                            // This compares an int with an int?, so a loaded round never equals
                            // null, and setting the key to null also drops the round. Example:
                            // with round 4 loaded, setting 9 clears PollRound. Its fixup re-enters
                            // this setter with null, still seeing 4 as the old value. This call
                            // then stores 9, so the key ends at 9 and PollRound is null.
                            if (PollRound.PollRoundId != value)
                            {
                                PollRound = null;
                            }
                        }
                    }
                    _pollRoundId = value;
                    OnPropertyChanged("PollRoundId");
                }
            }
        }
        private Nullable<int> _pollRoundId;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Reference to the owning session. The new value is stored before FixupSession runs, so
        /// the fixup reads the new partner from the property and the old one from its argument.
        /// </summary>
        [DataMember()]
        public Session Session
        {
            get { return _session; }
            set
            {
                if (!ReferenceEquals(_session, value))
                {
                    var previousValue = _session;
                    _session = value;
                    // Fixup happens before the event, so handlers already see a matching SessionId
                    // and updated Polls lists.
                    FixupSession(previousValue);
                    OnNavigationPropertyChanged("Session");
                }
            }
        }
        private Session _session;
    
        /// <summary>
        /// The collection is created lazily on first read and hooked to FixupVoteResponses, so the
        /// getter never returns null and every add or remove is synced.
        /// </summary>
        [DataMember()]
        public TrackableCollection<VoteResponse> VoteResponses
        {
            get
            {
                if (_voteResponses == null)
                {
                    _voteResponses = new TrackableCollection<VoteResponse>();
                    _voteResponses.CollectionChanged += FixupVoteResponses;
                }
                return _voteResponses;
            }
            set
            {
                if (!ReferenceEquals(_voteResponses, value))
                {
                    // The whole collection cannot be swapped while tracking is on, because
                    // assigning a new list raises no CollectionChanged for its items and the
                    // tracker would not see them. Before tracking starts, such as during
                    // deserialization, replacement is allowed.
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    if (_voteResponses != null)
                    {
                        // The old list is unhooked so its later edits stop touching this poll, and
                        // the new list is hooked in its place. A null value leaves the field null
                        // until the getter recreates an empty list.
                        _voteResponses.CollectionChanged -= FixupVoteResponses;
                    }
                    _voteResponses = value;
                    if (_voteResponses != null)
                    {
                        _voteResponses.CollectionChanged += FixupVoteResponses;
                    }
                    OnNavigationPropertyChanged("VoteResponses");
                }
            }
        }
        private TrackableCollection<VoteResponse> _voteResponses;
    
        /// <summary>
        /// Reference to the vote action. Same order as Session: store, fix up the previous and new
        /// sides, then notify.
        /// </summary>
        [DataMember()]
        public VoteAction VoteAction
        {
            get { return _voteAction; }
            set
            {
                if (!ReferenceEquals(_voteAction, value))
                {
                    var previousValue = _voteAction;
                    _voteAction = value;
                    FixupVoteAction(previousValue);
                    OnNavigationPropertyChanged("VoteAction");
                }
            }
        }
        private VoteAction _voteAction;
    
        /// <summary>
        /// Lazily created and hooked exactly like VoteResponses, with the same rule against
        /// replacement while tracking.
        /// </summary>
        [DataMember()]
        public TrackableCollection<ResponseSummary> VoteResponseSummaries
        {
            get
            {
                if (_voteResponseSummaries == null)
                {
                    _voteResponseSummaries = new TrackableCollection<ResponseSummary>();
                    _voteResponseSummaries.CollectionChanged += FixupVoteResponseSummaries;
                }
                return _voteResponseSummaries;
            }
            set
            {
                if (!ReferenceEquals(_voteResponseSummaries, value))
                {
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                    }
    
                    if (_voteResponseSummaries != null)
                    {
                        _voteResponseSummaries.CollectionChanged -= FixupVoteResponseSummaries;
                    }
                    _voteResponseSummaries = value;
                    if (_voteResponseSummaries != null)
                    {
                        _voteResponseSummaries.CollectionChanged += FixupVoteResponseSummaries;
                    }
                    OnNavigationPropertyChanged("VoteResponseSummaries");
                }
            }
        }
        private TrackableCollection<ResponseSummary> _voteResponseSummaries;
    
        /// <summary>
        /// Optional round reference. FixupPollRound keeps PollRoundId in step and also nulls it
        /// when this is set to null.
        /// </summary>
        [DataMember()]
        public PollRound PollRound
        {
            get
            {
                return _pollRound;
            }
            set
            {
                if (!ReferenceEquals(_pollRound, value))
                {
                    var previousValue = _pollRound;
                    _pollRound = value;
                    FixupPollRound(previousValue);
                    OnNavigationPropertyChanged("PollRound");
                }
            }
        }
        private PollRound _pollRound;

        #endregion
        #region ChangeTracking
    
        #region Change Tracking
    
        /// <summary>
        /// A scalar change moves the object to Modified unless it is Added or Deleted, so a new row
        /// still counts as an insert and a deleted row as a delete. Reading ChangeTracker here
        /// creates the tracker on first use.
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
        /// Only raises the event. A reference change does not mark the object Modified by itself;
        /// the foreign-key setter does that when the copied key actually differs.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The public event is implemented explicitly over a private field, so the field can carry
        /// the NonSerialized attribute below.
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
        /// Subscribers are kept out of binary serialization, so a deserialized entity starts with
        /// no PropertyChanged handlers.
        /// </summary>
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;
    
        #endregion

        #region ChangeTracker
    
        /// <summary>
        /// The tracker is serialized with the entity and created lazily. Both the getter and the
        /// setter subscribe HandleObjectStateChanging, so a tracker that comes from deserialization
        /// or from a caller still triggers link clearing on delete.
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
                // The handler is detached from a replaced tracker, so that tracker's later state
                // changes no longer clear this poll's links.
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
    
        #endregion

        /// <summary>
        /// When the tracker's state becomes Deleted, every link is cleared, so the deleted poll
        /// leaves its partners' collections.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
    
        /// <summary>
        /// When attached to another object's ObjectStateChanging event, this marks the poll Deleted
        /// whenever that object moves to Deleted.
        /// </summary>
        internal void HandleCascadeDelete(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                this.MarkAsDeleted();
            }
        }
    
        #endregion
        #region Association Fixup
    
        private void FixupSession(Session previousValue)
        {
            // During deserialization neither side is touched, so links stay exactly as they were
            // read.
            if (IsDeserializing)
            {
                return;
            }
    
            // The poll is removed from the previous session's list only if it is still there. That
            // guard stops a loop when the session's side started the change.
            if (previousValue != null && previousValue.Polls.Contains(this))
            {
                previousValue.Polls.Remove(this);
            }
    
            if (Session != null)
            {
                // The Contains check prevents a second Add when this call came from the session
                // adding the poll to its own list.
                if (!Session.Polls.Contains(this))
                {
                    Session.Polls.Add(this);
                }
                if (SessionId != Session.SessionId)
                {
                    // The partner's key is copied through the SessionId setter, which records the
                    // old key and marks the poll Modified. The setter's mismatch check sees the
                    // same key and keeps the reference.
                    SessionId = Session.SessionId;
                }
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                // Returning to the reference stored as original removes the stored entry, so A to
                // B and back to A leaves no recorded change. Otherwise the previous reference is
                // handed to RecordOriginalValue.
                if (ChangeTracker.OriginalValues.ContainsKey("Session")
                    && ChangeTracker.OriginalValues["Session"] == Session)
                {
                    ChangeTracker.OriginalValues.Remove("Session");
                }
                else
                {
                    ChangeTracker.RecordOriginalValue("Session", previousValue);
                }
                if (Session != null && !Session.ChangeTracker.ChangeTrackingEnabled)
                {
                    // A newly linked session starts tracking too, so its later edits are recorded.
                    Session.StartTracking();
                }
            }
        }
    
        private void FixupVoteAction(VoteAction previousValue)
        {
            // Same flow as FixupSession, applied to VoteAction, its Polls list and ActionId.
            if (IsDeserializing)
            {
                return;
            }
    
            if (previousValue != null && previousValue.Polls.Contains(this))
            {
                previousValue.Polls.Remove(this);
            }
    
            if (VoteAction != null)
            {
                if (!VoteAction.Polls.Contains(this))
                {
                    VoteAction.Polls.Add(this);
                }
                if (ActionId != VoteAction.ActionId)
                {
                    // Copies the action's key through the ActionId setter. Clearing the action
                    // leaves ActionId as it was, because the key is a non-nullable int.
                    ActionId = VoteAction.ActionId;
                }
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("VoteAction")
                    && ChangeTracker.OriginalValues["VoteAction"] == VoteAction)
                {
                    ChangeTracker.OriginalValues.Remove("VoteAction");
                }
                else
                {
                    // Records or cancels the original VoteAction, as FixupSession does for
                    // Session.
                    ChangeTracker.RecordOriginalValue("VoteAction", previousValue);
                }
                if (VoteAction != null && !VoteAction.ChangeTracker.ChangeTrackingEnabled)
                {
                    VoteAction.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Works like the other reference fixups, but clearing the round also nulls PollRoundId
        /// unless skipKeys is true.
        /// </summary>
        private void FixupPollRound(PollRound previousValue, bool skipKeys = false)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (previousValue != null && previousValue.Polls.Contains(this))
            {
                previousValue.Polls.Remove(this);
            }
    
            if (PollRound != null)
            {
                // Example: round.Polls.Add(poll) raises the round's FixupPolls, which sets
                // poll.PollRound = round. This method then finds the poll already in round.Polls
                // and skips a second Add, which ends the round trip.
                if (!PollRound.Polls.Contains(this))
                {
                    PollRound.Polls.Add(this);
                }
                if (PollRoundId != PollRound.PollRoundId)
                {
                    // Assigns the round's key through the PollRoundId setter. Because the round is
                    // already set to this same key, the setter's mismatch check keeps it.
                    PollRoundId = PollRound.PollRoundId;
                }
            }
            else if (!skipKeys)
            {
                // The key is nullable, so removing the round also empties it. The Session and
                // VoteAction keys are ints and keep their last value.
                PollRoundId = null;
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("PollRound")
                    && ChangeTracker.OriginalValues["PollRound"] == PollRound)
                {
                    ChangeTracker.OriginalValues.Remove("PollRound");
                }
                else
                {
                    // Records or cancels the original round in the same way as Session and
                    // VoteAction.
                    ChangeTracker.RecordOriginalValue("PollRound", previousValue);
                }
                if (PollRound != null && !PollRound.ChangeTracker.ChangeTrackingEnabled)
                {
                    PollRound.StartTracking();
                }
            }
        }
    
        /// <summary>
        /// Runs on every add to or remove from VoteResponses. It is skipped entirely while
        /// deserializing.
        /// </summary>
        private void FixupVoteResponses(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (VoteResponse item in e.NewItems)
                {
                    // Points each added response at this poll, so the collection side and the
                    // reference side agree.
                    item.Poll = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // An untracked item starts tracking before its addition is recorded, so
                        // its own later edits are captured as well.
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("VoteResponses", item);
                    }
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (VoteResponse item in e.OldItems)
                {
                    // The reference is cleared only if it still points here, so a response already
                    // moved to another poll keeps that link.
                    if (ReferenceEquals(item.Poll, this))
                    {
                        item.Poll = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        // The removal is recorded even when the item's Poll already pointed
                        // elsewhere.
                        ChangeTracker.RecordRemovalFromCollectionProperties("VoteResponses", item);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same handling as FixupVoteResponses, applied to ResponseSummary items and their Poll
        /// reference.
        /// </summary>
        private void FixupVoteResponseSummaries(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (e.NewItems != null)
            {
                foreach (ResponseSummary item in e.NewItems)
                {
                    item.Poll = this;
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        if (!item.ChangeTracker.ChangeTrackingEnabled)
                        {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("VoteResponseSummaries", item);
                    }
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (ResponseSummary item in e.OldItems)
                {
                    if (ReferenceEquals(item.Poll, this))
                    {
                        item.Poll = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("VoteResponseSummaries", item);
                    }
                }
            }
        }

        #endregion
    
        /// <summary>
        /// Raised before members are filled. The flag makes the key setters and all fixups leave
        /// links untouched until the graph is complete.
        /// </summary>
        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }
    
        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // This is used to make sure that we don't start change tracking until the object graph has been fully materialized by WCF.
            IsDeserializing = false;
            // Tracking is switched on for every deserialized poll. From here on, key properties
            // throw unless the state is Added, and whole collections can no longer be replaced.
            ChangeTracker.ChangeTrackingEnabled = true;
        }
        /// <summary>
        /// Only the two serialization callbacks change this value.
        /// </summary>
        protected bool IsDeserializing { get; private set; }
        /// <summary>
        /// Runs when the poll is marked Deleted. Nulling each reference goes through its setter and
        /// fixup, which takes the poll out of that partner's list and, for the round, also nulls
        /// PollRoundId.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            Session = null;
            VoteResponses.Clear();
            VoteAction = null;
            VoteResponseSummaries.Clear();
            PollRound = null;
        }
    }
    
    /// <summary>
    /// Round entity that groups polls. Only the Poll side holds the link key (PollRoundId), so this
    /// class has no foreign keys of its own.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(Poll))]
    public class PollRound : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties
    
        /// <summary>
        /// Key property, with the same Added-only rule as Poll.PollId.
        /// </summary>
        [DataMember()]
        public int PollRoundId
        {
            get
            {
                return _pollRoundId;
            }
            set
            {
                if (_pollRoundId != value)
                {
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'PollRoundId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _pollRoundId = value;
                    OnPropertyChanged("PollRoundId");
                }
            }
        }
        private int _pollRoundId;
    
        [DataMember()]
        public Nullable<DateTime> TimeOpened
        {
            get
            {
                return _timeOpened;
            }
            set
            {
                // The lifted != makes null-to-null no change and null-to-value a change.
                if (_timeOpened != value)
                {
                    _timeOpened = value;
                    OnPropertyChanged("TimeOpened");
                }
            }
        }
        private Nullable<DateTime> _timeOpened;
    
        [DataMember()]
        public Nullable<DateTime> TimeClosed
        {
            get
            {
                return _timeClosed;
            }
            set
            {
                if (_timeClosed != value)
                {
                    _timeClosed = value;
                    OnPropertyChanged("TimeClosed");
                }
            }
        }
        private Nullable<DateTime> _timeClosed;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// The collection is created lazily and hooked to FixupPolls, so every add or remove
        /// updates the poll's PollRound and PollRoundId.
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
                    // The list cannot be replaced once tracking is on, because assigning it would
                    // add or drop polls without any record.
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
    
        #region Change Tracking
    
        /// <summary>
        /// Same state rule as Poll: anything but Added or Deleted becomes Modified.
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
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;
    
        #endregion

        #region ChangeTracker
    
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
    
        #endregion

        /// <summary>
        /// Deleting the round clears Polls, which is its only link.
        /// </summary>
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
    
        /// <summary>
        /// When attached to another object's state event, this marks the round Deleted along with
        /// that object.
        /// </summary>
        internal void HandleCascadeDelete(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                this.MarkAsDeleted();
            }
        }
    
        #endregion
        #region Association Fixup
    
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
                    // Setting item.PollRound runs Poll.FixupPollRound, which also handles the
                    // poll's old round. Example: a poll in round 3 is added to round 8's Polls.
                    // Round 3's Polls then loses it, round 3's FixupPolls sees PollRound is round
                    // 8 and leaves it, and the poll's PollRoundId becomes 8.
                    item.PollRound = this;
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
                    // This guard is what stops the old round in the example above from undoing the
                    // new link.
                    if (ReferenceEquals(item.PollRound, this))
                    {
                        item.PollRound = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled)
                    {
                        ChangeTracker.RecordRemovalFromCollectionProperties("Polls", item);
                    }
                }
            }
        }

        #endregion
    
        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }
    
        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // This is used to make sure that we don't start change tracking until the object graph has been fully materialized by WCF.
            IsDeserializing = false;
            // Tracking starts only after the whole graph is read, so the links set by the
            // serializer are never recorded as edits.
            ChangeTracker.ChangeTrackingEnabled = true;
        }
        protected bool IsDeserializing { get; private set; }
        /// <summary>
        /// Runs when the round is marked Deleted.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
            Polls.Clear();
        }
    }
    
    /// <summary>
    /// A Response subtype that adds a link to a RegistrationAction. ActionId, ChangeTracker,
    /// IsDeserializing and the base link clearing are inherited.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [KnownType(typeof(RegistrationAction))]
    public class RegistrationResponse : global::Talrelia.Data.Response, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Navigation Properties
    
        [DataMember()]
        public RegistrationAction RegistrationAction
        {
            get { return _registrationAction; }
            set
            {
                if (!ReferenceEquals(_registrationAction, value))
                {
                    var previousValue = _registrationAction;
                    _registrationAction = value;
                    FixupRegistrationAction(previousValue);
                    OnNavigationPropertyChanged("RegistrationAction");
                }
            }
        }
        private RegistrationAction _registrationAction;

        #endregion

        #region Association Fixup
    
        /// <summary>
        /// Mirrors Poll.FixupVoteAction. It moves this response between the actions'
        /// RegistrationResponses lists and copies the action's key into ActionId. Setting the
        /// action to null leaves ActionId unchanged.
        /// </summary>
        private void FixupRegistrationAction(RegistrationAction previousValue)
        {
            if (IsDeserializing)
            {
                return;
            }
    
            if (previousValue != null && previousValue.RegistrationResponses.Contains(this))
            {
                previousValue.RegistrationResponses.Remove(this);
            }
    
            if (RegistrationAction != null)
            {
                if (!RegistrationAction.RegistrationResponses.Contains(this))
                {
                    RegistrationAction.RegistrationResponses.Add(this);
                }
                if (ActionId != RegistrationAction.ActionId)
                {
                    // Goes through the inherited ActionId setter, so that setter's own rules and
                    // change notification apply to the copied key.
                    ActionId = RegistrationAction.ActionId;
                }
            }
    
            if (ChangeTracker.ChangeTrackingEnabled)
            {
                if (ChangeTracker.OriginalValues.ContainsKey("RegistrationAction")
                    && ChangeTracker.OriginalValues["RegistrationAction"] == RegistrationAction)
                {
                    ChangeTracker.OriginalValues.Remove("RegistrationAction");
                }
                else
                {
                    // Records the previous action, unless the reference has returned to the stored
                    // original, in which case the stored entry is removed.
                    ChangeTracker.RecordOriginalValue("RegistrationAction", previousValue);
                }
                if (RegistrationAction != null && !RegistrationAction.ChangeTracker.ChangeTrackingEnabled)
                {
                    RegistrationAction.StartTracking();
                }
            }
        }

        #endregion
        /// <summary>
        /// The base runs first so the links inherited from Response are cleared, then the
        /// RegistrationAction link is dropped; its fixup removes this response from that action's
        /// list.
        /// </summary>
        protected override void ClearNavigationProperties()
        {
            base.ClearNavigationProperties();
            RegistrationAction = null;
        }
    }
    
    /// <summary>
    /// Flat report row with no links. ActionId and Response both act as key properties, and
    /// PersonId is optional. Delete handling finds nothing to clear.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    public class ReportByGroupMembership : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
    {
        #region Primitive Properties
    
        [DataMember()]
        public int ActionId
        {
            get
            {
                return _actionId;
            }
            set
            {
                if (_actionId != value)
                {
                    // Frozen once tracking is on, unless the row is Added.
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
        public string Response
        {
            get
            {
                return _response;
            }
            set
            {
                if (_response != value)
                {
                    // Response is also part of the key. Because string != compares exactly, even a
                    // change in letter case counts as a key change and throws once tracked.
                    if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
                    {
                        throw new InvalidOperationException("The property 'Response' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
                    }
                    _response = value;
                    OnPropertyChanged("Response");
                }
            }
        }
        private string _response;
    
        [DataMember()]
        public Nullable<int> PersonId
        {
            get
            {
                return _personId;
            }
            set
            {
                // Lifted != on int?: null to null raises nothing, while null to a value or a value
                // to null marks the row Modified.
                if (_personId != value)
                {
                    _personId = value;
                    OnPropertyChanged("PersonId");
                }
            }
        }
        private Nullable<int> _personId;

        #endregion
        #region ChangeTracking
    
        #region Change Tracking
    
        /// <summary>
        /// Same state rule as the other entities: any state but Added or Deleted becomes Modified.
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
        /// Present for the same event pattern as the other entities, although this class has no
        /// reference properties that would raise it.
        /// </summary>
        protected virtual void OnNavigationPropertyChanged(String propertyName)
        {
            if (_propertyChanged != null)
            {
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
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
        [field:NonSerializedAttribute()]
        private event PropertyChangedEventHandler _propertyChanged;
    
        #endregion

        #region ChangeTracker
    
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
    
        #endregion

        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                ClearNavigationProperties();
            }
        }
    
        /// <summary>
        /// When attached to another object's state event, this marks the row Deleted along with
        /// that object.
        /// </summary>
        internal void HandleCascadeDelete(object sender, ObjectStateChangingEventArgs e)
        {
            if (e.NewState == ObjectState.Deleted)
            {
                this.MarkAsDeleted();
            }
        }
    
        #endregion
    
        [OnDeserializing()]
        public void OnDeserializingMethod(StreamingContext context)
        {
            IsDeserializing = true;
        }
    
        [OnDeserialized()]
        public void OnDeserializedMethod(StreamingContext context)
        {
            // This is used to make sure that we don't start change tracking until the object graph has been fully materialized by WCF.
            IsDeserializing = false;
            // As with the other entities, tracking is enabled only after deserialization
            // completes, which also freezes both key properties.
            ChangeTracker.ChangeTrackingEnabled = true;
        }
        protected bool IsDeserializing { get; private set; }
        /// <summary>
        /// Empty because the row has no links. Derived types can override it to clear their own
        /// links.
        /// </summary>
        protected virtual void ClearNavigationProperties()
        {
        }
    }

    #endregion

    
}
