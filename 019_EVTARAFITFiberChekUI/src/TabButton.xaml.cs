using EVTARA.FIT.Applications;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// A specialized toggle button that synchronizes with the owning region and toggles between
    /// the views it contains.
    /// </summary>
    public partial class TabButton : UserControl, IDisposable
    {
        public TabButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the content of the button.
        /// </summary>
        public object ButtonContent
        {
            get { return GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the owner's region manager.
        /// </summary>
        public Microsoft.Practices.Prism.Regions.IRegionManager OwnersRegionManager
        {
            get
            {
                return _ownersRegionMgr;
            }
            set
            {
                if (_ownersRegionMgr != value)
                {
                    _ownersRegionMgr = value;
                    // The lookup needs both a region manager and a region name, so whichever of
                    // the two is set last triggers it; the setting order does not matter.
                    if (_ownersRegionName != null)
                        TryFindOwnersRegion();
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the owner's region.
        /// </summary>
        public String OwnersRegionName
        {
            get
            {
                return _ownersRegionName;
            }
            set
            {
                if (_ownersRegionName != value)
                {
                    _ownersRegionName = value;
                    // Both properties must be non-null before the region search can run.
                    if (_ownersRegionMgr != null)
                        TryFindOwnersRegion();
                }
            }
        }

        /// <summary>
        /// Gets or sets the owning object of the views to toggle.
        /// </summary>
        public Object Owner { get; set; }

        /// <summary>
        /// Gets or sets the sort order of this tab button.
        /// </summary>
        public int SortIndex { get; set; }

        /// <summary>
        /// Talk to the region manager and try to find the owner's region
        /// </summary>
        private void TryFindOwnersRegion()
        {
            if (_ownersRegionMgr != null && OwnersRegionName != null)
            {
                // try to get the owner's region
                _ownersRegion = _ownersRegionMgr.Regions.Where(r => r.Name == OwnersRegionName).FirstOrDefault();
                // A null result means no region with this name is registered yet, so the button
                // waits for the region list to change instead of failing.
                if (_ownersRegion == null)
                {
                    // region not available yet, wait for it
                    _ownersRegionMgr.Regions.CollectionChanged -= regions_CollectionChanged;
                    _ownersRegionMgr.Regions.CollectionChanged += regions_CollectionChanged;
                }
                else
                {
                    // Detaching here covers the case where this method is re-entered after the
                    // region appears, so the region-list listener stops firing once the region is
                    // found.
                    _ownersRegionMgr.Regions.CollectionChanged -= regions_CollectionChanged;

                    // now sync to owner's views
                    button.IsChecked = _ownersRegion.ActiveViews.Contains(Owner);
                    // Attaching after the initial sync lets later activations and deactivations
                    // keep IsChecked in step; each successful lookup adds another listener to
                    // whichever region is found.
                    _ownersRegion.ActiveViews.CollectionChanged += regionActiveViews_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Event handler for when a region is added/removed.
        /// </summary>
        /// <param name="sender">The object sending the event to the handler.</param>
        /// <param name="e">The event object that contains the event data.</param>
        private void regions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This runs on every addition or removal in the region list until the named region is
            // found.
            TryFindOwnersRegion();
        }

        /// <summary>
        /// Event handler for when views are activated/deactivated for a region.
        /// </summary>
        /// <param name="sender">The object sending the event to the handler.</param>
        /// <param name="e">The event object that contains the event data.</param>
        private void regionActiveViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // sync to active views
            button.IsChecked = _ownersRegion.ActiveViews.Contains(Owner);
        }

        /// <summary>
        /// Event handler for when the Button is clicked.
        /// </summary>
        /// <param name="sender">The object sending the event to the handler.</param>
        /// <param name="e">The event object that contains the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clicking before the region is found or without an owner does nothing, and IsChecked
            // stays as the control set it until the next sync.
            if (Owner != null && _ownersRegion != null)
            {
                // reactivate the view
                _ownersRegion.Activate(Owner, true);
            }
        }

        /// <summary>
        /// Event handler for before the Button is clicked.
        /// </summary>
        /// <param name="sender">The object sending the event to the handler.</param>
        /// <param name="e">The event object that contains the event data.</param>
        private void button_PreviewClick(object sender, RoutedEventArgs e)
        {
            // With no listeners the click always goes ahead.
            if (PreviewClick != null)
            {
                var ev = new CancelEventArgs();
                PreviewClick(this, ev);
                // A listener that sets Cancel marks the inner PreviewClick as handled, so the
                // click is cancelled before Button_Click reactivates the view.
                e.Handled = ev.Cancel;
            }
        }

        #region IDisposable

        /// <summary>
        /// Only the active-views listener is removed here; a pending region-list listener stays
        /// attached to the manager's region collection.
        /// </summary>
        public void Dispose()
        {
            // unhook handlers
            if (_ownersRegion != null)
                _ownersRegion.ActiveViews.CollectionChanged -= regionActiveViews_CollectionChanged;

            // bind to null
            _ownersRegion = null;
            _ownersRegionMgr = null;
        }

        #endregion

        public event CancelEventHandler PreviewClick;

        Microsoft.Practices.Prism.Regions.IRegionManager _ownersRegionMgr;
        Microsoft.Practices.Prism.Regions.IRegion _ownersRegion;
        String _ownersRegionName;

        /// <summary>
        /// The default of null leaves the button without content until ButtonContent is set.
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register("ButtonContent", typeof(object), typeof(TabButton), new FrameworkPropertyMetadata(null));
    }
}
