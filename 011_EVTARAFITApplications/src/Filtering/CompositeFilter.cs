using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace EVTARA.FIT.Applications.Filtering
{
    public class CompositeFilter : IFilter
    {
        #region Fields

        protected ObservableCollection<IFilter> _filters;
        protected BinaryBooleanOperator _compositionFunc;
        private readonly List<IFilter> _subscribed = new List<IFilter>();

        #endregion

        #region Constructor

        /// <summary>
        /// Base Constructor.
        /// </summary>
        public CompositeFilter()
            : this(CompositeFilter.AND)
        {
        }

        /// <summary>
        /// Constructor that accepts the function to apply to combine other filters (AND/OR).
        /// </summary>
        public CompositeFilter(BinaryBooleanOperator compositionFunction)
        {
            _filters = new ObservableCollection<IFilter>();
            _filters.CollectionChanged += new NotifyCollectionChangedEventHandler(filters_CollectionChanged);
            _compositionFunc = compositionFunction;
        }

        /// <summary>
        /// Handles when the set of child filters change, so they can be watched for changes as well.
        /// </summary>
        protected virtual void filters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    FireNeedsRefresh(this, EventArgs.Empty);
                    if (e.NewItems != null)
                    {
                        foreach (IFilter nf in e.NewItems.OfType<IFilter>())
                        {
                            // The child's refresh is forwarded with the child as sender.
                            nf.NeedsRefresh += new EventHandler(this.FireNeedsRefresh);
                            _subscribed.Add(nf);
                        }
                    }
                    if (e.OldItems != null)
                    {
                        foreach (IFilter of in e.OldItems.OfType<IFilter>())
                        {
                            of.NeedsRefresh -= new EventHandler(this.FireNeedsRefresh);
                            _subscribed.Remove(of);
                        }
                    }
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        foreach (IFilter of in _subscribed)
                        {
                            of.NeedsRefresh -= new EventHandler(this.FireNeedsRefresh);
                        }
                        _subscribed.Clear();
                        foreach (IFilter nf in _filters)
                        {
                            nf.NeedsRefresh += new EventHandler(this.FireNeedsRefresh);
                            _subscribed.Add(nf);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Fires the event that indicates a Filter is ready for a refresh.
        /// </summary>
        protected virtual void FireNeedsRefresh(object sender, EventArgs e)
        {
            if (NeedsRefresh != null)
            {
                NeedsRefresh(sender, e);
            }
        }

        #endregion

        #region Filters

        /// <summary>
        /// The Composite Filter's internal child filter list.
        /// </summary>
        public IList<IFilter> Filters
        {
            get { return _filters; }
        }

        /// <summary>
        /// The function that indicates if how to compute the logical application of this composite filter's child filters.
        /// </summary>
        public BinaryBooleanOperator CompositionFunction
        {
            get { return _compositionFunc; }
        }

        #endregion

        #region IFilter Implementation

        public event EventHandler NeedsRefresh;

        /// <summary>
        /// Called to determine if the specified object passes the logical operations of the child filters.
        /// </summary>
        public bool Passes(object obj)
        {
            return ComputePasses(obj, _filters, _compositionFunc, true);
        }

        #endregion

        #region Statics

        /// <summary>
        /// Logical AND operator.
        /// </summary>
        public static readonly BinaryBooleanOperator AND = delegate(bool b1, bool b2)
        {
            return b1 & b2;
        };

        /// <summary>
        /// Logical OR operator.
        /// </summary>
        public static readonly BinaryBooleanOperator OR = delegate(bool b1, bool b2)
        {
            return b1 | b2;
        };

        /// <summary>
        /// Reusable static logic to compute the logical application of a list of filters in order.
        /// </summary>
        public static bool ComputePasses(object obj, IList<IFilter> filters, BinaryBooleanOperator compositionFunc, bool initialValue)
        {
            bool currValue = initialValue;
            if (filters.Count > 0)
                currValue = filters[0].Passes(obj);
            for (int i = 1; i < filters.Count; i++)
            {
                // take the operator and use its result against the current value.
                currValue = compositionFunc(currValue, filters[i].Passes(obj));
            }
            return currValue;
        }

        #endregion
    }
}
