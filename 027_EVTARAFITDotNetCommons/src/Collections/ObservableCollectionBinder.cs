using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Keeps two collections in step both ways, item for item at the same index: a change to the source is made to
    /// the target with the items converted by the to-target function, and a change to the target (e.g. an item
    /// added or removed by a view) is made to the source with the to-source function.
    /// </summary>
    public class ObservableCollectionBinder<TSource, TTarget>
    {
        private readonly Func<TSource, TTarget> _toTarget;
        private readonly Func<TTarget, TSource> _toSource;
        private ObservableCollection<TSource> _source;
        private bool _updating;

        public ObservableCollectionBinder(Func<TSource, TTarget> toTarget, Func<TTarget, TSource> toSource)
        {
            if (toTarget == null) throw new ArgumentNullException("toTarget");
            if (toSource == null) throw new ArgumentNullException("toSource");
            _toTarget = toTarget;
            _toSource = toSource;
            Target = new ObservableCollection<TTarget>();
            Target.CollectionChanged += Target_CollectionChanged;
        }

        public ObservableCollection<TTarget> Target { get; private set; }

        /// <summary>The source; setting it refills the target from it (null empties the target).</summary>
        public ObservableCollection<TSource> Source
        {
            get { return _source; }
            set
            {
                if (_source != null) _source.CollectionChanged -= Source_CollectionChanged;
                _source = value;
                if (_source != null) _source.CollectionChanged += Source_CollectionChanged;
                Update(() => Refill(Target, _source ?? new ObservableCollection<TSource>(), _toTarget));
            }
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_updating) Update(() => Apply(e, _source, Target, _toTarget));
        }

        private void Target_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_updating && _source != null) Update(() => Apply(e, Target, _source, _toSource));
        }

        /// <summary>Runs the action with the syncing of either collection held off (its changes are not copied).</summary>
        protected void Update(Action action)
        {
            _updating = true;
            try { action(); }
            finally { _updating = false; }
        }

        private static void Apply<TFrom, TTo>(NotifyCollectionChangedEventArgs e, IList<TFrom> from, IList<TTo> to, Func<TFrom, TTo> convert)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    Insert(e.NewItems, e.NewStartingIndex, to, convert);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++) to.RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.NewItems.Count; i++) to[e.NewStartingIndex + i] = convert((TFrom)e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Move:
                    TTo moved = to[e.OldStartingIndex];
                    to.RemoveAt(e.OldStartingIndex);
                    to.Insert(e.NewStartingIndex, moved);
                    break;
                default:
                    Refill(to, from, convert);
                    break;
            }
        }

        private static void Insert<TFrom, TTo>(IList items, int index, IList<TTo> to, Func<TFrom, TTo> convert)
        {
            for (int i = 0; i < items.Count; i++) to.Insert(index + i, convert((TFrom)items[i]));
        }

        private static void Refill<TFrom, TTo>(IList<TTo> to, IList<TFrom> from, Func<TFrom, TTo> convert)
        {
            to.Clear();
            foreach (TFrom item in from) to.Add(convert(item));
        }
    }
}
