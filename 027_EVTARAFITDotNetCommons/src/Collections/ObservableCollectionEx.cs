/*
 * Replaces the whole contents in one step while listeners see a single Reset rather than one event
 * per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// An ObservableCollection whose contents can be replaced at once with a single Reset notification.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> items)
            : base(items)
        {
        }

        public void Reset(IEnumerable<T> items)
        {
            // Throws if a CollectionChanged handler tries to change the collection while other
            // handlers are attached, as the base mutators do.
            CheckReentrancy();
            // Changing the inner Items list raises no events; a null sequence leaves the
            // collection empty.
            Items.Clear();
            if (items != null)
            {
                foreach (T item in items) Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
