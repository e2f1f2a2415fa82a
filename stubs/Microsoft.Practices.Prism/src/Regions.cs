// Stand-in for Prism 4's regions (Microsoft.Practices.Prism.Regions): named regions holding views, a region
// manager per scope, and the RegionName/RegionManager attached properties that turn an ItemsControl (a Selector
// too) or a ContentControl into a region when it is loaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Raised while regions are being updated; this stand-in makes its regions when their controls load, so it
    /// has no deferred update that could fail.
    /// </summary>
    public class UpdateRegionsException : Exception
    {
        public UpdateRegionsException() { }
        public UpdateRegionsException(string message) : base(message) { }
        public UpdateRegionsException(string message, Exception inner) : base(message, inner) { }
    }

    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; set; }
        IViewsCollection Views { get; }
        IViewsCollection ActiveViews { get; }
        IRegionManager RegionManager { get; set; }
        IRegionManager Add(object view);
        IRegionManager Add(object view, string viewName);
        IRegionManager Add(object view, string viewName, bool createRegionManagerScope);
        void Remove(object view);
        void Activate(object view);
        void Deactivate(object view);
        object GetView(string viewName);
    }

    public interface IRegionCollection : IEnumerable<IRegion>, INotifyCollectionChanged
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
        bool Remove(string regionName);
        bool ContainsRegionWithName(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        IRegionManager CreateRegionManager();
    }

    /// <summary>
    /// A read-only, observable view of a list of views.
    /// </summary>
    public class ViewsCollection : ReadOnlyObservableCollection<object>, IViewsCollection
    {
        public ViewsCollection(ObservableCollection<object> list) : base(list) { }

        IEnumerator<object> IEnumerable<object>.GetEnumerator() { return Items.GetEnumerator(); }

        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { ((INotifyCollectionChanged)this).CollectionChanged += value; }
            remove { ((INotifyCollectionChanged)this).CollectionChanged -= value; }
        }
    }

    /// <summary>
    /// A named list of views, some of them active.
    /// </summary>
    public class Region : IRegion
    {
        readonly ObservableCollection<object> _views = new ObservableCollection<object>();
        readonly ObservableCollection<object> _activeViews = new ObservableCollection<object>();
        readonly Dictionary<string, object> _namedViews = new Dictionary<string, object>();

        public Region()
        {
            Views = new ViewsCollection(_views);
            ActiveViews = new ViewsCollection(_activeViews);
        }

        public string Name { get; set; }
        public IViewsCollection Views { get; private set; }
        public IViewsCollection ActiveViews { get; private set; }
        public IRegionManager RegionManager { get; set; }

        public IRegionManager Add(object view)
        {
            return Add(view, null);
        }

        public IRegionManager Add(object view, string viewName)
        {
            return Add(view, viewName, false);
        }

        /// <summary>
        /// Adds the view; with createRegionManagerScope the view gets a region manager of its own, which holds the
        /// regions inside the view and is returned.
        /// </summary>
        public IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
        {
            if (view == null) throw new ArgumentNullException("view");
            if (_views.Contains(view)) throw new InvalidOperationException("The view is already in the region.");
            IRegionManager manager = RegionManager;
            if (createRegionManagerScope)
            {
                manager = new RegionManager();
                var target = view as DependencyObject;
                if (target != null) Regions.RegionManager.SetRegionManager(target, manager);
            }
            // A name already in use makes Dictionary.Add throw ArgumentException, after a scoped
            // manager was already set on the view; Prism 4 checks the name first and throws
            // InvalidOperationException.
            if (viewName != null) _namedViews.Add(viewName, view);
            _views.Add(view);
            return manager;
        }

        public void Remove(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException("The view is not in the region.", "view");
            _activeViews.Remove(view);
            _views.Remove(view);
            foreach (var key in _namedViews.Where(p => p.Value == view).Select(p => p.Key).ToList()) _namedViews.Remove(key);
        }

        public void Activate(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException("The view is not in the region.", "view");
            if (!_activeViews.Contains(view)) _activeViews.Add(view);
        }

        public void Deactivate(object view)
        {
            // A view not in the region is ignored here; Prism 4 throws ArgumentException for it,
            // as Activate does in this stub.
            _activeViews.Remove(view);
        }

        public object GetView(string viewName)
        {
            object view;
            _namedViews.TryGetValue(viewName, out view);
            return view;
        }
    }

    public class RegionManager : IRegionManager
    {
        readonly RegionCollection _regions = new RegionCollection();

        public IRegionCollection Regions { get { return _regions; } }

        public IRegionManager CreateRegionManager()
        {
            return new RegionManager();
        }

        #region Attached properties

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return regionTarget.GetValue(RegionNameProperty) as string;
        }

        public static void SetRegionManager(DependencyObject target, IRegionManager value)
        {
            target.SetValue(RegionManagerProperty, value);
        }

        public static IRegionManager GetRegionManager(DependencyObject target)
        {
            return (IRegionManager)target.GetValue(RegionManagerProperty);
        }

        static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null || e.NewValue == null) return;
            if (element.IsLoaded) CreateRegion(element);
            else element.Loaded += OnRegionTargetLoaded;
        }

        static void OnRegionTargetLoaded(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            element.Loaded -= OnRegionTargetLoaded;
            CreateRegion(element);
        }

        /// <summary>
        /// Makes the region of a loaded control and adds it to the region manager in scope; the control shows
        /// the region's views (an ItemsControl all of them, a Selector selecting the active one, a
        /// ContentControl the active one).
        /// </summary>
        static void CreateRegion(FrameworkElement element)
        {
            string name = GetRegionName(element);
            IRegionManager manager = FindRegionManager(element);
            // When no manager is found up the tree at load time, no region is made and nothing
            // tries again, while Prism 4 retries each time regions are updated; an already used
            // name is skipped without an error.
            if (name == null || manager == null || manager.Regions.ContainsRegionWithName(name)) return;

            var region = new Region { Name = name, RegionManager = manager };
            var selector = element as Selector;
            var items = element as ItemsControl;
            var content = element as ContentControl;
            if (items != null)
            {
                // The views are listed but adding them makes none active; in Prism 4 every view of
                // a plain ItemsControl region counts as active.
                items.ItemsSource = region.Views;
                if (selector != null)
                {
                    region.ActiveViews.CollectionChanged += (s, a) =>
                    {
                        var active = region.ActiveViews.LastOrDefault();
                        if (selector.SelectedItem != active) selector.SelectedItem = active;
                    };
                    selector.SelectionChanged += (s, a) =>
                    {
                        if (a.OriginalSource != selector) return;
                        foreach (var removed in a.RemovedItems.Cast<object>().Where(region.Views.Contains)) region.Deactivate(removed);
                        foreach (var added in a.AddedItems.Cast<object>().Where(region.Views.Contains)) region.Activate(added);
                    };
                }
            }
            else if (content != null)
            {
                // Activating a view does not deactivate the others, so several can be active and
                // the last one is shown; Prism 4 gives a ContentControl a region that keeps only
                // one view active.
                region.ActiveViews.CollectionChanged += (s, a) => content.Content = region.ActiveViews.LastOrDefault();
                region.Views.CollectionChanged += (s, a) =>
                {
                    if (!region.ActiveViews.Any() && region.Views.Any()) region.Activate(region.Views.First());
                };
            }
            manager.Regions.Add(region);
        }

        static IRegionManager FindRegionManager(DependencyObject element)
        {
            for (DependencyObject d = element; d != null; d = LogicalTreeHelper.GetParent(d) ?? (d is Visual ? VisualTreeHelper.GetParent(d) : null))
            {
                var manager = GetRegionManager(d);
                if (manager != null) return manager;
            }
            return null;
        }

        #endregion

        class RegionCollection : IRegionCollection
        {
            readonly List<IRegion> _regions = new List<IRegion>();

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public IRegion this[string regionName]
            {
                get
                {
                    var region = _regions.FirstOrDefault(r => r.Name == regionName);
                    if (region == null) throw new KeyNotFoundException(string.Format("The region manager does not contain the {0} region.", regionName));
                    return region;
                }
            }

            public void Add(IRegion region)
            {
                if (region.Name == null) throw new InvalidOperationException("The region name cannot be null.");
                if (ContainsRegionWithName(region.Name)) throw new ArgumentException(string.Format("Region with name '{0}' already registered.", region.Name));
                _regions.Add(region);
                var handler = CollectionChanged;
                if (handler != null) handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, region, _regions.Count - 1));
            }

            public bool Remove(string regionName)
            {
                int index = _regions.FindIndex(r => r.Name == regionName);
                if (index < 0) return false;
                var region = _regions[index];
                _regions.RemoveAt(index);
                var handler = CollectionChanged;
                if (handler != null) handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, region, index));
                return true;
            }

            public bool ContainsRegionWithName(string regionName)
            {
                return _regions.Any(r => r.Name == regionName);
            }

            public IEnumerator<IRegion> GetEnumerator() { return _regions.ToList().GetEnumerator(); }

            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }
}
