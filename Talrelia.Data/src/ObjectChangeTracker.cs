/*
 * Self-tracking infrastructure used by the generated entities: the per-object change tracker,
 * its state and event, the collection type whose Clear reports each removed item, and the
 * extension methods that start tracking, mark deleted, accept changes and clone.
 */
namespace Talrelia.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Runtime.Serialization;

    public interface IObjectWithChangeTracker
    {
        ObjectChangeTracker ChangeTracker { get; }
    }

    [Flags]
    [DataContract]
    public enum ObjectState
    {
        [EnumMember]
        Unchanged = 0x1,
        [EnumMember]
        Added = 0x2,
        [EnumMember]
        Modified = 0x4,
        [EnumMember]
        Deleted = 0x8
    }

    public class ObjectStateChangingEventArgs : EventArgs
    {
        public ObjectState NewState { get; set; }
    }

    /// <summary>
    /// A new object starts Added. State changes are taken only while tracking is on (or while the
    /// tracker is being deserialized); each is announced by ObjectStateChanging before it happens.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    public class ObjectChangeTracker
    {
        #region Fields

        private ObjectState _objectState = ObjectState.Added;
        private bool _isDeserializing;
        private Dictionary<string, object> _originalValues;
        private Dictionary<string, List<object>> _objectsAddedToCollections;
        private Dictionary<string, List<object>> _objectsRemovedFromCollections;

        #endregion

        #region Events

        [field: NonSerialized]
        public event EventHandler<ObjectStateChangingEventArgs> ObjectStateChanging;

        #endregion

        protected virtual void OnObjectStateChanging(ObjectState newState)
        {
            if (ObjectStateChanging != null)
            {
                ObjectStateChanging(this, new ObjectStateChangingEventArgs() { NewState = newState });
            }
        }

        [DataMember]
        public ObjectState State
        {
            get { return _objectState; }
            set
            {
                if (_isDeserializing || ChangeTrackingEnabled)
                {
                    OnObjectStateChanging(value);
                    _objectState = value;
                }
            }
        }

        public bool ChangeTrackingEnabled { get; set; }

        [DataMember]
        public Dictionary<string, object> OriginalValues
        {
            get
            {
                if (_originalValues == null)
                {
                    _originalValues = new Dictionary<string, object>();
                }
                return _originalValues;
            }
            set { _originalValues = value; }
        }

        [DataMember]
        public Dictionary<string, List<object>> ObjectsAddedToCollectionProperties
        {
            get
            {
                if (_objectsAddedToCollections == null)
                {
                    _objectsAddedToCollections = new Dictionary<string, List<object>>();
                }
                return _objectsAddedToCollections;
            }
            set { _objectsAddedToCollections = value; }
        }

        [DataMember]
        public Dictionary<string, List<object>> ObjectsRemovedFromCollectionProperties
        {
            get
            {
                if (_objectsRemovedFromCollections == null)
                {
                    _objectsRemovedFromCollections = new Dictionary<string, List<object>>();
                }
                return _objectsRemovedFromCollections;
            }
            set { _objectsRemovedFromCollections = value; }
        }

        #region MethodsForChangeTrackingOnClient

        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context)
        {
            _isDeserializing = true;
        }

        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context)
        {
            _isDeserializing = false;
        }

        /// <summary>
        /// Resets the object to Unchanged and forgets the recorded originals, additions and removals.
        /// </summary>
        public void AcceptChanges()
        {
            OnObjectStateChanging(ObjectState.Unchanged);
            OriginalValues.Clear();
            ObjectsAddedToCollectionProperties.Clear();
            ObjectsRemovedFromCollectionProperties.Clear();
            ChangeTrackingEnabled = true;
            _objectState = ObjectState.Unchanged;
        }

        /// <summary>
        /// Keeps the first value seen for a property, so the original survives several edits. An
        /// Added object has no stored row, so nothing is recorded for it.
        /// </summary>
        internal void RecordOriginalValue(string propertyName, object value)
        {
            if (ChangeTrackingEnabled && _objectState != ObjectState.Added)
            {
                if (!OriginalValues.ContainsKey(propertyName))
                {
                    OriginalValues[propertyName] = value;
                }
            }
        }

        /// <summary>
        /// Adding back an item that was removed cancels the removal instead of recording an addition.
        /// </summary>
        internal void RecordAdditionToCollectionProperties(string propertyName, object value)
        {
            if (ChangeTrackingEnabled)
            {
                if (!RemoveFrom(ObjectsRemovedFromCollectionProperties, propertyName, value))
                {
                    AddTo(ObjectsAddedToCollectionProperties, propertyName, value);
                }
            }
        }

        internal void RecordRemovalFromCollectionProperties(string propertyName, object value)
        {
            if (ChangeTrackingEnabled)
            {
                if (!RemoveFrom(ObjectsAddedToCollectionProperties, propertyName, value))
                {
                    AddTo(ObjectsRemovedFromCollectionProperties, propertyName, value);
                }
            }
        }

        private static bool RemoveFrom(Dictionary<string, List<object>> records, string propertyName, object value)
        {
            List<object> list;
            if (records.TryGetValue(propertyName, out list) && list.Remove(value))
            {
                if (list.Count == 0)
                {
                    records.Remove(propertyName);
                }
                return true;
            }
            return false;
        }

        private static void AddTo(Dictionary<string, List<object>> records, string propertyName, object value)
        {
            List<object> list;
            if (!records.TryGetValue(propertyName, out list))
            {
                list = new List<object>();
                records[propertyName] = list;
            }
            if (!list.Contains(value))
            {
                list.Add(value);
            }
        }

        #endregion
    }

    /// <summary>
    /// Clear removes the items one by one, so every removal reaches the owner's fixup handler
    /// with its OldItems (a plain Reset would carry none).
    /// </summary>
    [Serializable()]
    public class TrackableCollection<T> : ObservableCollection<T>
    {
        protected override void ClearItems()
        {
            new List<T>(this).ForEach(t => Remove(t));
        }
    }

    public static class ObjectWithChangeTrackerExtensions
    {
        public static void MarkAsDeleted(this IObjectWithChangeTracker trackingItem)
        {
            trackingItem.ChangeTracker.ChangeTrackingEnabled = true;
            trackingItem.ChangeTracker.State = ObjectState.Deleted;
        }

        public static void StartTracking(this IObjectWithChangeTracker trackingItem)
        {
            trackingItem.ChangeTracker.ChangeTrackingEnabled = true;
        }

        public static void AcceptChanges(this IObjectWithChangeTracker trackingItem)
        {
            trackingItem.ChangeTracker.AcceptChanges();
        }

        /// <summary>
        /// Deep copy of the entity and everything it reaches, made the way WCF carries it; the
        /// copy keeps the change state and comes back with tracking on.
        /// </summary>
        public static T Clone<T>(this T entity) where T : EntityBase
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, entity);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
