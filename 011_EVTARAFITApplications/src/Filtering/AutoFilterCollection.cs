using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.Applications.Filtering
{
    /// <summary>
    /// Builds a checkbox list: "(Select All)" plus one entry per distinct value of PropertyName in
    /// SourceCollection. It shows the list in TargetControl and adds its own AND filter to
    /// TargetFilter.
    /// </summary>
    public class AutoFilterCollection
    {
        #region Fields

        private ObservableCollection<object> _displayedItems;
        private CompositeFilter _myFilter;
        private string _propertyName;
        private AutoFilterItem _mySelectAllItem;
        private ItemsControl _targetControl;
        private System.Collections.IEnumerable _sourceCollection;
        private CompositeFilter _targetFilter;
        private bool _isInitialized;
        private bool _selectingAll;
        private bool _updatingSelectAllState;

        #endregion

        #region Ctor

        public AutoFilterCollection()
        {
            // NOTE:
            // Order of operations is critical in this method because the items controls
            // each hold their own knowledge of the collection, which changes as more
            // items are added when someone adds this collection to an ItemsControl...
            _displayedItems = new ObservableCollection<object>();
            _myFilter = new CompositeFilter();
            _myFilter.NeedsRefresh += new EventHandler(myFilter_NeedsRefresh);
            // A null inner filter is what marks this as the Select All entry for
            // TargetControlItemsFilter and AutoFilterItem.Passes.
            _mySelectAllItem = new AutoFilterItem("(Select All)", null);
            _mySelectAllItem.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mySelectAllItem_PropertyChanged);
        }

        #endregion

        #region PropertyName

        /// <summary>
        /// The name of the property that will be used to extract unique items.
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
            set
            {
                if (_propertyName != value)
                {
                    _propertyName = value;
                    TryInitialize();
                }
            }
        }

        #endregion // PropertyName

        #region SourceCollection

        /// <summary>
        /// The collection from which unique property values will be found.
        /// </summary>
        public System.Collections.IEnumerable SourceCollection
        {
            get { return _sourceCollection; }
            set
            {
                if (_sourceCollection != value)
                {
                    _sourceCollection = value;
                    TryInitialize();
                }
            }
        }

        #endregion // SourceCollection

        #region TargetControl

        /// <summary>
        /// The control that will be filtered, which must be an ItemsControl.
        /// </summary>
        public ItemsControl TargetControl
        {
            get { return _targetControl; }
            set
            {
                if (_targetControl != value)
                {
                    _targetControl = value;
                    TryInitialize();
                }
            }
        }

        #endregion // TargetControl

        #region TargetFilter

        /// <summary>
        /// The IFilter to which a child filter will be added that will filter based on values
        /// of the property specified in the PropertyName.
        /// </summary>
        public CompositeFilter TargetFilter
        {
            get { return _targetFilter; }
            set
            {
                if (_targetFilter != value)
                {
                    _targetFilter = value;
                    TryInitialize();
                }
            }
        }

        #endregion // TargetFilter

        #region Logic

        /// <summary>
        /// ItemsControl.Items.Filter should be set to this.
        /// </summary>
        private bool TargetControlItemsFilter(object obj)
        {
            AutoFilterItem filterItem = obj as AutoFilterItem;
            if (filterItem != null)
            {
                // The "Select All" item is always shown.
                if (filterItem.Filter == null)
                    return true;

                if (this.SourceCollection == null || this.TargetFilter == null)
                    return true;

                // This collection's own filter is excluded; otherwise unchecking an entry would
                // hide the entry itself.
                List<IFilter> otherExternalFilters = (from fi in TargetFilter.Filters
                                                      where fi != _myFilter
                                                      select fi).ToList();

                // Determine whether or not this should be shown by applying the 
                // external filters and my filter to the source items.
                object firstSrcItem = (from o in (this.SourceCollection.OfType<object>())
                                       where
                                           (CompositeFilter.ComputePasses(o, otherExternalFilters, CompositeFilter.AND, true))
                                       where
                                           (filterItem.Passes(o))
                                       select o).FirstOrDefault();
                // Each refresh scans the source once per entry. For example, 50 entries over
                // 10,000 items can take up to 500,000 filter evaluations.
                return (firstSrcItem != null);
            }
            else return false;
        }

        /// <summary>
        /// Tries to the call the Initialize() method, which will only occur if all of the
        /// resources are available.
        /// </summary>
        private void TryInitialize()
        {
            if (!_isInitialized)
            {
                if (this.IsInitReady)
                    Initialize();
            }
        }

        /// <summary>
        /// Determines if all of the resources this collection needs are available for 
        /// the Initialize method to be called.
        /// </summary>
        private bool IsInitReady
        {
            get
            {
                return (_propertyName != null &&
                    _sourceCollection != null &&
                    _targetFilter != null &&
                    _targetControl != null);
            }
        }

        /// <summary>
        /// Initializes the collection based on its current config.
        /// </summary>
        private void Initialize()
        {
            // NOTE:
            // Order of operations is critical in this method because the items controls
            // each hold their own knowledge of the collection, which changes as more
            // items are added when someone adds this collection to an ItemsControl...

            // first, we get all of the unique items.
            IOrderedEnumerable<AutoFilterItem> items =
                (from o in this._sourceCollection.OfType<object>()
                 select TryGetPropertyValue(o, this.PropertyName) into o
                 where o != null
                 select o).Distinct().Select(o =>
                     {
                         string text = o.ToString();
                         bool isBlank = false;
                         // Any value whose ToString is empty becomes a Blanks entry, not only
                         // empty strings. Two such distinct values give two "(Blanks)" entries.
                         if (text == string.Empty)
                         {
                             text = "(Blanks)";
                             isBlank = true;
                         }
                         return new AutoFilterItem(text, new PropertyFilter(this.PropertyName, o)) { IsBlankItem = isBlank };
                     })
                .OrderBy(a => a);

            // Select All heads the list. It is not placed in _myFilter, so it never filters source
            // items.
            _displayedItems.Add(_mySelectAllItem);

            foreach (AutoFilterItem item in items)
            {
                // First, we add the AutoFilterItem to the list of source items, but we don't
                // filter our source objects with this.  That is done in the TargetControlFilter method.
                _myFilter.Filters.Add(item);

                // Now, we add the AutoFilterItem to whatever control wants to filter some of its items
                // based on the distinct property values this object has.
                _displayedItems.Add(item);

                // Now we watch for property changes on each item so we know when to re-filter the collection.
                item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(filterItem_PropertyChanged);
            }

            // Now, we add my main filter to the target external filter composite.
            this._targetFilter.Filters.Add(this._myFilter);
            // Changes to other filters in TargetFilter can change which entries have matching
            // items, so the list view is re-filtered.
            this._targetFilter.NeedsRefresh += new EventHandler(myFilter_NeedsRefresh);

            // Now we can assign the items source of the list control, because it will know about our same filter composite.
            _targetControl.ItemsSource = _displayedItems;
            _targetControl.Items.Filter = this.TargetControlItemsFilter;
            _isInitialized = true;
        }

        /// <summary>
        /// Helper method for getting properties via reflection.
        /// </summary>
        private static object TryGetPropertyValue(object obj, string propertyName)
        {
            object result = null;
            if (obj != null)
            {
                PropertyInfo pi = obj.GetType().GetProperty(propertyName);
                if (pi != null)
                {
                    try
                    {
                        result = pi.GetValue(obj, null);
                    }
                    catch { }
                }
            }
            return result;
        }

        /// <summary>
        /// Handle when my filter has been modified.
        /// </summary>
        private void myFilter_NeedsRefresh(object sender, EventArgs e)
        {
            // Suppressed while Select All sets every entry, so the view refreshes once afterwards
            // instead of once per entry.
            if (TargetControl != null && !_selectingAll)
            {
                TargetControl.Items.Filter = this.TargetControlItemsFilter;  // Doesn't seem to work without reassigning
            }
        }

        /// <summary>
        /// A property on my "Select All" AutoFilterItem changed.
        /// </summary>
        private void mySelectAllItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabled")
            {
                // Null is the mixed state computed by UpdateMySelectAllState. Neither it nor a
                // recomputed value is pushed back to the entries.
                if (_mySelectAllItem.IsEnabled.HasValue &&
                    !_updatingSelectAllState)
                {
                    // set all to true or false
                    _selectingAll = true;
                    foreach (AutoFilterItem item in _myFilter.Filters.OfType<AutoFilterItem>())
                    {
                        item.IsEnabled = _mySelectAllItem.IsEnabled.Value;
                    }
                    _selectingAll = false;

                    // force the filter to recompute as a batch
                    if (TargetControl != null)
                    {
                        TargetControl.Items.Filter = this.TargetControlItemsFilter;  // Doesn't seem to work without reassigning
                    }
                }
            }
        }

        /// <summary>
        /// A property on one of my filter items changed.
        /// </summary>
        private void filterItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabled")
            {
                UpdateMySelectAllState();
            }
        }

        /// <summary>
        /// Update the UI state of the Select All item based on the state of the filters.
        /// </summary>
        private void UpdateMySelectAllState()
        {
            // During Select All every entry change would trigger this, but Select All already
            // holds the final state.
            if (_selectingAll) return;
            _updatingSelectAllState = true;
            // Entries true, true, false give null (mixed). All false gives false. No entries gives
            // null.
            bool? b = null;

            List<AutoFilterItem> items = _myFilter.Filters.OfType<AutoFilterItem>().ToList();
            if ((items.Count) > 0)
            {
                b = items[0].IsEnabled;
            }

            for (int i = 1; i < items.Count; i++)
            {
                if (b != items[i].IsEnabled)
                {
                    b = null;
                    break;
                }
            }

            _mySelectAllItem.IsEnabled = b;
            _updatingSelectAllState = false;
        }

        #endregion

        #region Attached Properties

        /// <summary>
        /// The property that must be set (i.e. &lt;ListBox Filtering:AutoFilterCollection.Collection="..."
        /// </summary>
        public static readonly DependencyProperty CollectionProperty =
            DependencyProperty.RegisterAttached("Collection", typeof(AutoFilterCollection), typeof(AutoFilterCollection),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCollectionChanged)));

        /// <summary>
        /// Standard getter method for Collection.
        /// </summary>
        public static AutoFilterCollection GetCollection(DependencyObject d)
        {
            return (AutoFilterCollection)d.GetValue(CollectionProperty);
        }

        /// <summary>
        /// Standard setter method for Collection.
        /// </summary>
        public static void SetCollection(DependencyObject d, AutoFilterCollection value)
        {
            d.SetValue(CollectionProperty, value);
        }

        /// <summary>
        /// Method to handle setting of the Collection attached property.
        /// </summary>
        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only TargetControl comes from the attached property; the other three inputs must be
            // set on the collection itself. Clearing or replacing the value does not detach an
            // earlier collection.
            ItemsControl itemsControl = d as ItemsControl;
            AutoFilterCollection newCollection = e.NewValue as AutoFilterCollection;

            if (itemsControl != null && newCollection != null)
            {
                // assign list box to the collection
                newCollection.TargetControl = itemsControl;
            }
        }

        #endregion
    }
}
