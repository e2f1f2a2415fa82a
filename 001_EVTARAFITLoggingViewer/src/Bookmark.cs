/*
 * Wraps a LoggingEventVM with editable text, raising PropertyChanged when Text changes, and orders
 * bookmarks by their event's Time so a sorted selection is in time order.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.Logging.Viewer
{
    public class Bookmark : INotifyPropertyChanged, IComparable<Bookmark>
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }


        public LoggingEventVM LoggingEvent
        {
            get;
            internal set;
        }

        /// <summary>
        /// If either bookmark has no event the two compare as equal, so such bookmarks get no fixed
        /// place in a sort.
        /// </summary>
        public int CompareTo(Bookmark other)
        {
            if (LoggingEvent != null && other.LoggingEvent != null)
                return LoggingEvent.Time.CompareTo(other.LoggingEvent.Time);
            return 0;
        }
    }
}
