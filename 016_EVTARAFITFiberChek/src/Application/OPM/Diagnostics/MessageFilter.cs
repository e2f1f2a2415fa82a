/*
 * Decides which trace messages are shown, using four direction and channel switches plus an
 * exclusion and an inclusion list of message types. It raises Updated whenever a change could
 * alter that decision, so a view can refilter. Each list is kept as a user-editable
 * comma-separated string and as a parsed list of trimmed, upper-cased entries; setting the string
 * reparses the list before Updated fires, so listeners always see the new list. Passes applies the
 * switches first, then the exclusions, then the inclusions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.OPM.Diagnostics
{
    /// <summary>
    /// Marked serializable because PowerChekDiagnosticsModel writes an instance into its settings
    /// storage and reads it back.
    /// </summary>
    [Serializable()]
    public class MessageFilter : INotifyPropertyChanged, IDisposable
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        /// <summary>
        /// Raised after any setting change that can alter what Passes returns; it carries no name,
        /// so listeners reevaluate every message.
        /// </summary>
        public event Action Updated;

        private bool _showIncomming, _showOutgoing, _showUSB, _showBT;
        private String _exclusionFilterString;
        private String _inclusionFilterString;
        /// <summary>
        /// These hold the parsed forms of the filter strings and are compared by exact string
        /// equality with TraceMessageInfo.MessageType.
        /// </summary>
        private List<String> _exclusionFilters;
        private List<String> _inclusionFilters;
        private bool _enableExclusionFilter, _enableInclusionFilter;
        /// <summary>
        /// By default types 11 and B3 are excluded: the setter parses "11, B3" into the list ["11",
        /// "B3"]. No Updated handler can be attached yet, so none fires here.
        /// </summary>
        public MessageFilter()
        {
            _showIncomming = _showOutgoing = _showBT = _showUSB = true;
            _exclusionFilters = new List<String>();
            _inclusionFilters = new List<String>();
            _enableExclusionFilter = _enableInclusionFilter = true;
            ExclusionMsgFilter = "11, B3";
        }

        /// <summary>
        /// A message must clear each enabled gate in order. Example with the defaults: an incoming
        /// USB message of type 11 gets past the four switches, matches an exclusion and is
        /// rejected. A message of type 2A gets past the exclusions and, because the inclusion list
        /// is empty, is accepted.
        /// </summary>
        public bool Passes(TraceMessageInfo msg)
        {
            if (!ShowIncomming && !msg.IsOutgoing) return false;
            if (!ShowOutgoing && msg.IsOutgoing) return false;
            if (!ShowUSB && !msg.IsBluetooth) return false;
            if (!ShowBT && msg.IsBluetooth) return false;

            if (EnableExclusionFilter)
            {
                foreach (var item in _exclusionFilters)
                {
                    if (msg.MessageType == item) return false;
                }
            }

            // An empty inclusion list means no restriction rather than rejecting everything;
            // otherwise only listed types pass. Exclusions win over inclusions because they are
            // checked first.
            if (EnableInclusionFilter && _inclusionFilters.Count > 0)
            {
                foreach (var item in _inclusionFilters)
                {
                    if (msg.MessageType == item) return true;
                }
                return false;
            }
            return true;
        }

        public bool ShowIncomming
        {
            get { return _showIncomming; }
            set
            {
                if (_showIncomming != value)
                {
                    _showIncomming = value;
                    NotifyPropertyChanged("ShowIncomming");
                    if (null != Updated) Updated();
                }
            }
        }

        public bool ShowOutgoing
        {
            get { return _showOutgoing; }
            set
            {
                if (_showOutgoing != value)
                {
                    _showOutgoing = value;
                    NotifyPropertyChanged("ShowOutgoing");
                    if (null != Updated) Updated();
                }
            }
        }

        public bool ShowUSB
        {
            get { return _showUSB; }
            set
            {
                if (_showUSB != value)
                {
                    _showUSB = value;
                    NotifyPropertyChanged("ShowUSB");
                    if (null != Updated) Updated();
                }
            }
        }

        public bool ShowBT
        {
            get { return _showBT; }
            set
            {
                if (_showBT != value)
                {
                    _showBT = value;
                    NotifyPropertyChanged("ShowBT");
                    if (null != Updated) Updated();
                }
            }
        }

        public String ExclusionMsgFilter
        {
            get { return _exclusionFilterString; }
            set
            {
                if (_exclusionFilterString != value)
                {
                    _exclusionFilterString = value;
                    NotifyPropertyChanged("ExclusionMsgFilter");
                    ParseMsgTypeFilterString(_exclusionFilterString, _exclusionFilters);
                    // Updated fires only while the exclusion filter is enabled, since a disabled
                    // list cannot change the outcome. The new list is still stored for when the
                    // filter is enabled again.
                    if (_enableExclusionFilter && null != Updated) Updated();
                }
            }
        }

        public String InclusionMsgFilter
        {
            get { return _inclusionFilterString; }
            set
            {
                if (_inclusionFilterString != value)
                {
                    _inclusionFilterString = value;
                    NotifyPropertyChanged("InclusionMsgFilter");
                    ParseMsgTypeFilterString(_inclusionFilterString, _inclusionFilters);
                    if (_enableInclusionFilter && null != Updated) Updated();
                }
            }
        }

        /// <summary>
        /// Rebuilds the target list in place, so the list objects held by the fields never change.
        /// Example: " b3,11 ,," yields ["B3", "11"]. Upper-casing lets lower-case input match types
        /// formatted as upper-case hex.
        /// </summary>
        private static void ParseMsgTypeFilterString(String str, List<String> filters)
        {
            filters.Clear();
            foreach (var item in str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                filters.Add(item.Trim().ToUpperInvariant());
            }
        }

        public bool EnableExclusionFilter
        {
            get { return _enableExclusionFilter; }
            set
            {
                if (_enableExclusionFilter != value)
                {
                    _enableExclusionFilter = value;
                    NotifyPropertyChanged("EnableExclusionFilter");
                    if (null != Updated) Updated();
                }
            }
        }

        public bool EnableInclusionFilter
        {
            get { return _enableInclusionFilter; }
            set
            {
                if (_enableInclusionFilter != value)
                {
                    _enableInclusionFilter = value;
                    NotifyPropertyChanged("EnableInclusionFilter");
                    if (null != Updated) Updated();
                }
            }
        }
        /// <summary>
        /// Only detaches handlers; the filter still works afterwards and keeps its settings.
        /// </summary>
        public void Dispose()
        {
            PropertyChanged = null;
            Updated = null;
        }
    }
}
