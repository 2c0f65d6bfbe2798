/*
 * A serializable message entity that tracks its own changes and keeps its links to related records
 * consistent in both directions. Scalar setters call OnPropertyChanged, which flips the tracker
 * state to Modified. Foreign-key setters also save the old key and drop any linked object whose
 * key no longer matches. Navigation setters store the new reference first and then run a Fixup
 * method. That method updates the other side's collection or back-reference, copies the key across
 * and records the original reference. IsDeserializing, set by the serialization callbacks,
 * suspends all of this until OnDeserializedMethod turns tracking on. Deletion clears every link,
 * and subscribed dependents delete themselves along with the message.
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
    /// IsReference = true makes the data contract serializer write each object once and refer back
    /// to it. This is needed because a message and the related objects whose Messages collections
    /// hold it point at each other. The KnownType list lets the serializer resolve those related
    /// types in the graph.
    /// </summary>
    [Serializable]
	[DataContract(IsReference = true)]
	[KnownType(typeof(Identity))]
	[KnownType(typeof(Session))]
	[KnownType(typeof(MessageAction))]
	[KnownType(typeof(Person))]
	[KnownType(typeof(MessageAudienceDisplay))]
	[KnownType(typeof(MessageAudienceDisplayQueue))]
	[KnownType(typeof(MessageFolder))]
	public class Message : EntityBase, IObjectWithChangeTracker, INotifyPropertyChanged
	{
		/// <summary>
		/// Replaces or appends by MessageId: every item of messages2 ends up in messages1, and a
		/// message with the same id is taken out first. For example, messages1 [A(1), B(2)] merged
		/// with messages2 [B'(2), C(3)] gives [A, B', C]. The replacement moves to the end rather
		/// than taking the old position. Which copy is newer is never checked; messages2 always
		/// wins.
		/// </summary>
		public static void Merge(List<Message> messages1, List<Message> messages2)
		{
		    foreach (var message2 in messages2)
		    {
                // Deferred query, run once by Count and again by First. Only the first match is
                // removed, so if messages1 held two entries with the same id, one would survive.
                // If messages2 repeats an id, each later copy removes the earlier one, so only the
                // last is kept.
                var local = messages1.Where(m => m.MessageId == message2.MessageId);
                if (local.Count() > 0)
                {
                    messages1.Remove(local.First());
                }
		        messages1.Add(message2);
		    }
		}
		#region Primitive Properties
	
		[DataMember]
		public int MessageId
		{
			get { return _messageId; }
			set
			{
				if (_messageId != value)
				{
					// The key may change only while tracking is off or the entity is still Added.
					// A tracked Unchanged or Modified message throws here, before any field is
					// touched.
					if (ChangeTracker.ChangeTrackingEnabled && ChangeTracker.State != ObjectState.Added)
					{
						throw new InvalidOperationException("The property 'MessageId' is part of the object's key and cannot be changed. Changes to key properties can only be made when the object is not being tracked or is in the Added state.");
					}
					_messageId = value;
					OnPropertyChanged("MessageId");
				}
			}
		}
		private int _messageId;
	
		[DataMember]
		public int ActionId
		{
			get { return _actionId; }
			set
			{
				if (_actionId != value)
				{
					// The current key is passed to the tracker before it is overwritten, so the
					// tracker is handed the value the message had before this change.
					ChangeTracker.RecordOriginalValue("ActionId", _actionId);
					// During deserialization the navigation properties and keys arrive in no set
					// order, so clearing a reference here could wrongly drop one that was just
					// read.
					if (!IsDeserializing)
					{
						// Keeps the reference and the key from contradicting each other. Clearing
						// MessageAction runs FixupMessageAction, which leaves ActionId alone, and
						// then the new value is stored.
						if (MessageAction != null && MessageAction.ActionId != value)
						{
							MessageAction = null;
						}
					}
					_actionId = value;
					OnPropertyChanged("ActionId");
				}
			}
		}
		private int _actionId;
	
		[DataMember]
		public int SessionId
		{
			get { return _sessionId; }
			set
			{
				if (_sessionId != value)
				{
					ChangeTracker.RecordOriginalValue("SessionId", _sessionId);
					if (!IsDeserializing)
					{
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
	
		[DataMember]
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
						// Clearing Identity runs FixupIdentity, which sets IdentityId to null
						// through this same setter. The next line then overwrites that with the
						// new value. Tracing 5 to 7: the nested call stores null, then 7 is
						// stored. The clearing therefore has to come before the assignment.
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
	
		[DataMember]
		public Nullable<int> PersonId
		{
			get { return _personId; }
			set
			{
				if (_personId != value)
				{
					ChangeTracker.RecordOriginalValue("PersonId", _personId);
					if (!IsDeserializing)
					{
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
	
		/// <summary>
		/// Plain scalar, like the ones below it: no original value is recorded, and the only
		/// tracking effect is the Modified state set in OnPropertyChanged.
		/// </summary>
		[DataMember]
		public int MessageNo
		{
			get { return _messageNo; }
			set
			{
				if (_messageNo != value)
				{
					_messageNo = value;
					OnPropertyChanged("MessageNo");
				}
			}
		}
		private int _messageNo;
	
		[DataMember]
		public string MessageText
		{
			get { return _messageText; }
			set
			{
				if (_messageText != value)
				{
					_messageText = value;
					OnPropertyChanged("MessageText");
				}
			}
		}
		private string _messageText;
	
		[DataMember]
		public System.DateTime TimeCreated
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
		private System.DateTime _timeCreated;
	
		[DataMember]
		public bool IsRead
		{
			get { return _isRead; }
			set
			{
				if (_isRead != value)
				{
					_isRead = value;
					OnPropertyChanged("IsRead");
				}
			}
		}
		private bool _isRead;
	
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
	
		[DataMember]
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
	
		[DataMember]
		public Nullable<int> Priority
		{
			get { return _priority; }
			set
			{
				if (_priority != value)
				{
					_priority = value;
					OnPropertyChanged("Priority");
				}
			}
		}
		private Nullable<int> _priority;
	
		[DataMember]
		public Nullable<int> MessageFolderId
		{
			get { return _messageFolderId; }
			set
			{
				if (_messageFolderId != value)
				{
					ChangeTracker.RecordOriginalValue("MessageFolderId", _messageFolderId);
					if (!IsDeserializing)
					{
						// As with IdentityId, clearing MessageFolder makes FixupMessageFolder
						// briefly set this key to null before the new value is written.
						if (MessageFolder != null && MessageFolder.MessageFolderId != value)
						{
							MessageFolder = null;
						}
					}
					_messageFolderId = value;
					OnPropertyChanged("MessageFolderId");
				}
			}
		}
		private Nullable<int> _messageFolderId;

		#endregion
		#region Navigation Properties
	
		[DataMember]
		public Identity Identity
		{
			get { return _identity; }
			set
			{
				if (!ReferenceEquals(_identity, value))
				{
					// The field is updated before the fixup runs, so the fixup reads the new
					// object through the property and gets the old one as its argument.
					var previousValue = _identity;
					_identity = value;
					FixupIdentity(previousValue);
					OnNavigationPropertyChanged("Identity");
				}
			}
		}
		private Identity _identity;
	
		[DataMember]
		public Session Session
		{
			get { return _session; }
			set
			{
				if (!ReferenceEquals(_session, value))
				{
					var previousValue = _session;
					_session = value;
					FixupSession(previousValue);
					OnNavigationPropertyChanged("Session");
				}
			}
		}
		private Session _session;
	
		[DataMember]
		public MessageAction MessageAction
		{
			get { return _messageAction; }
			set
			{
				if (!ReferenceEquals(_messageAction, value))
				{
					var previousValue = _messageAction;
					_messageAction = value;
					FixupMessageAction(previousValue);
					OnNavigationPropertyChanged("MessageAction");
				}
			}
		}
		private MessageAction _messageAction;
	
		[DataMember]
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
	
		[DataMember]
		public MessageAudienceDisplay MessageAudienceDisplay
		{
			get { return _messageAudienceDisplay; }
			set
			{
				if (!ReferenceEquals(_messageAudienceDisplay, value))
				{
					var previousValue = _messageAudienceDisplay;
					_messageAudienceDisplay = value;
					FixupMessageAudienceDisplay(previousValue);
					OnNavigationPropertyChanged("MessageAudienceDisplay");
				}
			}
		}
		private MessageAudienceDisplay _messageAudienceDisplay;
	
		[DataMember]
		public TrackableCollection<MessageAudienceDisplayQueue> MessageAudienceDisplayQueue
		{
			get
			{
				// Created on first read with the fixup handler attached, so adding to or removing
				// from the collection always keeps the items' Message links in step.
				if (_messageAudienceDisplayQueue == null)
				{
					_messageAudienceDisplayQueue = new TrackableCollection<MessageAudienceDisplayQueue>();
					_messageAudienceDisplayQueue.CollectionChanged += FixupMessageAudienceDisplayQueue;
				}
				return _messageAudienceDisplayQueue;
			}
			set
			{
				if (!ReferenceEquals(_messageAudienceDisplayQueue, value))
				{
					// Swapping the whole collection is allowed only while tracking is off. This
					// setter does not record per-item additions or removals, so a swap under
					// tracking would go unrecorded.
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
					}
					// Moves the collection-change handler and each item's cascade-delete
					// subscription from the old collection to the new one. The items' Message
					// property is not changed.
					if (_messageAudienceDisplayQueue != null)
					{
						_messageAudienceDisplayQueue.CollectionChanged -= FixupMessageAudienceDisplayQueue;
						foreach (var item in _messageAudienceDisplayQueue)
						{
							ChangeTracker.ObjectStateChanging -= item.HandleCascadeDelete;
						}
					}
					_messageAudienceDisplayQueue = value;
					if (_messageAudienceDisplayQueue != null)
					{
						_messageAudienceDisplayQueue.CollectionChanged += FixupMessageAudienceDisplayQueue;
						foreach (var item in _messageAudienceDisplayQueue)
						{
							ChangeTracker.ObjectStateChanging += item.HandleCascadeDelete;
						}
					}
					OnNavigationPropertyChanged("MessageAudienceDisplayQueue");
				}
			}
		}
		private TrackableCollection<MessageAudienceDisplayQueue> _messageAudienceDisplayQueue;
	
		[DataMember]
		public MessageFolder MessageFolder
		{
			get { return _messageFolder; }
			set
			{
				if (!ReferenceEquals(_messageFolder, value))
				{
					var previousValue = _messageFolder;
					_messageFolder = value;
					FixupMessageFolder(previousValue);
					OnNavigationPropertyChanged("MessageFolder");
				}
			}
		}
		private MessageFolder _messageFolder;

		#endregion
		#region ChangeTracking
	
		protected override void OnPropertyChanged(String propertyName)
		{
			// Added and Deleted are kept as they are, so editing a new or deleted message does not
			// turn it into Modified. Every other state becomes Modified.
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
		/// Reference changes only raise the notification. Their tracking is done by the Fixup
		/// methods, not through the object state.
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
			add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
		}
        /// <summary>
        /// NonSerialized on the backing field keeps listeners out of binary serialization of this
        /// [Serializable] type.
        /// </summary>
        [field: NonSerialized]
		private event PropertyChangedEventHandler _propertyChanged;
		
		[DataMember]
		public ObjectChangeTracker ChangeTracker
		{
			get
			{
				// Created lazily, so reading ChangeTracker never returns null, and the delete
				// handler is attached at creation.
				if (_changeTracker == null)
				{
					_changeTracker = new ObjectChangeTracker();
					_changeTracker.ObjectStateChanging += HandleObjectStateChanging;
				}
				return _changeTracker;
			}
			set
			{
				// Replacing the tracker moves the delete handler to the new instance so the old
				// tracker no longer drives this message.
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
			// On deletion every link is cleared, which removes this message from its related
			// objects' collections and detaches its dependents.
			if (e.NewState == ObjectState.Deleted)
			{
				ClearNavigationProperties();
			}
		}
		/// <summary>
		/// Attached to another object's tracker events. When that object moves to Deleted, this
		/// message marks itself deleted as well.
		/// </summary>
		internal void HandleCascadeDelete(object sender, ObjectStateChangingEventArgs e)
		{
			if (e.NewState == ObjectState.Deleted)
			{
				this.MarkAsDeleted();
			}
		}
		protected bool IsDeserializing { get; private set; }

		[OnDeserializing]
		public void OnDeserializingMethod(StreamingContext context)
		{
			// Suppresses key-to-reference clearing and all fixups while the serializer fills in
			// fields.
			IsDeserializing = true;
		}

		[OnDeserialized]
		public void OnDeserializedMethod(StreamingContext context)
		{
			IsDeserializing = false;
			// Tracking is switched on after every deserialization, whatever its setting was when
			// the message was serialized.
			ChangeTracker.ChangeTrackingEnabled = true;
		}

		protected virtual void ClearNavigationProperties()
		{
			// Each assignment goes through its setter, so every reference is unlinked by its Fixup
			// method. The collection is emptied through Clear, which reaches its own fixup
			// handler.
			Identity = null;
			Session = null;
			MessageAction = null;
			Person = null;
			MessageAudienceDisplay = null;
			MessageAudienceDisplayQueue.Clear();
			MessageFolder = null;
		}

		#endregion
		#region Association Fixup
	
		/// <summary>
		/// skipKeys lets a caller clear the reference while keeping IdentityId. With the default
		/// false, clearing the reference also nulls the key.
		/// </summary>
		private void FixupIdentity(Identity previousValue, bool skipKeys = false)
		{
			if (IsDeserializing)
			{
				return;
			}
	
			if (previousValue != null && previousValue.Messages.Contains(this))
			{
				previousValue.Messages.Remove(this);
			}
	
			if (Identity != null)
			{
				if (!Identity.Messages.Contains(this))
				{
					Identity.Messages.Add(this);
				}
				IdentityId = Identity.IdentityId;
			}
			else if (!skipKeys)
			{
				IdentityId = null;
			}
	
			if (ChangeTracker.ChangeTrackingEnabled)
			{
				// Restoring the recorded original erases the entry instead of recording again. For
				// example, changing A to B records A; changing B back to A finds A recorded and
				// removes it, leaving no net change.
				if (ChangeTracker.OriginalValues.ContainsKey("Identity")
					&& ChangeTracker.OriginalValues["Identity"] == Identity)
				{
					ChangeTracker.OriginalValues.Remove("Identity");
				}
				else
				{
					ChangeTracker.RecordOriginalValue("Identity", previousValue);
				}
				// A newly linked object starts tracking so that later changes to it are recorded
				// along with this message's.
				if (Identity != null && !Identity.ChangeTracker.ChangeTrackingEnabled)
				{
					Identity.StartTracking();
				}
			}
		}
	
		private void FixupSession(Session previousValue)
		{
			if (IsDeserializing)
			{
				return;
			}
	
			if (previousValue != null && previousValue.Messages.Contains(this))
			{
				previousValue.Messages.Remove(this);
			}
	
			// There is no branch that clears the key: SessionId is a non-nullable int, so removing
			// Session leaves the last SessionId in place.
			if (Session != null)
			{
				if (!Session.Messages.Contains(this))
				{
					Session.Messages.Add(this);
				}
				SessionId = Session.SessionId;
			}
	
			if (ChangeTracker.ChangeTrackingEnabled)
			{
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
					Session.StartTracking();
				}
			}
		}
	
		private void FixupMessageAction(MessageAction previousValue)
		{
			if (IsDeserializing)
			{
				return;
			}
	
			if (previousValue != null && previousValue.Messages.Contains(this))
			{
				previousValue.Messages.Remove(this);
			}
	
			// As with Session, ActionId is non-nullable and keeps its value when the reference is
			// cleared.
			if (MessageAction != null)
			{
				if (!MessageAction.Messages.Contains(this))
				{
					MessageAction.Messages.Add(this);
				}
				ActionId = MessageAction.ActionId;
			}
	
			if (ChangeTracker.ChangeTrackingEnabled)
			{
				if (ChangeTracker.OriginalValues.ContainsKey("MessageAction")
					&& ChangeTracker.OriginalValues["MessageAction"] == MessageAction)
				{
					ChangeTracker.OriginalValues.Remove("MessageAction");
				}
				else
				{
					ChangeTracker.RecordOriginalValue("MessageAction", previousValue);
				}
				if (MessageAction != null && !MessageAction.ChangeTracker.ChangeTrackingEnabled)
				{
					MessageAction.StartTracking();
				}
			}
		}
	
		private void FixupPerson(Person previousValue, bool skipKeys = false)
		{
			if (IsDeserializing)
			{
				return;
			}
	
			if (previousValue != null && previousValue.Messages.Contains(this))
			{
				previousValue.Messages.Remove(this);
			}
	
			if (Person != null)
			{
				if (!Person.Messages.Contains(this))
				{
					Person.Messages.Add(this);
				}
				PersonId = Person.PersonId;
			}
			else if (!skipKeys)
			{
				PersonId = null;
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
	
		private void FixupMessageAudienceDisplay(MessageAudienceDisplay previousValue)
		{
			// Cascade-delete subscriptions are moved before the deserialization check. Even during
			// deserialization, the display being linked follows this message into deletion.
			if (previousValue != null)
			{
				ChangeTracker.ObjectStateChanging -= previousValue.HandleCascadeDelete;
			}
	
			if (MessageAudienceDisplay != null)
			{
				ChangeTracker.ObjectStateChanging += MessageAudienceDisplay.HandleCascadeDelete;
			}
			if (IsDeserializing)
			{
				return;
			}
	
			// One-to-one link: the old display is cut loose only if it still points here, and the
			// new one is pointed at this message.
			if (previousValue != null && ReferenceEquals(previousValue.Message, this))
			{
				previousValue.Message = null;
			}
	
			if (MessageAudienceDisplay != null)
			{
				MessageAudienceDisplay.Message = this;
			}
	
			if (ChangeTracker.ChangeTrackingEnabled)
			{
				if (ChangeTracker.OriginalValues.ContainsKey("MessageAudienceDisplay")
					&& ChangeTracker.OriginalValues["MessageAudienceDisplay"] == MessageAudienceDisplay)
				{
					ChangeTracker.OriginalValues.Remove("MessageAudienceDisplay");
				}
				else
				{
					ChangeTracker.RecordOriginalValue("MessageAudienceDisplay", previousValue);
					// A replaced display that was already saved is marked deleted, because it
					// cannot exist without this message. One still in the Added state is just left
					// unlinked.
					if (previousValue != null && previousValue.ChangeTracker.State != ObjectState.Added)
					{
						previousValue.MarkAsDeleted();
					}
				}
				if (MessageAudienceDisplay != null && !MessageAudienceDisplay.ChangeTracker.ChangeTrackingEnabled)
				{
					MessageAudienceDisplay.StartTracking();
				}
			}
		}
	
		private void FixupMessageFolder(MessageFolder previousValue, bool skipKeys = false)
		{
			if (IsDeserializing)
			{
				return;
			}
	
			if (previousValue != null && previousValue.Messages.Contains(this))
			{
				previousValue.Messages.Remove(this);
			}
	
			if (MessageFolder != null)
			{
				if (!MessageFolder.Messages.Contains(this))
				{
					MessageFolder.Messages.Add(this);
				}
				MessageFolderId = MessageFolder.MessageFolderId;
			}
			else if (!skipKeys)
			{
				MessageFolderId = null;
			}
	
			if (ChangeTracker.ChangeTrackingEnabled)
			{
				if (ChangeTracker.OriginalValues.ContainsKey("MessageFolder")
					&& ChangeTracker.OriginalValues["MessageFolder"] == MessageFolder)
				{
					ChangeTracker.OriginalValues.Remove("MessageFolder");
				}
				else
				{
					ChangeTracker.RecordOriginalValue("MessageFolder", previousValue);
				}
				if (MessageFolder != null && !MessageFolder.ChangeTracker.ChangeTrackingEnabled)
				{
					MessageFolder.StartTracking();
				}
			}
		}
	
		private void FixupMessageAudienceDisplayQueue(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsDeserializing)
			{
				return;
			}
	
			if (e.NewItems != null)
			{
				foreach (MessageAudienceDisplayQueue item in e.NewItems)
				{
					// Each added item is linked back to this message. When tracking is on, the
					// item starts tracking and the addition is recorded. It is also subscribed to
					// this message's deletion.
					item.Message = this;
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						if (!item.ChangeTracker.ChangeTrackingEnabled)
						{
							item.StartTracking();
						}
						ChangeTracker.RecordAdditionToCollectionProperties("MessageAudienceDisplayQueue", item);
					}
					ChangeTracker.ObjectStateChanging += item.HandleCascadeDelete;
				}
			}
	
			if (e.OldItems != null)
			{
				foreach (MessageAudienceDisplayQueue item in e.OldItems)
				{
					// The back-reference is cleared only if the item still points here, so an item
					// already moved to another message keeps its new link.
					if (ReferenceEquals(item.Message, this))
					{
						item.Message = null;
					}
					if (ChangeTracker.ChangeTrackingEnabled)
					{
						ChangeTracker.RecordRemovalFromCollectionProperties("MessageAudienceDisplayQueue", item);
						// A removed item that had already been saved is marked deleted. A
						// never-saved item, still Added, is simply dropped.
						if (item.ChangeTracker.State != ObjectState.Added)
						{
							item.MarkAsDeleted();
						}
					}
					// Unsubscribed whether or not tracking is on, matching the unconditional
					// subscription made on add.
					ChangeTracker.ObjectStateChanging -= item.HandleCascadeDelete;
				}
			}
		}

		#endregion
	}
}
