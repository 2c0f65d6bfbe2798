using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace Talrelia.SystemManager.HandsetManager.ViewModel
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

    // derived observable collection to keep a hash index of Handset ViewModels for rapid access
    internal class HandsetObservableCollection : BetterObservableCollection<HandsetViewModel>
    {
        private Dictionary<int, HandsetViewModel> _hashByHandsetId = new Dictionary<int, HandsetViewModel>();

        protected override void InsertItem(int index, HandsetViewModel item)
        {
            base.InsertItem(index, item);
            if (_hashByHandsetId.ContainsKey(item.HandsetId))
            {
                _hashByHandsetId[item.HandsetId] = item;
            }
            else
            {
                _hashByHandsetId.Add(item.HandsetId, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            HandsetViewModel item = this[index];
            if (item != null)
            {
                if (_hashByHandsetId.ContainsKey(item.HandsetId))
                {
                    _hashByHandsetId.Remove(item.HandsetId);
                }
            }
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, HandsetViewModel item)
        {
            HandsetViewModel oldItem = this[index];
            if (oldItem != null)
            {
                _hashByHandsetId.Remove(oldItem.HandsetId);
            }
            if (_hashByHandsetId.ContainsKey(item.HandsetId))
            {
                _hashByHandsetId[item.HandsetId] = item;
            }
            else
            {
                _hashByHandsetId.Add(item.HandsetId, item);
            }
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _hashByHandsetId.Clear();
        }

        public HandsetViewModel FindByHandsetId(int id)
        {
            HandsetViewModel item = null;
            if (_hashByHandsetId.ContainsKey(id))
            {
                item = _hashByHandsetId[id];
            }
            return item;
        }
    }
    
    
}//end namespace Talrelia.SystemManager.HandsetManager.ViewModel
