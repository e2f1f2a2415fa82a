using System;
using System.Windows.Data;

namespace EVTARA.FIT.Applications.Filtering
{
    /// <summary>
    /// CompositeFilter that answers a CollectionViewSource's Filter event. An item is accepted when
    /// the composite passes it.
    /// </summary>
    public class CollectionViewSourceFilter : CompositeFilter
    {
        #region Fields

        private CollectionViewSource _colViewSource;

        #endregion

        #region Constructors

        public CollectionViewSourceFilter()
            : base()
        {
        }

        #endregion

        #region CollectionViewSource

        /// <summary>
        /// The object that will be applied these filter rules to.
        /// </summary>
        public CollectionViewSource CollectionViewSource
        {
            get { return _colViewSource; }
            set
            {
                if (_colViewSource != value)
                {
                    // Unhook the old source first so it no longer consults this filter.
                    if (_colViewSource != null)
                    {
                        _colViewSource.Filter -= new FilterEventHandler(colViewSource_Filter);
                    }
                    _colViewSource = value;
                    if (_colViewSource != null)
                    {
                        _colViewSource.Filter += new FilterEventHandler(colViewSource_Filter);
                    }
                }
            }
        }

        /// <summary>
        /// Event Handler for a collection view over an item source attempting to apply a filter.
        /// </summary>
        void colViewSource_Filter(object sender, FilterEventArgs e)
        {
            e.Accepted = Passes(e.Item);
        }

        #endregion

        #region CompositeFilter Overrides

        /// <summary>
        /// Overriden method to process the filter if applicable.
        /// </summary>
        protected override void FireNeedsRefresh(object sender, EventArgs e)
        {
            // Subscribers are notified first. Then the view is refreshed, which re-runs
            // colViewSource_Filter for every item.
            base.FireNeedsRefresh(sender, e);
            if (CollectionViewSource != null)
            {
                CollectionViewSource.View.Refresh();
            }
        }

        #endregion
    }
}
