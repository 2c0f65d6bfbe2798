/*
 * Builds a WPF Menu from the region's views. A change to the region's views, or to any added view
 * that raises collection changes, clears the menu and rebuilds it from the start. For each
 * MenuComponent in every view that is an IEnumerable of MenuComponent, Rebuild walks the
 * component's header path and reuses or creates the parent items. CreateMenuItem then makes the
 * leaf item and binds its command, check state, enabled state and visibility.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Practices.Composite.Regions;

namespace Talrelia.CALExtensions
{
    // Region adapter for a Menu: each view of the region is a collection of MenuComponents, merged into
    // the menu by their header paths. The menu is rebuilt whenever a view or a collection changes.
    public class MenuRegionAdapter : IRegionAdapter
    {
        public IRegion Initialize(object regionTarget, string regionName)
        {
            var menu = (Menu)regionTarget;
            var region = new Region(regionName, false);
            region.Views.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                {
                    foreach (INotifyCollectionChanged components in e.NewItems.OfType<INotifyCollectionChanged>())
                    {
                        // A view that does not implement INotifyCollectionChanged still appears in
                        // the menu, but changes to it show only at the next region change.
                        components.CollectionChanged += (sender, args) => Rebuild(menu, region);
                    }
                }
                // This also runs on removals, where NewItems is null, so entries from removed
                // views disappear.
                Rebuild(menu, region);
            };
            return region;
        }

        private static void Rebuild(Menu menu, IRegion region)
        {
            // The menu was just cleared, so every MenuItem found below was made in this pass and
            // has a string header. That is why the cast in the header match holds.
            menu.Items.Clear();
            foreach (MenuComponent component in region.Views.OfType<IEnumerable<MenuComponent>>().SelectMany(c => c))
            {
                ItemsControl parent = menu;
                // Walks every header except the last. For Items {"File","Import"}, "File" is found
                // or created under the menu and "Import" is added beneath it. A one-element path
                // puts the leaf directly on the menu. Leaves are never merged, so two components
                // with the same path give two entries.
                for (int i = 0; i < component.Items.Length - 1; i++)
                {
                    string header = component.Items[i];
                    MenuItem item = parent.Items.OfType<MenuItem>().FirstOrDefault(m => (string)m.Header == header);
                    if (item == null)
                    {
                        item = new MenuItem { Header = header };
                        parent.Items.Add(item);
                    }
                    parent = item;
                }
                parent.Items.Add(CreateMenuItem(component));
            }
        }

        private static MenuItem CreateMenuItem(MenuComponent component)
        {
            var item = new MenuItem
            {
                Header = component.Items.Last(),
                Command = component.Command,
                CommandParameter = component.Parameter,
                IsCheckable = component.IsCheckable
            };
            // Without a DataContext, the item inherits one from its parent, and the bindings
            // resolve against that.
            if (component.DataContext != null)
            {
                item.DataContext = component.DataContext;
            }
            if (component.IsCheckedBinding != null)
            {
                item.SetBinding(MenuItem.IsCheckedProperty, component.IsCheckedBinding);
            }
            if (component.IsEnabledBinding != null)
            {
                item.SetBinding(UIElement.IsEnabledProperty, component.IsEnabledBinding);
            }
            // Always bound to the component itself, so setting IsVisible to false collapses the
            // item at once through PropertyChanged.
            item.SetBinding(UIElement.VisibilityProperty,
                new Binding("IsVisible") { Source = component, Converter = new BooleanToVisibilityConverter() });
            return item;
        }
    }
}
