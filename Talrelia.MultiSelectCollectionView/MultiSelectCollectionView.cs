/*
 * Keeps a list of the selected items alongside a collection view. The MultiSelect.IsEnabled
 * attached property hooks a Selector's SelectionChanged, and each change whose source is that
 * control is passed to the control's ItemsSource when it is a MultiSelectCollectionView. The view
 * then removes the deselected items and adds the newly selected ones. Only changes made after
 * IsEnabled becomes true are recorded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Talrelia.MultiSelectCollectionView
{
    // A collection view that also keeps the items selected in the controls showing it (see MultiSelect.IsEnabled).
    public class MultiSelectCollectionView<T> : ListCollectionView, ISelectionTarget
    {
        /// <summary>
        /// The list is cast to non-generic IList, so it must implement that interface too, as
        /// List&lt;T&gt; and ObservableCollection&lt;T&gt; do. Otherwise the cast throws.
        /// </summary>
        public MultiSelectCollectionView(IList<T> list)
            : base((IList)list)
        {
            SelectedItems = new ObservableCollection<T>();
        }

        public ObservableCollection<T> SelectedItems { get; private set; }

        /// <summary>
        /// Explicit, so only MultiSelect reaches it through ISelectionTarget. Removals run before
        /// additions, items that are not T are skipped, and the Contains check keeps each item
        /// once.
        /// </summary>
        void ISelectionTarget.SelectionChanged(IList removedItems, IList addedItems)
        {
            foreach (T item in removedItems.OfType<T>())
            {
                SelectedItems.Remove(item);
            }
            foreach (T item in addedItems.OfType<T>())
            {
                if (!SelectedItems.Contains(item))
                {
                    SelectedItems.Add(item);
                }
            }
        }
    }

    internal interface ISelectionTarget
    {
        void SelectionChanged(IList removedItems, IList addedItems);
    }

    // Set MultiSelect.IsEnabled="True" on a DataGrid or ListBox whose ItemsSource is a MultiSelectCollectionView
    // to keep the view's SelectedItems in step with the control's selection.
    public static class MultiSelect
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(MultiSelect), new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws unless the property is set on a Selector such as a ListBox or
            // DataGrid.
            var selector = (Selector)element;
            if ((bool)e.NewValue)
            {
                // The handler is added only when the value changes to true, so setting true twice
                // does not attach it twice.
                selector.SelectionChanged += OnSelectionChanged;
            }
            else
            {
                selector.SelectionChanged -= OnSelectionChanged;
            }
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only an ItemsSource that is itself the view takes part. Any other source is ignored.
            var target = ((Selector)sender).ItemsSource as ISelectionTarget;
            // SelectionChanged is a routed event, so this check drops changes bubbling up from
            // nested selectors, such as a ComboBox inside a grid cell.
            if (target != null && e.OriginalSource == sender)
            {
                target.SelectionChanged(e.RemovedItems, e.AddedItems);
            }
        }
    }
}
