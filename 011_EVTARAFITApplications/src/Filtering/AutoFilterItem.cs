using System;
using System.ComponentModel;

namespace EVTARA.FIT.Applications.Filtering
{
    /// <summary>
    /// One checkbox entry of an auto-filter list. It wraps the filter for one value, and a null
    /// inner filter marks Select All.
    /// </summary>
    public class AutoFilterItem : IFilter, INotifyPropertyChanged, IComparable<AutoFilterItem>
    {
        #region Fields

        protected EventHandler _needsRefreshEvent;
        private bool? _isEnabled;
        private IFilter _innerFilter;

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IFilter Implementation

        public event EventHandler NeedsRefresh
        {
            add { _needsRefreshEvent += value; }
            remove { _needsRefreshEvent -= value; }
        }

        #endregion

        #region Ctor

        public AutoFilterItem(string text, IFilter innerFilter)
        {
            _isEnabled = true;
            _innerFilter = innerFilter;
            Text = text;
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// The text that will displayed for the filter item.
        /// </summary>
        public string Text
        {
            get;
            protected set;
        }

        /// <summary>
        /// True if this filter item should be included, false otherwise.
        /// </summary>
        public bool? IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyPropertyChanged("IsEnabled");
                    // PropertyChanged is always raised on a change. NeedsRefresh is raised only
                    // for value entries, never for Select All.
                    if (_innerFilter != null && _needsRefreshEvent != null)
                    {
                        _needsRefreshEvent.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion

        #region Logic

        /// <summary>
        /// The inner filter that is externalized.
        /// </summary>
        public IFilter Filter
        {
            get { return _innerFilter; }
        }

        /// <summary>
        /// True if this AutoFilterItem represents the default 'Blanks' listing
        /// in the filter mini window.
        /// </summary>
        public bool IsBlankItem { get; set; }

        /// <summary>
        /// Called to determine if the specified object is to be shown in a 
        /// collection view by this item.
        /// </summary>
        public bool Passes(object obj)
        {
            if (Filter == null) return true;
            if (Filter.Passes(obj))
            {
                return IsEnabled == true;
            }
            // obj didn't pass the inner filter, so this item does not hide it.
            return true;
        }

        /// <summary>
        /// Sort order: non-empty text ascending by culture-sensitive string.Compare, then empty
        /// text, then Blanks entries last.
        /// </summary>
        public virtual int CompareTo(AutoFilterItem other)
        {
            if (IsBlankItem && other.IsBlankItem) return 0;

            if (IsBlankItem) return 1; // I come at the end of the list
            if (other.IsBlankItem) return -1; // I come at the beginning of the list

            if (string.IsNullOrEmpty(this.Text) && string.IsNullOrEmpty(other.Text)) return 0;

            if (string.IsNullOrEmpty(this.Text)) return 1; // I come at the end of the list
            if (string.IsNullOrEmpty(other.Text)) return -1;  // I come at the beginning of the list

            return string.Compare(this.Text, other.Text);
        }

        #endregion
    }
}
