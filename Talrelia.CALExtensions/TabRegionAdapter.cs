/*
 * Keeps a TabControl and a region in step in both directions. Adding or removing views adds or
 * removes tabs that hold those views as content. A change to the active views selects the tab of
 * the first active view. A user's tab selection activates the view in that tab.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Regions;

namespace Talrelia.CALExtensions
{
    // Region adapter for a TabControl: each view gets a tab, headed by the view's Tag; the active view's tab
    // is selected, and selecting a tab activates its view.
    public class TabRegionAdapter : IRegionAdapter
    {
        public IRegion Initialize(object regionTarget, string regionName)
        {
            var tabControl = (TabControl)regionTarget;
            var region = new Region(regionName, true);
            region.Views.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (object view in e.OldItems)
                    {
                        tabControl.Items.Remove(TabOf(tabControl, view));
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (object view in e.NewItems)
                    {
                        var element = view as FrameworkElement;
                        // A view that is not a FrameworkElement gets a tab with no header.
                        tabControl.Items.Add(new TabItem { Header = element != null ? element.Tag : null, Content = view });
                    }
                }
            };
            region.ActiveViews.CollectionChanged += (s, e) =>
            {
                // Only the first active view is selected; any other active views are ignored.
                object active = region.ActiveViews.FirstOrDefault();
                if (active != null)
                {
                    tabControl.SelectedItem = TabOf(tabControl, active);
                }
            };
            tabControl.SelectionChanged += (s, e) =>
            {
                var tab = tabControl.SelectedItem as TabItem;
                // SelectionChanged is a routed event, so it also bubbles up from selectors inside
                // a tab's content. The OriginalSource check limits activation to this TabControl's
                // own selection changes.
                if (e.OriginalSource == tabControl && tab != null && region.Views.Contains(tab.Content))
                {
                    region.Activate(tab.Content);
                }
            };
            return region;
        }

        private static TabItem TabOf(TabControl tabControl, object view)
        {
            return tabControl.Items.OfType<TabItem>().FirstOrDefault(t => t.Content == view);
        }
    }
}
