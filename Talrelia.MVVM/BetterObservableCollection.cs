using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Talrelia.MVVM
{
    // This allows us to batch up changes to the collection and produce a single 
    // collection changed event.
    public class BetterObservableCollection<T> : ObservableCollection<T>, INotifyCollectionChanged
    {
        #region CollectionChanged event

        // We can't override the CollectionChanged event because it's not virtual.
        // We also have to define our own as well as implement this interface.

        public new event NotifyCollectionChangedEventHandler CollectionChanged;

        event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
        {
            add { this.CollectionChanged += value; }
            remove { this.CollectionChanged -= value; }
        }

        #endregion CollectionChanged event

        #region Editing

        public bool IsEditing { get; private set; }

        public void BeginEdit()
        {
            if (!this.IsEditing)
            {
                this.IsEditing = true;
            }
        }

        public void EndEdit()
        {
            if (this.IsEditing)
            {
                this.IsEditing = false;

                // Notify the consumers that the collection was modified arbitrarily.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset
                ));
            }
        }

        // Ends editing without notifying: for edits that added, removed or moved nothing.
        public void CancelEdit()
        {
            this.IsEditing = false;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Ensure that OnCollectionChanged is called.
            base.OnCollectionChanged(e);

            // Raise the CollectionChanged event if appropriate.
            if (this.CollectionChanged != null && !this.IsEditing)
            {
                this.CollectionChanged(this, e);
            }
        }

        #endregion Editing
    }

    public static class CollectionExtensions
    {
        // Removes every item that matches the predicate.
        public static void RemoveAll<T>(this Collection<T> collection, Func<T, bool> predicate)
        {
            foreach (T item in collection.Where(predicate).ToList())
            {
                collection.Remove(item);
            }
        }
    }
}
