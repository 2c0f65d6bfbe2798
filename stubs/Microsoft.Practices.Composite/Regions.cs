// Stand-in for Prism v2 CAL (Composite Application Library): regions, the region manager and region adapters.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Regions;

namespace Microsoft.Practices.Composite.Regions
{
    public interface IRegion
    {
        string Name { get; }
        ObservableCollection<object> Views { get; }
        ObservableCollection<object> ActiveViews { get; }
        void Add(object view);
        void Activate(object view);
        void Deactivate(object view);
    }

    public interface IRegionManager
    {
        RegionCollection Regions { get; }
    }

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    public class Region : IRegion
    {
        private readonly bool _singleActive;

        public Region(string name, bool singleActive)
        {
            Name = name;
            _singleActive = singleActive;
            Views = new ObservableCollection<object>();
            ActiveViews = new ObservableCollection<object>();
        }

        public string Name { get; private set; }
        public ObservableCollection<object> Views { get; private set; }
        public ObservableCollection<object> ActiveViews { get; private set; }

        /// <summary>
        /// Unlike Prism, where adding a view that is already in the region throws
        /// InvalidOperationException, this stub adds a duplicate view again without a check.
        /// </summary>
        public void Add(object view)
        {
            Views.Add(view);
            if (!_singleActive || ActiveViews.Count == 0)
                Activate(view);
        }

        /// <summary>
        /// In Prism, activating a view that was never added to the region throws ArgumentException;
        /// this stub activates any object it is given.
        /// </summary>
        public void Activate(object view)
        {
            if (ActiveViews.Contains(view))
                return;
            if (_singleActive)
                ActiveViews.Clear();
            ActiveViews.Add(view);
        }

        /// <summary>
        /// Prism's all-active region throws InvalidOperationException on Deactivate; here a region
        /// that is not single-active just drops the view from its active views.
        /// </summary>
        public void Deactivate(object view)
        {
            ActiveViews.Remove(view);
        }
    }

    // The regions of one region manager, and the views registered for region names (also before the region exists).
    public class RegionCollection
    {
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();
        private readonly Dictionary<string, List<Func<object>>> _registeredViews = new Dictionary<string, List<Func<object>>>();

        public IRegion this[string regionName]
        {
            get
            {
                IRegion region;
                if (!_regions.TryGetValue(regionName, out region))
                    throw new KeyNotFoundException("The region manager has no region named " + regionName);
                return region;
            }
        }

        internal bool ContainsRegionWithName(string regionName)
        {
            return _regions.ContainsKey(regionName);
        }

        internal void Add(IRegion region)
        {
            _regions.Add(region.Name, region);
            List<Func<object>> views;
            if (_registeredViews.TryGetValue(region.Name, out views))
                foreach (Func<object> getContent in views)
                    region.Add(getContent());
        }

        internal void RegisterView(string regionName, Func<object> getContentDelegate)
        {
            List<Func<object>> views;
            if (!_registeredViews.TryGetValue(regionName, out views))
                _registeredViews.Add(regionName, views = new List<Func<object>>());
            views.Add(getContentDelegate);

            IRegion region;
            if (_regions.TryGetValue(regionName, out region))
                region.Add(getContentDelegate());
        }
    }

    public static class RegionManagerExtensions
    {
        /// <summary>
        /// This stub keeps registrations in the region manager's own collection, whereas Prism
        /// keeps them in one view registry taken from the container, which fills a region of that
        /// name under any region manager.
        /// </summary>
        public static IRegionManager RegisterViewWithRegion(this IRegionManager regionManager, string regionName, Func<object> getContentDelegate)
        {
            regionManager.Regions.RegisterView(regionName, getContentDelegate);
            return regionManager;
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

        /// <summary>
        /// Prism throws InvalidOperationException when a mapping for the control type is already
        /// registered; this stub replaces the earlier adapter.
        /// </summary>
        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            _mappings[controlType] = adapter;
        }

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (Type type = controlType; type != null; type = type.BaseType)
            {
                IRegionAdapter adapter;
                if (_mappings.TryGetValue(type, out adapter))
                    return adapter;
            }
            throw new KeyNotFoundException("No region adapter is mapped for " + controlType);
        }
    }

    // One active view shown as the content.
    public class ContentControlRegionAdapter : IRegionAdapter
    {
        /// <summary>
        /// Prism's adapter throws when the ContentControl already has content or a binding on
        /// Content; this stub takes the control regardless and overwrites Content on every change
        /// of the active views.
        /// </summary>
        public IRegion Initialize(object regionTarget, string regionName)
        {
            var control = (ContentControl)regionTarget;
            var region = new Region(regionName, true);
            region.ActiveViews.CollectionChanged += (s, e) => control.Content = region.ActiveViews.FirstOrDefault();
            return region;
        }
    }

    // Every view shown as an item.
    public class ItemsControlRegionAdapter : IRegionAdapter
    {
        /// <summary>
        /// Prism's adapter throws when the ItemsControl already has items or an ItemsSource; this
        /// stub replaces ItemsSource without checking.
        /// </summary>
        public IRegion Initialize(object regionTarget, string regionName)
        {
            var region = new Region(regionName, false);
            ((ItemsControl)regionTarget).ItemsSource = region.Views;
            return region;
        }
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        // Inherited down the element tree, so a region finds the manager of the shell it sits in.
        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        // Elements named as regions whose region is not created yet.
        private static readonly List<WeakReference> _pendingRegions = new List<WeakReference>();

        private readonly RegionAdapterMappings _mappings;

        public RegionManager(RegionAdapterMappings mappings)
        {
            _mappings = mappings;
            Regions = new RegionCollection();
        }

        public RegionCollection Regions { get; private set; }

        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject element, string value)
        {
            element.SetValue(RegionNameProperty, value);
        }

        public static IRegionManager GetRegionManager(DependencyObject element)
        {
            return (IRegionManager)element.GetValue(RegionManagerProperty);
        }

        public static void SetRegionManager(DependencyObject element, IRegionManager value)
        {
            element.SetValue(RegionManagerProperty, value);
        }

        // Creates the regions of every named element that is now inside a shell with a region manager.
        public static void UpdateRegions()
        {
            foreach (WeakReference reference in _pendingRegions.ToList())
            {
                var element = (DependencyObject)reference.Target;
                if (element == null || TryCreateRegion(element))
                    _pendingRegions.Remove(reference);
            }
        }

        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            _pendingRegions.Add(new WeakReference(element));
            var frameworkElement = element as FrameworkElement;
            if (frameworkElement != null)
                frameworkElement.Loaded += (s, args) => UpdateRegions();
        }

        private static bool TryCreateRegion(DependencyObject element)
        {
            var manager = GetRegionManager(element) as RegionManager;
            if (manager == null)
                return false;
            string name = GetRegionName(element);
            if (!manager.Regions.ContainsRegionWithName(name))
                manager.Regions.Add(manager._mappings.GetMapping(element.GetType()).Initialize(element, name));
            return true;
        }
    }
}
