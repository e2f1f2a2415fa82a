/*
 * Wraps one log4net LoggingEvent for display in the viewer. Raw fields are read straight from the
 * event, while the Rendered* strings are filled once by Render from the text a PatternLayout
 * writes. Display state such as colour, highlight and bookmark lives on the wrapper. Its setters
 * raise PropertyChanged only when the value actually changes, so bindings refresh without
 * redundant notifications. The Bookmark setter is the only path that changes HasBookmark.
 */
using System;
using System.Linq;
using System.Text;
using log4net.Core;
using log4net.Layout;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;

namespace EVTARA.FIT.Logging.Viewer
{
    public class LoggingEventVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Not null after construction, because the constructor rejects null; the getters below
        /// dereference it without checks.
        /// </summary>
        private LoggingEvent _loggingEvent;

        private Color _displayColor = Colors.Black;
        private bool _isHighlighted;
        private bool _hasBookmark;

        private Bookmark _bookmark;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }   

        public LoggingEventVM(LoggingEvent loggingEvent)
        {
            if (loggingEvent == null)
            {
                throw new ArgumentNullException("loggingEvent");
            }

            _loggingEvent = loggingEvent;
        }

        /// <summary>
        /// Renders at once, so the Rendered* properties are ready as soon as this constructor
        /// returns.
        /// </summary>
        public LoggingEventVM(LoggingEvent loggingEvent, PatternLayout patternLayout)
            : this(loggingEvent)
        {
            Render(patternLayout);
        }

        public Color DisplayColor
        {
            get { return _displayColor; }
            set
            {
                if (_displayColor != value)
                {
                    _displayColor = value;
                    this.NotifyPropertyChanged("DisplayColor");
                }
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    this.NotifyPropertyChanged("IsHighlighted");
                }
            }
        }

        /// <summary>
        /// Only the presence of the property is tested; its value is ignored.
        /// </summary>
        public bool IsFirstLoggingEvent
        {
            get { return _loggingEvent.Properties.Contains("IsFirstLoggingEvent"); }
        }

        // Call this before attempting to view any rendered values
        public void Render(PatternLayout patternLayout)
        {
            StringBuilder stringBuilder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(stringBuilder);
            patternLayout.Format(stringWriter, _loggingEvent);
            string logText = stringBuilder.ToString();
            stringWriter.Dispose();

            // The layout must write ten fields separated by Σ, in the order assigned below. Fewer
            // than nine separators leave the array short, and the indexing throws
            // IndexOutOfRangeException. The split stops at ten parts, so with eleven pieces the
            // tenth and eleventh stay joined in RenderedThread. A Σ inside an earlier field, such
            // as the message, shifts every later field by one.
            string[] values = logText.Split(new char[] { 'Σ' }, 10);
            RenderedTime = values[0];
            RenderedLevel = values[1];
            RenderedMessage = values[2];
            RenderedFile = values[3];
            RenderedType = values[4];
            RenderedMethod = values[5];
            RenderedLine = values[6];
            RenderedException = values[7];
            RenderedLogger = values[8];
            RenderedThread = values[9];
        }

        /// <summary>
        /// These are read from the event on every access. They are also the names the query
        /// language resolves, since QueryBuilder prefixes every public property name with the event
        /// variable.
        /// </summary>
        public Level Level { get { return _loggingEvent.Level; } }
        public string File { get { return _loggingEvent.LocationInformation.FileName; } }
        public string Type { get { return _loggingEvent.LocationInformation.ClassName; } }
        public string Method { get { return _loggingEvent.LocationInformation.MethodName; } }
        public string Line { get { return _loggingEvent.LocationInformation.LineNumber; } }
        public string Message { get { return _loggingEvent.RenderedMessage; } }
        public string Logger { get { return _loggingEvent.LoggerName; } }
        public string Thread { get { return _loggingEvent.ThreadName; } }
        public DateTime Time { get { return _loggingEvent.TimeStamp; } }

        public string RenderedTime { get; set; }
        public string RenderedLevel { get; set; }
        public string RenderedMessage { get; set; }
        public string RenderedFile { get; set; }
        public string RenderedType { get; set; }
        public string RenderedMethod { get; set; }
        public string RenderedLine { get; set; }
        public string RenderedException { get; set; }
        public string RenderedLogger { get; set; }
        public string RenderedThread { get; set; }

        public LoggingEvent Source { get { return _loggingEvent; } }

        public Bookmark Bookmark
        {
            get { return _bookmark; }
            // Only this assembly can assign a bookmark. Assigning null clears HasBookmark, and any
            // other value sets it.
            internal set
            {
                if (_bookmark != value)
                {
                    _bookmark = value;
                    this.HasBookmark = (_bookmark != null);
                }
            }
        }

        public bool HasBookmark
        {
            get { return _hasBookmark; }
            private set
            {
                if (_hasBookmark != value)
                {
                    _hasBookmark = value;
                    this.NotifyPropertyChanged("HasBookmark");
                }
            }
        }

        public string LoggingEventSource { get; internal set; }
    }
}
