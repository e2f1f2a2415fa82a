/*
 * Holds the state behind a log viewer. It loads log events from files or from live network, IPC or
 * logcat sources into an observable collection of LoggingEventVM items. It decides for each event
 * whether it passes the level, inclusion and exclusion filters, keeps bookmarks linked both ways
 * to events, exports events as text or binary, and persists its settings as JSON. _patternLayout
 * renders every event as it is wrapped, while _patternLayoutForFile renders text output; both keep
 * their default-constructed form until UpdateLayoutPattern runs. OpenFiles, Rerender and
 * ResortByTimestamp replace _dataSource and raise "DataSource", so consumers must re-read
 * DataSource after that notification. Live highlight refresh is only hooked up once LoadSettings
 * has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows.Media;

using log4net.Appender;
using log4net.Core;
using log4net.Layout;

using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;

using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;

namespace EVTARA.FIT.Logging.Viewer {
    /// <summary>
    /// Bindable view model; callers on other threads are routed through ThreadMarshaller by
    /// OpenFiles and OnLoggingEventReceived before they touch bound collections.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged on the caller's thread; OpenFiles posts this through
        /// ThreadMarshaller when it runs off the marshaller's thread, while the other callers
        /// invoke it directly.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Position matters: the constructor uses each position as the default DisplayIndex, and
        /// UpdateLayoutPattern reads positions 1 to 10, so the order of the ten columns after
        /// Bookmarks fixes the field order of the combined render pattern.
        /// </summary>
        public static readonly string[] ColumnNames = new string[] { "Bookmarks", "Time", "Level", "Message", "File", "Type", "Method", "Line", "Exception", "Logger", "Thread" };

        /// <summary>
        /// One entry per ColumnNames item, created in the constructor; LoadSettings and
        /// SaveSettings index it by those same names.
        /// </summary>
        private Dictionary<string, ColumnProperties> _columnProperties = new Dictionary<string, ColumnProperties>();
        /// <summary>
        /// Renders each event as it is wrapped in a LoggingEventVM; the file layout below renders
        /// export and live-append lines. UpdateLayoutPattern replaces both.
        /// </summary>
        private PatternLayoutEx _patternLayout = new PatternLayoutEx();
        private PatternLayoutEx _patternLayoutForFile = new PatternLayoutEx();

        /// <summary>
        /// Replaced as a whole by OpenFiles, Rerender and ResortByTimestamp, but changed in place
        /// by ConnectRealTime and live event receipt.
        /// </summary>
        private ObservableCollection<LoggingEventVM> _dataSource;
        /// <summary>
        /// Null means no data filter. Unlike the inclusion and exclusion filters, it acts when
        /// events are loaded or received, so rejected events never enter _dataSource.
        /// </summary>
        private LoggingEventQuery _dataFilter = null;

        private LoggingEventQuery _inclusionFilter = new LoggingEventQuery();
        private LoggingEventQuery _exclusionFilter = new LoggingEventQuery();

        /// <summary>
        /// Ascending severity order. The persisted "FilterLevel" is an index into this array and
        /// the "LevelColors" list is stored in this order, so reordering it changes what existing
        /// settings files mean; for example, index 2 is Debug.
        /// </summary>
        private static readonly Level[] Levels = new Level[] { Level.Finest, Level.Trace, Level.Debug, Level.Info, Level.Warn, Level.Error, Level.Fatal };

        /// <summary>
        /// Levels missing from this map leave an event's DisplayColor unchanged wherever colors are
        /// applied.
        /// </summary>
        private IDictionary<Level, Color> _levelColors = new Dictionary<Level, Color>();

        private LoggingEventQuery _searchQuery = new LoggingEventQuery();

        /// <summary>
        /// Built once in the static constructor; an instance picks one entry whenever
        /// FilterLevelComparison changes.
        /// </summary>
        static Dictionary<LevelComparison, Func<Level, Level, bool>> _levelComparisonMap;

        LevelComparison _levelComparison;
        /// <summary>
        /// Cached predicate read by PassesLevelFilter; it is assigned only in the
        /// FilterLevelComparison setter.
        /// </summary>
        Func<Level, Level, bool> _levelComparisonFunc;

        Level _filterLevel;

        /// <summary>
        /// In-memory settings tree. LoadSettings clears and refills it and OpenFiles records the
        /// opened paths in it. SaveSettings writes into it without clearing it, so keys this class
        /// never touches survive a load and save round trip.
        /// </summary>
        IndexedPropertyMap _persistentSettings;

        /// <summary>
        /// Creates a ColumnProperties for every column with DisplayIndex equal to its position,
        /// then sets the default patterns and visibility. Bookmarks gets no render pattern, and
        /// File and Type get empty ones.
        /// </summary>
        public ViewModel() {
            for (int i = 0; i < ColumnNames.Length; ++i) {
                var cp = new ColumnProperties();
                cp.DisplayIndex = i;
                _columnProperties.Add(ColumnNames[i], cp);
            }

            _columnProperties["Time"].RenderPattern = "%date{hh:mm:ss.fff}";
            _columnProperties["Level"].RenderPattern = "%level";
            _columnProperties["Message"].RenderPattern = "%message";
            _columnProperties["File"].RenderPattern = "";
            _columnProperties["Type"].RenderPattern = "";
            _columnProperties["Method"].RenderPattern = "%type{1}.%method()";
            _columnProperties["Line"].RenderPattern = "%line";
            _columnProperties["Exception"].RenderPattern = "%exception";
            _columnProperties["Logger"].RenderPattern = "%logger";
            _columnProperties["Thread"].RenderPattern = "%thread";

            _columnProperties["Bookmarks"].IsVisible = true;
            _columnProperties["Time"].IsVisible = true;
            _columnProperties["Level"].IsVisible = true;
            _columnProperties["Message"].IsVisible = true;
            _columnProperties["File"].IsVisible = false;
            _columnProperties["Type"].IsVisible = false;
            _columnProperties["Method"].IsVisible = true;
            _columnProperties["Line"].IsVisible = true;
            _columnProperties["Exception"].IsVisible = true;
            _columnProperties["Logger"].IsVisible = false;
            _columnProperties["Thread"].IsVisible = true;

            // Assigned through the properties so that the comparison predicate gets cached;
            // nothing can be subscribed to EffectiveFilterUpdated yet during construction.
            FilterLevelComparison = LevelComparison.GreaterThanOrEqualTo;
            FilterLevel = Level.Debug;

            // Forwards edits to either filter as EffectiveFilterUpdated; LoadSettings and
            // LoadInclusionFilter attach the same handler to the filters they create.
            _inclusionFilter.Updated += this.filter_Updated;
            _exclusionFilter.Updated += this.filter_Updated;

            _dataSource = new ObservableCollection<LoggingEventVM>();

            _persistentSettings = new IndexedPropertyMap();

            // One reusable buffer for text rendering: RenderLoggingEventLine formats into the
            // writer, reads the builder and clears it again.
            _renderSB = new StringBuilder();
            _renderSW = new StringWriter(_renderSB);

            _bookmarks = new ObservableCollection<Bookmark>();
            Bookmarks = new ReadOnlyObservableCollection<Bookmark>(_bookmarks);
        }

        /// <summary>
        /// Reads a JSON settings file and applies each known key. A missing or unusable key leaves
        /// the current value in place, except for two defaults written into the map before they are
        /// read.
        /// </summary>
        public void LoadSettings( string file ) {
            
            _persistentSettings.ClearAll();
            SSTUtils.ReadJSON(file, _persistentSettings);

            IPropertyMap columnPropertiesMap = null;
            if (!_persistentSettings.HasProperty("ColumnProperties")) {
                columnPropertiesMap = _persistentSettings.SetNewPropertyMap("ColumnProperties");
            }
            else {
                columnPropertiesMap = _persistentSettings.GetPropertyMap("ColumnProperties");
            }

            // A file without a "Bookmarks" column entry predates that column at position 0, so
            // each loaded index is shifted by one; if such a file gave Time index 0, Time ends at
            // DisplayIndex 1.
            int offset = columnPropertiesMap.HasProperty("Bookmarks") ? 0 : 1;
            foreach (string column in ColumnNames) {
                // Columns absent from the file keep their constructor defaults.
                if (columnPropertiesMap.CanGetPropertyMap(column)) {
                    _columnProperties[column].SyncFromPropertyMap(columnPropertiesMap.GetPropertyMap(column));
                    _columnProperties[column].DisplayIndex += offset;
                }
            }

            // Entry i is the color of Levels[i] as an 8-digit hex ARGB string, the same layout
            // that SaveSettings writes.
            IPropertyList levelColors = _persistentSettings.GetPropertyList("LevelColors");
            if (levelColors != null) {
                for (int i = 0; i < Levels.Length; ++i) {
                    _levelColors[Levels[i]] = GetColor(levelColors.GetString(i));
                }
            }

            // Stored as an index into Levels; -1 comes back as Level.All, for example 3 becomes
            // Info, and any other out-of-range number keeps the current level.
            if (_persistentSettings.CanGetInt("FilterLevel")) {
                int index = _persistentSettings.GetInt("FilterLevel");
                if (index == -1) {
                    FilterLevel = Level.All;
                }
                else if (index >= 0 && index < Levels.Length) {
                    FilterLevel = Levels[index];
                }
            }

            // Stored as the enum member's name; text that fails to parse keeps the current
            // comparison.
            if (_persistentSettings.CanGetString("FilterLevelComparison")) {
                LevelComparison lc;
                if (Enum.TryParse(_persistentSettings.GetString("FilterLevelComparison"), out lc)) {
                    FilterLevelComparison = lc;
                }
            }

            // The defaults are written into the settings map itself, so the reads below find them
            // and the next SaveSettings writes them out.
            if (!_persistentSettings.HasProperty("ClearDataOnFirstLoggingEvent")) {
                _persistentSettings.SetBool("ClearDataOnFirstLoggingEvent", true);
            }
            if (!_persistentSettings.HasProperty("EventCountThreshold")) {
                _persistentSettings.SetInt("EventCountThreshold", 1000);
            }

            EnableEventCountThreshold = _persistentSettings.GetBool("EnableEventCountThreshold");
            EventCountThreshold = _persistentSettings.GetInt("EventCountThreshold");
            ClearDataOnFirstLoggingEvent = _persistentSettings.GetBool("ClearDataOnFirstLoggingEvent");

            // One serializer serves all three filters, and SetData must come before each
            // Deserialize. A loaded inclusion or exclusion filter replaces the field, so the
            // Updated handler is attached to the new instance.
            var mcoSerializer = new MCOSSTSerializer();

            if (_persistentSettings.CanGetPropertyMap("DataFilter")) {
                mcoSerializer.SetData(_persistentSettings.GetPropertyMap("DataFilter"));
                _dataFilter = mcoSerializer.Deserialize<LoggingEventQuery>();
            }

            if (_persistentSettings.CanGetPropertyMap("InclusionFilter")) {
                mcoSerializer.SetData(_persistentSettings.GetPropertyMap("InclusionFilter"));
                _inclusionFilter = mcoSerializer.Deserialize<LoggingEventQuery>();
                _inclusionFilter.Updated += this.filter_Updated;
            }

            if (_persistentSettings.CanGetPropertyMap("ExclusionFilter")) {
                mcoSerializer.SetData(_persistentSettings.GetPropertyMap("ExclusionFilter"));
                _exclusionFilter = mcoSerializer.Deserialize<LoggingEventQuery>();
                _exclusionFilter.Updated += this.filter_Updated;
            }

            // Search starts disabled. searchQuery_Updated is subscribed only here, so edits to
            // SearchQuery refresh highlights only after this method has run.
            _searchQuery.IsEnabled = false;
            _searchQuery.Updated += this.searchQuery_Updated;
        }

        /// <summary>
        /// Rebuilds each section with SetNew calls, so stale column or color entries are replaced,
        /// then writes the whole map, including the OpenFiles list that OpenFiles recorded.
        /// </summary>
        public void SaveSettings(string file) {
            
            var columnPropertiesMap = _persistentSettings.SetNewPropertyMap("ColumnProperties");
            foreach (var column in _columnProperties.Keys) {
                var columnMap = columnPropertiesMap.SetNewPropertyMap(column);
                _columnProperties[column].SyncToPropertyMap(columnMap);
            }
            
            // Written in Levels order, and any level without a color is saved as black, so after a
            // save and load every level in Levels has a color.
            var levelColors = _persistentSettings.SetNewPropertyList("LevelColors");
            for (int i = 0; i < Levels.Length; ++i) {
                if (_levelColors.ContainsKey(Levels[i])) {
                    levelColors.AddString(ToARBGString(_levelColors[Levels[i]]));
                } else {
                    levelColors.AddString(ToARBGString(Colors.Black));
                }
            }

            // IndexOf gives -1 for any level outside Levels, such as Level.All, and LoadSettings
            // reads -1 back as Level.All.
            _persistentSettings.SetInt("FilterLevel", Array.IndexOf(Levels, _filterLevel));
            _persistentSettings.SetString("FilterLevelComparison", _levelComparison.ToString());

            _persistentSettings.SetBool("EnableEventCountThreshold", EnableEventCountThreshold);
            _persistentSettings.SetInt("EventCountThreshold", EventCountThreshold);
            _persistentSettings.SetBool("ClearDataOnFirstLoggingEvent", ClearDataOnFirstLoggingEvent);
            
            // The data filter is written only when one is set; the inclusion and exclusion filters
            // are always written.
            if (_dataFilter != null) {
                var serializer = new ObjectMap(_persistentSettings.SetNewPropertyMap("DataFilter"));
                serializer.SetRootObject(_dataFilter);
            }

            {
                var serializer = new ObjectMap(_persistentSettings.SetNewPropertyMap("InclusionFilter"));
                serializer.SetRootObject(_inclusionFilter);
            }

            {
                var serializer = new ObjectMap(_persistentSettings.SetNewPropertyMap("ExclusionFilter"));
                serializer.SetRootObject(_exclusionFilter);
            }

            SSTUtils.WriteJSON(_persistentSettings, file);
        }

        /// <summary>
        /// Replaces the inclusion filter with one read from a standalone JSON file and moves the
        /// Updated handler from the old instance to the new one. Only "InclusionFilter" is
        /// notified; EffectiveFilterUpdated is not raised here.
        /// </summary>
        public void LoadInclusionFilter(String file) {
            var map = new EVTARA.FIT.SST.PropertyMap();
            SSTUtils.ReadJSON(file, map);

            var mcoSerializer = new MCOSSTSerializer();
            mcoSerializer.SetData(map);
            if (_inclusionFilter != null) {
                _inclusionFilter.Updated -= this.filter_Updated;
            }
            _inclusionFilter = mcoSerializer.Deserialize<LoggingEventQuery>();
            _inclusionFilter.Updated += this.filter_Updated;
            NotifyPropertyChanged("InclusionFilter");
        }

        /// <summary>
        /// Writes the inclusion filter alone in the format LoadInclusionFilter reads.
        /// </summary>
        public void SaveInclusionFilter(String file) {
            var map = new EVTARA.FIT.SST.PropertyMap();
            var serializer = new ObjectMap(map);
            serializer.SetRootObject(_inclusionFilter);

            SSTUtils.WriteJSON(map, file);
        }

        /// <summary>
        /// Discards the per-file success flag that OpenFiles returns.
        /// </summary>
        public void OpenFile(String filePath) {
            OpenFiles(new string[] { filePath });
        }

        /// <summary>
        /// Returns one flag per input path, in input order. Each file is tried first as the
        /// rolling-file binary format, then as a logcat file. Events from every readable file are
        /// pooled, data-filtered, capped, colored, highlighted and sorted by time, and then replace
        /// both DataSource and the bookmark list. When no file is readable, both stay as they were.
        /// An empty list returns an empty array and leaves the "OpenFiles" setting untouched.
        /// </summary>
        public bool[] OpenFiles(IList<string> files) {

            if (files.Count == 0) {
                return new bool[0];
            }

            // Records every path attempted, including files that fail to open.
            var filesList = _persistentSettings.SetNewPropertyList("OpenFiles");

            var allResults = new bool[files.Count];        
            var tempDataSource = new List<LoggingEventVM>();
            var bookmarks = new List<Bookmark>();
            bool someDataWasAdded = false;

            int i = 0;
            IList<LoggingEvent> logEvents = null;
            IDictionary<string, object> properties = null;
            foreach (string filePath in files) {
                
                filesList.AddString(filePath);

                string fileName = Path.GetFileName(filePath);
                if (EVTARARollingFileAppender.OpenLogFile(filePath, ref logEvents, ref properties)) {

                    var lst = logEvents.Select(e => new LoggingEventVM(e, _patternLayout)).ToList();

                    if (properties != null) {
                        // Bookmarks in a binary file map a position within that file's events to
                        // text; positions outside the file's event list are skipped. Each kept
                        // bookmark is linked to its event in both directions.
                        var indexToText = properties.Get("Bookmarks") as IDictionary<int, string>;
                        if (indexToText != null) {
                            foreach (var kvp in indexToText) {
                                var index = kvp.Key;
                                if (0 <= index && index < lst.Count) {
                                    var b = new Bookmark();
                                    b.Text = kvp.Value;
                                    var e = lst[index];
                                    b.LoggingEvent = e;
                                    e.Bookmark = b;
                                    bookmarks.Add(b);
                                }
                            }
                        }
                    }

                    foreach (LoggingEventVM e in lst) {
                        // Only the file name is kept, not the directory, so files with the same
                        // name in different folders show the same source.
                        e.LoggingEventSource = fileName;
                        tempDataSource.Add(e);
                    }
                    someDataWasAdded = true;
                    allResults[i++] = true;
                }
                else if (ADBLogCatAdapter.OpenLogFile(filePath, out logEvents)) {
                    foreach (LoggingEventVM e in logEvents.Select(e => new LoggingEventVM(e, _patternLayout))) {
                        e.LoggingEventSource = fileName;
                        tempDataSource.Add(e);
                    }
                    someDataWasAdded = true;
                    allResults[i++] = true;
                }
                else {
                    allResults[i++] = false;
                }
            }

            if (someDataWasAdded) {

                // The query is lazy. The data filter comes before Take, so the threshold counts
                // only events that were kept. Take keeps pooled events in file order before the
                // time sort: with threshold 1000 and two files of 800 events each, all 800 of the
                // first and 200 of the second survive.
                IEnumerable<LoggingEventVM> tempDataSourceFiltered = tempDataSource;
                if (_dataFilter != null && _dataFilter.IsEnabled && !_dataFilter.IsEmpty) {
                    tempDataSourceFiltered = tempDataSourceFiltered.Where(e => _dataFilter.Matches(e));
                }
                if (EnableEventCountThreshold && EventCountThreshold > 0) {
                    tempDataSourceFiltered = tempDataSourceFiltered.Take(EventCountThreshold);
                }

                // This loop and the OrderBy below each evaluate the lazy query, but both see the
                // same LoggingEventVM instances, so the colors and highlights set here carry over.
                foreach (var e in tempDataSourceFiltered) {
                    if (_levelColors.ContainsKey(e.Level)) {
                        e.DisplayColor = _levelColors[e.Level];
                    }
                    if (!_searchQuery.IsEmpty && _searchQuery.IsValid) {
                        e.IsHighlighted = _searchQuery.Matches(e);
                    }
                }

                // The new collection is assigned here on the calling thread; only the notification
                // and the bookmark update are posted to the marshaller.
                _dataSource = new ObservableCollection<LoggingEventVM>(tempDataSourceFiltered.OrderBy(e => e.Time));

                // Uses Bookmark's default comparer to order bookmarks gathered from several files.
                bookmarks = bookmarks.OrderBy(b => b).ToList();

                // When called off the marshaller's thread, the bound bookmark collection is
                // changed only through the marshaller, and "DataSource" is announced there after
                // _dataSource has already been replaced.
                if (ThreadMarshaller != null && ThreadMarshaller.IsInvokeRequired()) {
                    ThreadMarshaller.InvokeAsync((Action<string>)NotifyPropertyChanged, "DataSource");
                    ThreadMarshaller.InvokeAsync((Action)(() => {
                        _bookmarks.Clear();
                        _bookmarks.AddRange(bookmarks);        
                    }));
                }
                else {
                    NotifyPropertyChanged("DataSource");
                    _bookmarks.Clear();
                    _bookmarks.AddRange(bookmarks);
                }
            }

            return allResults;
        }

        private InterProcCom.ComNode _comNode;
        private ADBLogCatAdapter _logCatAdapter;
        private UdpBinAppenderListener _udpListener;
        private TcpBinAppenderServer _tcpListener;

        public void ConnectRealTime(ConnectionType type, string connectionString, bool includeStdInErr) {
            if (String.IsNullOrWhiteSpace(connectionString)) {
                return;
            }
            switch (type) {
                case ConnectionType.DotNetIPC:
                    DisconnectRealTime();
                    _dataSource.Clear();
                    _comNode = new InterProcCom.ComNode(connectionString);
                    _comNode.MessageReceived += this.comNode_MessageReceived;
                    _comNode.Connect();
                    break;
                case ConnectionType.AndroidADB:
                    DisconnectRealTime();
                    _dataSource.Clear();
                    _logCatAdapter = new ADBLogCatAdapter();
                    _logCatAdapter.LoggingEventReceived += OnLoggingEventReceived;
                    _logCatAdapter.Start(connectionString, includeStdInErr);
                    break;
                case ConnectionType.UdpBinary:
                    DisconnectRealTime();
                    _dataSource.Clear();
                    _udpListener = new UdpBinAppenderListener();
                    _udpListener.LoggingEventReceived += OnLoggingEventReceived;
                    _udpListener.Start(int.Parse(connectionString));
                    break;
                case ConnectionType.TcpBinary:
                    DisconnectRealTime();
                    _dataSource.Clear();
                    _tcpListener = new TcpBinAppenderServer();
                    _tcpListener.LoggingEventReceived += OnLoggingEventReceived;

                    string ipAddress = null;
                    string sPort = null;
                    var strs = connectionString.Split(':');
                    if (strs.Length == 1) {
                        sPort = strs[0];
                    }
                    if (strs.Length == 2) {
                        ipAddress = strs[0];
                        sPort = strs[1];
                    }

                    _tcpListener.Start(ipAddress, int.Parse(sPort));
                    break;
            }
        }

        /// <summary>
        /// Stops each active source, detaches its handler and clears its field; with nothing
        /// connected it does nothing.
        /// </summary>
        public void DisconnectRealTime() {
            if (_comNode != null) {
                _comNode.MessageReceived -= this.comNode_MessageReceived;
                _comNode.Disconnect();
                _comNode.Dispose();
                _comNode = null;
            }
            if (_logCatAdapter != null) {
                _logCatAdapter.Stop();
                _logCatAdapter.LoggingEventReceived -= OnLoggingEventReceived;
                _logCatAdapter = null;
            }
            if (_udpListener != null) {
                _udpListener.Stop();
                _udpListener.LoggingEventReceived -= OnLoggingEventReceived;
                _udpListener = null;
            }
            if (_tcpListener != null) {
                _tcpListener.Stop();
                _tcpListener.LoggingEventReceived -= OnLoggingEventReceived;
                _tcpListener = null;
            }
        }

        /// <summary>
        /// When set and reporting that an invoke is required, data updates are posted through it;
        /// when null, everything runs on the caller's thread.
        /// </summary>
        public IThreadMarshaller ThreadMarshaller { get; set; }

        public IPropertyMap PersistentSettings { 
            get {
                return _persistentSettings;
            }
        }

        public ObservableCollection<LoggingEventVM> DataSource {
            get {
                return _dataSource;
            }
        }

        /// <summary>
        /// Setting this neither re-filters loaded events nor raises any notification; it affects
        /// only later file loads and live events.
        /// </summary>
        public LoggingEventQuery DataFilter {
            get {
                return _dataFilter;
            }
            set {
                _dataFilter = value;
            }
        }

        /// <summary>
        /// In OpenFiles this is the maximum number of events kept, if positive; for live events it
        /// is the trim point, with ten events of slack.
        /// </summary>
        public int EventCountThreshold { get; set; }

        public bool EnableEventCountThreshold { get; set; }

        public bool ClearDataOnFirstLoggingEvent { get; set; }

        public IDictionary<string, ColumnProperties> ColumnProperties {
            get {
                return _columnProperties;
            }
        }

        public IDictionary<Level, Color> LevelColors {
            get {
                return _levelColors;
            }
        }

        public LoggingEventQuery InclusionFilter {
            get {
                return _inclusionFilter;
            }
        }

        public LoggingEventQuery ExclusionFilter {
            get {
                return _exclusionFilter;
            }
        }

        /// <summary>
        /// Raises PropertyChanged and then EffectiveFilterUpdated, but only when the level actually
        /// changes.
        /// </summary>
        public Level FilterLevel {
            get {
                return _filterLevel;
            }
            set {
                if (_filterLevel != value) {
                    _filterLevel = value;
                    NotifyPropertyChanged("FilterLevel");
                    if (EffectiveFilterUpdated != null) {
                        EffectiveFilterUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// Besides notifying, swaps the cached predicate that PassesLevelFilter uses.
        /// </summary>
        public LevelComparison FilterLevelComparison {
            get {
                return _levelComparison;
            }
            set {
                if (_levelComparison != value) {
                    _levelComparison = value;
                    NotifyPropertyChanged("FilterLevelComparison");
                    _levelComparisonFunc = _levelComparisonMap[_levelComparison];
                    if (EffectiveFilterUpdated != null) {
                        EffectiveFilterUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// Each predicate compares the event's level (l1) with the filter level (l2) using
        /// log4net's Level operators; with GreaterThanOrEqualTo and Debug, a Warn event passes and
        /// a Trace event does not.
        /// </summary>
        static ViewModel() {
            _levelComparisonMap = new Dictionary<LevelComparison, Func<Level, Level, bool>>();
            _levelComparisonMap[LevelComparison.LessThan] = (l1, l2) => { return l1 < l2; };
            _levelComparisonMap[LevelComparison.LessThanOrEqualTo] = (l1, l2) => { return l1 <= l2; };
            _levelComparisonMap[LevelComparison.EqualTo] = (l1, l2) => { return l1 == l2; };
            _levelComparisonMap[LevelComparison.NotEqualTo] = (l1, l2) => { return l1 != l2; };
            _levelComparisonMap[LevelComparison.GreaterThanOrEqualTo] = (l1, l2) => { return l1 >= l2; };
            _levelComparisonMap[LevelComparison.GreaterThan] = (l1, l2) => { return l1 > l2; };
        }

        /// <summary>
        /// View filter: the level test first, then an enabled, non-empty inclusion filter must
        /// match, then an enabled, non-empty exclusion filter must not match. It ignores DataFilter
        /// and the search query.
        /// </summary>
        public bool PassesEffectiveFilter( LoggingEventVM e ) {
            if (!PassesLevelFilter(e)) {
                return false;
            }
            if (_inclusionFilter.IsEnabled && !_inclusionFilter.IsEmpty && !_inclusionFilter.Matches(e)) {
                return false;
            }
            if (_exclusionFilter.IsEnabled && !_exclusionFilter.IsEmpty && _exclusionFilter.Matches(e)) {
                return false;
            }
            return true;
        }

        private bool PassesLevelFilter(LoggingEventVM e) {
            return _levelComparisonFunc.Invoke(e.Level, _filterLevel);
        }

        /// <summary>
        /// Re-renders every event with the current layout and reapplies the level colors. Wrapping
        /// the same items in a new collection makes bound views reset fully.
        /// </summary>
        public void Rerender() {
            foreach (var e in _dataSource) {
                e.Render(_patternLayout);
                if (_levelColors.ContainsKey(e.Level)) {
                    e.DisplayColor = _levelColors[e.Level];
                }
            }
            _dataSource = new ObservableCollection<LoggingEventVM>(_dataSource);
            NotifyPropertyChanged("DataSource");
        }

        /// <summary>
        /// The combined layout covers the ten columns after Bookmarks in ColumnNames order, visible
        /// or not, joined by "Σ"; with the defaults it starts
        /// "%date{hh:mm:ss.fff}Σ%levelΣ%messageΣΣΣ%type{1}.%method()". The file layout joins the
        /// visible columns' patterns with tabs in DisplayIndex order. Events rendered earlier keep
        /// their old text until Rerender.
        /// </summary>
        public void UpdateLayoutPattern() {
            var patterns = new string[10];
            for (int i = 0; i < 10; ++i) {
                if (_columnProperties.ContainsKey(ColumnNames[i + 1])) {
                    patterns[i] = _columnProperties[ColumnNames[i + 1]].RenderPattern;
                }
                else {
                    patterns[i] = "";
                }
            }
            _patternLayout = new PatternLayoutEx(string.Join("Σ", patterns));

            String patternForFile = string.Join( "\t",
                _columnProperties.Values
                    .Skip(1)
                    .Where(c => c.IsVisible)
                    .OrderBy(c => c.DisplayIndex)
                    .Select(c => c.RenderPattern));

            _patternLayoutForFile = new PatternLayoutEx(patternForFile);
        }

        /// <summary>
        /// OrderBy is stable, so events with equal times keep their current relative order; live
        /// events are appended in arrival order, not time order.
        /// </summary>
        public void ResortByTimestamp() {
            var lst = _dataSource.OrderBy(e => e.Time).ToList();
            _dataSource = new ObservableCollection<LoggingEventVM>(lst);
            NotifyPropertyChanged("DataSource");
        }

        /// <summary>
        /// Keeps filter_Updated attached to queries added to an observed collection and detaches it
        /// from queries removed.
        /// </summary>
        private void filters_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e) {
            if (e != null && e.OldItems != null) {
                foreach (var item in e.OldItems.OfType<LoggingEventQuery>()) {
                    item.Updated -= this.filter_Updated;
                }
            }
            if (e != null && e.NewItems != null) {
                foreach (var item in e.NewItems.OfType<LoggingEventQuery>()) {
                    item.Updated += this.filter_Updated;
                }
            }
        }

        /// <summary>
        /// Raised when the level, the comparison, either filter or the search query changes;
        /// subscribers re-evaluate PassesEffectiveFilter.
        /// </summary>
        public event Action EffectiveFilterUpdated;

        private void filter_Updated() {
            if (EffectiveFilterUpdated != null) {
                EffectiveFilterUpdated();
            }
        }

        /// <summary>
        /// A message that is not a LoggingEvent makes the cast throw.
        /// </summary>
        private void comNode_MessageReceived(object obj) {
            OnLoggingEventReceived((LoggingEvent)obj);            
        }

        /// <summary>
        /// Re-posts itself to the marshaller's thread when needed, so every change below to
        /// _dataSource happens on that thread.
        /// </summary>
        private void OnLoggingEventReceived(LoggingEvent logEvt) {
            if (ThreadMarshaller != null && ThreadMarshaller.IsInvokeRequired()) {
                ThreadMarshaller.InvokeAsync((Action<LoggingEvent>)OnLoggingEventReceived, logEvt);
                return;
            }

            // An event carrying "IsFirstLoggingEvent" starts a new session from the sender, and
            // with the option on it wipes earlier events.
            if (ClearDataOnFirstLoggingEvent && logEvt.Properties.Contains("IsFirstLoggingEvent")) {
                _dataSource.Clear();
            }

            // Trims in batches: with threshold 1000, reaching 1010 events drops the first ten
            // positions, and the new event then makes 1001. Removal runs from index 9 down so
            // earlier removals do not shift the later indices. The trim happens even if the data
            // filter then rejects this event.
            if (EnableEventCountThreshold && _dataSource.Count >= EventCountThreshold + 10) {
                for (int i = 9; i >= 0; i--) {
                    _dataSource.RemoveAt(i);
                }
            }

            var vm = new LoggingEventVM(logEvt, _patternLayout);
            // Events rejected here are neither stored nor appended to RenderFilePath.
            if (DataFilter != null && DataFilter.IsEnabled && !DataFilter.IsEmpty && !DataFilter.Matches(vm)) {
                return;
            }

            if (_levelColors.ContainsKey(vm.Level)) {
                vm.DisplayColor = _levelColors[vm.Level];
            }
            if (!_searchQuery.IsEmpty && _searchQuery.IsValid) {
                vm.IsHighlighted = _searchQuery.Matches(vm);
            }

            _dataSource.Add(vm);

            // Live export opens the file in append mode for each event and writes only events that
            // pass the view filter, rendered with the file layout.
            if (_renderFilePath != null) {
                if (PassesEffectiveFilter(vm)) {
                    using (var f = File.Open(_renderFilePath, FileMode.Append, FileAccess.Write)) {
                        using (var sw = new StreamWriter(f)) {
                            sw.WriteLine(RenderLoggingEventLine(logEvt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses a hex ARGB string and splits the value with BitConverter, whose byte order
        /// follows the machine; on little-endian "FF00FF00" gives A=FF, R=00, G=FF, B=00. Non-hex
        /// text throws.
        /// </summary>
        private static Color GetColor(string argbStr) {
            byte[] bytes = BitConverter.GetBytes(uint.Parse(argbStr, System.Globalization.NumberStyles.HexNumber));
            return Color.FromArgb(bytes[3], bytes[2], bytes[1], bytes[0]); 
        }

        /// <summary>
        /// Inverse of GetColor: B, G, R and A fill bytes 0 to 3, so on little-endian opaque red
        /// formats as "FFFF0000".
        /// </summary>
        private static string ToARBGString(Color color) {
            byte[] bytes = { 0, 0, 0, color.A };
            bytes[2] = color.R;
            bytes[1] = color.G;
            bytes[0] = color.B;
            return BitConverter.ToUInt32(bytes, 0).ToString("X8");
        }

        public LoggingEventQuery SearchQuery {
            get {
                return _searchQuery;
            }
        }

        /// <summary>
        /// Recomputes the highlight for every loaded event, or clears all highlights when the
        /// search is empty, invalid or disabled. It then raises EffectiveFilterUpdated so views
        /// refresh.
        /// </summary>
        private void searchQuery_Updated() {
            if (!_searchQuery.IsEmpty && _searchQuery.IsValid && _searchQuery.IsEnabled) {
                for (int i = 0; i < _dataSource.Count; ++i) {
                    _dataSource[i].IsHighlighted = _searchQuery.Matches(_dataSource[i]);
                }
            }
            else {
                for (int i = 0; i < _dataSource.Count; ++i) {
                    _dataSource[i].IsHighlighted = false;
                }
            }
            filter_Updated();
        }

        /// <summary>
        /// Exports the events that pass the view filter as text lines, overwriting the file.
        /// </summary>
        public void RenderLoggingEventsToFile(string filePath) {
            IEnumerable<LoggingEvent> logs = DataSource.Where(log => PassesEffectiveFilter(log)).Select(log => log.Source);
            RenderLoggingEventsToFile(logs, filePath);
        }

        private void RenderLoggingEventsToFile(IEnumerable<LoggingEvent> logs, string filePath) {
            var lines = new List<string>();
            foreach (var log in logs) {
                lines.Add(RenderLoggingEventLine(log));
            }

            File.WriteAllLines(filePath, lines);
        }

        /// <summary>
        /// Clearing the shared builder after each call keeps the next line from also holding every
        /// earlier line.
        /// </summary>
        private string RenderLoggingEventLine(LoggingEvent e) {
            _patternLayoutForFile.Format(_renderSW, e);
            string logLine = _renderSB.ToString();
            _renderSB.Clear();
            return logLine;
        }

        private StringBuilder _renderSB;
        private StringWriter _renderSW;

        private string _renderFilePath;
        /// <summary>
        /// A non-null path turns on live appending in OnLoggingEventReceived; null turns it off.
        /// </summary>
        public string RenderFilePath {
            get {
                return _renderFilePath;
            }
            set {
                if (_renderFilePath != value) {
                    _renderFilePath = value;
                    NotifyPropertyChanged( "RenderFilePath");
                }
            }
        }


        /// <summary>
        /// Mutable list behind the read-only Bookmarks wrapper; only this class adds or removes
        /// items.
        /// </summary>
        private ObservableCollection<Bookmark> _bookmarks;

        public ReadOnlyObservableCollection<Bookmark> Bookmarks { get; private set; }

        /// <summary>
        /// Links the bookmark and the event both ways and inserts it in sorted position. It does
        /// not check for an existing bookmark; ToggleBookmark checks HasBookmark before calling it.
        /// </summary>
        public Bookmark AddBookmark(LoggingEventVM e) {

            var b = new Bookmark();
            b.LoggingEvent = e;
            e.Bookmark = b;

            _bookmarks.SortedInsert(b);

            return b;
        }

        /// <summary>
        /// Unlinks and removes the first bookmark pointing at the event; with no match it does
        /// nothing.
        /// </summary>
        public void RemoveBookmark(LoggingEventVM e) {

            Bookmark b;       
            for (int i = 0; i < _bookmarks.Count; ++i) {
                b = _bookmarks[i];
                if (b.LoggingEvent == e) {
                    b.LoggingEvent = null;
                    e.Bookmark = null;
                    _bookmarks.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Matches by instance and clears the event's back-reference before removal; a bookmark not
        /// in the list is ignored.
        /// </summary>
        public void RemoveBookmark(Bookmark b) {
            for (int i = 0; i < _bookmarks.Count; ++i) {
                if (_bookmarks[i] == b) {
                    if (b.LoggingEvent != null) {
                        b.LoggingEvent.Bookmark = null;
                        b.LoggingEvent = null;
                    }
                    _bookmarks.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Unlinks every event first so no event keeps a reference to a removed bookmark.
        /// </summary>
        public void RemoveAllBookmarks() {
            foreach (var b in _bookmarks) {
                if (b.LoggingEvent != null) {
                    b.LoggingEvent.Bookmark = null;
                    b.LoggingEvent = null;
                }
            }
            _bookmarks.Clear();
        }

        public void ToggleBookmark(LoggingEventVM e) {
            if (!e.HasBookmark) {
                AddBookmark(e);
            }
            else {
                RemoveBookmark(e);
            }
        }

        /// <summary>
        /// Keys are positions in the current DataSource, stored as text, so they fit only the same
        /// data in the same order. Positions past the end are skipped. A non-numeric key makes
        /// int.Parse throw, and a negative one makes the indexer throw. Existing bookmarks are
        /// kept.
        /// </summary>
        public void LoadBookmarks(string filePath) {
            var map = new EVTARA.FIT.SST.PropertyMap();
            SSTUtils.ReadJSON(filePath, map);

            var bookmarks = map.GetPropertyMap("Bookmarks");
            if (bookmarks != null) {
                foreach (var propName in bookmarks.PropertyNames) {
                    int index = int.Parse(propName);
                    var text = bookmarks.GetString(propName);
                    if (index < _dataSource.Count) {
                        AddBookmark(_dataSource[index]).Text = text;
                    }
                }
            }
        }

        /// <summary>
        /// Keys are positions among all loaded events, not only visible ones; a bookmark on the
        /// sixth event is saved under "5".
        /// </summary>
        public void SaveBookmarks(string filePath) {
            var map = new EVTARA.FIT.SST.PropertyMap();
            map.SetInt("SchemaVersion", 0);
            var bookmarks = map.SetNewPropertyMap("Bookmarks");

            for (int i = 0; i < _dataSource.Count; ++i) {
                var e = _dataSource[i];
                if (e.HasBookmark) {
                    bookmarks.SetString(i.ToString(), e.Bookmark.Text);
                }
            }

            SSTUtils.WriteJSON(map, filePath);
        }

        /// <summary>
        /// Binary output stores bookmark positions relative to the saved sequence, after the view
        /// filter, which is how OpenFiles reads them back: if events 0 and 1 are filtered out and
        /// event 2 is bookmarked, it is stored at 0. logs is enumerated twice, for the bookmarks
        /// and by SaveLogFile, with the same result both times. Text output uses the file layout.
        /// </summary>
        public void SaveLogs(IEnumerable<LoggingEventVM> logs, string filePath, SaveLogsFormat format, bool useViewFilter, bool includeBookmarks) {

            if (useViewFilter) {
                logs = logs.Where(log => PassesEffectiveFilter(log));
            }

            var realLogs = logs.Select(log => log.Source);                

            if (format == SaveLogsFormat.Binary) {
                Dictionary<string, object> additionalProperties = null;
                if (includeBookmarks) {
                    additionalProperties = new Dictionary<string, object>();
                    var bookmarks = new Dictionary<int,string>();
                    additionalProperties["Bookmarks"] = bookmarks;

                    int i = 0;
                    foreach (var log in logs) {
                        if (log.HasBookmark) {
                            bookmarks[i] = log.Bookmark.Text;
                        }
                        i++;
                    }
                }

                EVTARARollingFileAppender.SaveLogFile(realLogs, filePath, additionalProperties);
            }
            else {
                RenderLoggingEventsToFile(realLogs, filePath);
            }
        }

        /// <summary>
        /// The first and last bookmark, sorted by Bookmark's default comparer, bound an inclusive
        /// range walked in DataSource order; a single bookmark saves just its event. No bookmarks
        /// means nothing is written. If the first event is missing or comes after the last one, the
        /// range is empty and an empty log is saved.
        /// </summary>
        public void SaveLogs(IEnumerable<Bookmark> bracketingBookmarks, string filePath, SaveLogsFormat format, bool useViewFilter, bool includeBookmarks) {
           
            bracketingBookmarks = bracketingBookmarks.OrderBy(b => b).ToList();
            Bookmark first = bracketingBookmarks.FirstOrDefault();
            Bookmark last = bracketingBookmarks.LastOrDefault();
            
            if (first == null || last == null) {
                return;
            }

            LoggingEventVM firstLog = first.LoggingEvent;
            LoggingEventVM lastLog = last.LoggingEvent;

            var betweenLogs = new List<LoggingEventVM>();
            bool copying = false;
            foreach (var log in _dataSource) {
                if (!copying && log == firstLog) {
                    copying = true;
                }
                if (copying) {
                    betweenLogs.Add(log);
                }
                if (log == lastLog) {
                    break;
                }
            }

            SaveLogs(betweenLogs, filePath, format, useViewFilter, includeBookmarks);
        }
    }
}
