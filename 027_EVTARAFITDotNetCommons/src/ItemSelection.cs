/*
 * Pairs a fixed item with a selection flag for check lists, so bound views can track selection.
 * PropertyChanged fires only when IsSelected actually changes. The constructors set the flag
 * without raising the event.
 */
using System.ComponentModel;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// An item with a selection flag, for check lists.
    /// </summary>
    public class ItemSelection<T> : INotifyPropertyChanged
    {
        private bool _isSelected;

        public ItemSelection(T item)
            : this(item, false)
        {
        }

        public ItemSelection(T item, bool isSelected)
        {
            Item = item;
            _isSelected = isSelected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Item { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Setting the value it already has returns early, so no notification fires.
                if (_isSelected == value) return;
                _isSelected = value;
                // The delegate is copied first so a handler removed on another thread cannot leave
                // a null between the check and the call.
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public override string ToString()
        {
            // A null item shows as an empty string.
            return Item == null ? string.Empty : Item.ToString();
        }
    }
}
