using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Keeps a collection of wrappers in step with a source collection of values, both ways and item for item: a
    /// wrapper is made for each source value, a wrapper added to or removed from the target adds or removes its
    /// value in the source, and a change of a wrapper's value is written to its place in the source.
    /// </summary>
    public class WrapperCollection<T> : ObservableCollectionBinder<T, IWrapper<T>>
    {
        private readonly List<IWrapper<T>> _hooked = new List<IWrapper<T>>();

        public WrapperCollection(Func<T, IWrapper<T>> newWrapperFunc)
            : base(newWrapperFunc, w => w.Item)
        {
            Target.CollectionChanged += Target_CollectionChanged;
        }

        private void Target_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var wrapper in _hooked.ToArray())
            {
                if (Target.Contains(wrapper)) continue;
                wrapper.ItemChanged -= Wrapper_ItemChanged;
                _hooked.Remove(wrapper);
            }
            foreach (var wrapper in Target)
            {
                if (_hooked.Contains(wrapper)) continue;
                wrapper.ItemChanged += Wrapper_ItemChanged;
                _hooked.Add(wrapper);
            }
        }

        private void Wrapper_ItemChanged(object sender, EventArgs e)
        {
            var wrapper = (IWrapper<T>)sender;
            int index = Target.IndexOf(wrapper);
            if (Source != null && index >= 0 && index < Source.Count)
                Update(() => Source[index] = wrapper.Item);
        }
    }
}
