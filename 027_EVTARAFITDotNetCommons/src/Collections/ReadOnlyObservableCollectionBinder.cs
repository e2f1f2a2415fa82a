using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Keeps a read-only target collection in step with a source collection, each source item turned into a
    /// target item once by the transform (the same target instance stays as long as its source item does).
    /// With a Dispatcher set, the target changes on the dispatcher's thread.
    /// </summary>
    public class ReadOnlyObservableCollectionBinder<TSource, TTarget>
    {
        private readonly Func<TSource, TTarget> _transform;
        private readonly ObservableCollection<TTarget> _target = new ObservableCollection<TTarget>();
        private readonly List<KeyValuePair<TSource, TTarget>> _map = new List<KeyValuePair<TSource, TTarget>>();
        private IEnumerable<TSource> _source;

        public ReadOnlyObservableCollectionBinder(Func<TSource, TTarget> transform)
        {
            if (transform == null) throw new ArgumentNullException("transform");
            _transform = transform;
            Target = new ReadOnlyObservableCollection<TTarget>(_target);
        }

        public ReadOnlyObservableCollectionBinder(IEnumerable<TSource> source, Func<TSource, TTarget> transform)
            : this(transform)
        {
            Source = source;
        }

        public ReadOnlyObservableCollection<TTarget> Target { get; private set; }

        /// <summary>The dispatcher on whose thread the target is changed; null changes it on the caller's thread.</summary>
        public Dispatcher Dispatcher { get; set; }

        public IEnumerable<TSource> Source
        {
            get { return _source; }
            set
            {
                var old = _source as INotifyCollectionChanged;
                if (old != null) old.CollectionChanged -= Source_CollectionChanged;
                _source = value;
                var notifying = _source as INotifyCollectionChanged;
                if (notifying != null) notifying.CollectionChanged += Source_CollectionChanged;
                Sync();
            }
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Sync();
        }

        private void Sync()
        {
            Dispatcher dispatcher = Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess()) dispatcher.BeginInvoke((Action)Sync);
            else Rebuild();
        }

        private void Rebuild()
        {
            List<TSource> items = _source == null ? new List<TSource>() : _source.ToList();
            var comparer = EqualityComparer<TSource>.Default;
            var newMap = new List<KeyValuePair<TSource, TTarget>>();
            foreach (TSource item in items)
            {
                int index = _map.FindIndex(p => comparer.Equals(p.Key, item));
                if (index >= 0)
                {
                    newMap.Add(_map[index]);
                    _map.RemoveAt(index);
                }
                else newMap.Add(new KeyValuePair<TSource, TTarget>(item, _transform(item)));
            }
            _map.Clear();
            _map.AddRange(newMap);

            // Bring the target to the new order with the fewest changes.
            for (int i = 0; i < newMap.Count; i++)
            {
                TTarget wanted = newMap[i].Value;
                int current = IndexOfReference(wanted, i);
                if (current < 0) _target.Insert(i, wanted);
                else if (current != i) _target.Move(current, i);
            }
            while (_target.Count > newMap.Count) _target.RemoveAt(_target.Count - 1);
        }

        private int IndexOfReference(TTarget item, int start)
        {
            for (int i = start; i < _target.Count; i++)
            {
                if (EqualityComparer<TTarget>.Default.Equals(_target[i], item)) return i;
            }
            return -1;
        }
    }
}
