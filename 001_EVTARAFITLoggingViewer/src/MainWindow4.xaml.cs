/*
 * A log viewer window that gathers log4net LoggingEvents from a log file, from an inter-process
 * ComNode connection or from an ADB logcat adapter, and shows them in a DataGrid through a
 * CollectionViewSource. The view's filter combines a level comparison with optional inclusion and
 * exclusion queries, and each filter change queues a refresh of the view at Background priority.
 * Live events are marshalled to the UI thread, appended to the shared _source collection and
 * optionally trimmed. Search and "first event" navigation step through the filtered view and share
 * _lastMatchIndex. Level colours and column settings are persisted through SimpleStorage when the
 * window closes.
 */
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net.Util;
using Microsoft.Win32;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using Extensions = EVTARA.FIT.DotNetCommons.WPFUtils.ExtensionMethods;
using InterProcCom;
using System.Reflection;
using System.Windows.Data;
using Forms = System.Windows.Forms;

namespace EVTARA.FIT.Logging.Viewer
{
    /// <summary>
    /// Interaction logic for MainWindow4.xaml
    /// </summary>
    public partial class MainWindow4 : Window
    {
        /// <summary>
        /// Found among the window resources under the key "DataSource"; its Filter event decides
        /// which events are visible.
        /// </summary>
        private CollectionViewSource _cvs;
        /// <summary>
        /// The filtered view over _source, set by the DataSource setter; the navigation methods use
        /// it to index rows in their displayed order.
        /// </summary>
        private ListCollectionView _listColView;
        private ObservableCollection<LoggingEventVM> _source;
        private BinaryFormatter _serializer;
        private Dictionary<string, DataGridColumn> _columnsMap;
        /// <summary>
        /// Inclusion query; null when no query exists or the last text failed to parse, and then
        /// every event passes this stage.
        /// </summary>
        private LoggingEventQuery _filterQuery;
        private LoggingEventQuery _exclusionQuery;
        /// <summary>
        /// Maps the operator strings shown in the comparison combo box to lambdas that use the
        /// log4net Level operators.
        /// </summary>
        private Dictionary<string, Func<Level, Level, bool>> _levelComparisonMap;
        private Func<Level, Level, bool> _curLevelComparison;
        /// <summary>
        /// Level.All is the lowest log4net level, so a "&gt;=" comparison against it accepts every
        /// event.
        /// </summary>
        private Level _curLevelToFilter = Level.All;
        private LoggingEventQuery _searchQuery;
        private ComNode _comNode;
        private ADBLogCatAdapter _logCatAdapter;
        private LevelColorConverter _levelColorConverter;
        private IDictionary<Level, SolidColorBrush> _levelColorsMap;
        /// <summary>
        /// Row index of the last search or first-event hit; -1 means no hit yet.
        /// </summary>
        private int _lastMatchIndex = -1;
        /// <summary>
        /// Text behind the current _searchQuery; TryBuildSearchQuery compares against it so
        /// unchanged text is not parsed again.
        /// </summary>
        private string _curSearchString;

        public MainWindow4()
        {
            _levelComparisonMap = new Dictionary<string, Func<Level, Level, bool>>()
            {
                { ">", (l1, l2) => l1 > l2},
                { ">=", (l1, l2) => l1 >= l2 },
                { "==", (l1, l2) => l1 == l2 },
                { "!=", (l1, l2) => l1 != l2 },
                { "<=", (l1, l2) => l1 <= l2 },
                { "<", (l1, l2) => l1 < l2}
            };

            // Element 0 is the executable path, so args[1] is the first user argument, taken as a
            // log file to open.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                string file = args[1];
                // Set before InitializeComponent creates the elements.
                PersistentProperties.SetValue("fileTextBox", TextBox.TextProperty, file);
            }

            this.InitializeComponent();

            // The Filter handler is attached once here, and every later View.Refresh runs it again
            // for each item.
            _cvs = this.TryFindResource("DataSource") as CollectionViewSource;
            _cvs.Filter += cvs_Filter;
            _serializer = new BinaryFormatter();

            // Columns are keyed by their header text, which must be a string and unique, because
            // ToDictionary throws on a duplicate key; loggingEventTxtBx_Loaded matches text blocks
            // to columns with these keys.
            _columnsMap = _dataGrid.Columns.ToDictionary(c => (string)c.Header);
            Closed += this_Closed;
            // Colours are stored as raw Int32 values; when nothing is stored an empty map is used
            // and the converter gets no custom colours.
            var rawColorsMap = SimpleStorage.Default["LevelColorsMap"] as IDictionary<Level, int>;
            _levelColorsMap = rawColorsMap != null ? GetLevelColorsMap(rawColorsMap) : new Dictionary<Level, SolidColorBrush>();
            _levelColorConverter = new LevelColorConverter(_levelColorsMap);
            Model = new ViewModel();
        }

        public ViewModel Model
        {
            get;
            set;
        }

        /// <summary>
        /// Unpacks each stored Int32 into A, R, G and B bytes in BitConverter byte order, the
        /// reverse of GetRawColorsMap. For example A=0xFF, R=0x10, G=0x20, B=0x30 packs on a
        /// little-endian machine to 0x302010FF, whose bytes unpack to the same colour again.
        /// </summary>
        private static Dictionary<Level, SolidColorBrush> GetLevelColorsMap(IDictionary<Level, int> rawColorsMap)
        {
            var result = new Dictionary<Level, SolidColorBrush>();
            foreach (var level in rawColorsMap.Keys)
            {
                var bytes = BitConverter.GetBytes(rawColorsMap[level]);
                SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(bytes[0], bytes[1], bytes[2], bytes[3]));
                result.Add(level, brush);
            }

            return result;
        }

        /// <summary>
        /// Packs each brush colour as the bytes A, R, G, B into one Int32 so it can be stored in
        /// SimpleStorage on close.
        /// </summary>
        private static Dictionary<Level, int> GetRawColorsMap(IDictionary<Level, SolidColorBrush> levelColorsMap)
        {
            var result = new Dictionary<Level, int>();
            foreach (var level in levelColorsMap.Keys)
            {
                var col = levelColorsMap[level].Color;
                var bytes = new byte[] { col.A, col.R, col.G, col.B };
                var raw = BitConverter.ToInt32(bytes, 0);
                result.Add(level, raw);
            }
            return result;
        }

        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Caps each row at 200 device-independent pixels so long multi-line messages cannot
            // make a single row dominate the grid.
            e.Row.MaxHeight = 200;
        }

        private void ApplyColumnSettings(Dictionary<string, ColumnSettings> settingsMap)
        {
        }

        private void RetrieveColumnSettings(Dictionary<string, ColumnSettings> settingsMap)
        {
        }


        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Read when Loaded fires: holding exactly Shift and Control while the window opens
            // asks the deferred step below to fit the window onto the screen.
            bool ensureFitsOnScreen = (Forms.Control.ModifierKeys == (Forms.Keys.Shift | Forms.Keys.Control));

            // Selects the source by its text: a non-empty IPC connection name picks the IPC radio
            // button, otherwise the file source is picked.
            if (!string.IsNullOrWhiteSpace(ipcConnectionTxtBx.Text))
            {
                _ipcConRadBtn.IsChecked = true;
            }
            else
            {
                fileRadBtn.IsChecked = true;
            }

            // Deferred with DelayInvoke so the restored filter texts are parsed after loading; the
            // queries are built without their own refresh and one ForceRefresh follows.
            this.Dispatcher.DelayInvoke(new Action(() =>
            {
                TryBuildInclusionQuery(false);
                TryBuildExclusionQuery(false);
                ForceRefresh();
                if (ensureFitsOnScreen)
                {
                    this.EnsureFitsOnScreen();
                }
            }), 1000);
        }

        /// <summary>
        /// Items that are not LoggingEvents are rejected; otherwise an event must pass the level
        /// test and then the query test.
        /// </summary>
        private void cvs_Filter(Object sender, FilterEventArgs e)
        {
            var logEvent = e.Item as LoggingEvent;
            if (logEvent != null)
            {
                e.Accepted = (LevelFilter(logEvent) && LoggingEventFilter(logEvent));
            }
            else
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Exclusion runs first and wins: an excluded event is never checked against the inclusion
        /// query. Each query only counts while its check box is ticked.
        /// </summary>
        private bool LoggingEventFilter(LoggingEvent e)
        {
            bool retVal = true;

            if (_exclusionQuery != null && _exclFilterChkBx.IsChecked == true)
            {
                retVal = !_exclusionQuery.Matches(e);
            }

            if (retVal && _filterQuery != null && _inclFilterChkBx.IsChecked == true)
            {
                retVal = _filterQuery.Matches(e);
            }

            return retVal;
        }

        private bool LevelFilter(LoggingEvent e)
        {
            // Passes every event while no comparison operator or level has been chosen, e.g.
            // before the combo boxes raise their first SelectionChanged.
            return (_curLevelComparison == null || _curLevelToFilter == null || _curLevelComparison(e.Level, _curLevelToFilter));
        }

        private void this_Closed(object sender, EventArgs e)
        {
            Dictionary<string, ColumnSettings> colSettingsMap = new Dictionary<string, ColumnSettings>();
            // Settings are saved before the IPC connection is torn down; disconnectBtn_Click
            // tolerates null arguments and an absent node.
            RetrieveColumnSettings(colSettingsMap);
            SimpleStorage.Default["Columns.Settings"] = colSettingsMap;
            if (_levelColorsMap != null)
            {
                SimpleStorage.Default["LevelColorsMap"] = GetRawColorsMap(_levelColorsMap);
            }
            SimpleStorage.Default.Save();
            disconnectBtn_Click(null, null);
        }

        public ObservableCollection<LoggingEventVM> DataSource
        {
            get
            {
                return _source;
            }
            set
            {
                // Replacing the collection rebinds the view source, and the new view is taken as a
                // ListCollectionView, which WPF creates for IList sources such as an
                // ObservableCollection.
                if (_source != value)
                {
                    _source = value;
                    _cvs.Source = _source;
                    _listColView = (ListCollectionView)_cvs.View;
                }
            }
        }

        private void chooseFileBtn_Click(object sender, RoutedEventArgs e)
        {
            if (FileDialogs.OpenFile())
            {
                fileTextBox.Text = FileDialogs.SelectedPath;
            }
        }

        private void fileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // IsLoaded and the null check keep this from loading while the window is still being
            // built, when TextChanged may fire before fileRadBtn exists. Loading only happens when
            // the file source is selected.
            if (this.IsLoaded && fileRadBtn != null && fileRadBtn.IsChecked == true)
            {
                TryLoadDataSource(fileTextBox.Text);
            }
        }

        private void refreshFileBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded && fileRadBtn != null && fileRadBtn.IsChecked == true)
            {
                TryLoadDataSource(fileTextBox.Text);
            }
        }

        /// <summary>
        /// Tries the rolling-file format first and the logcat format second; the first reader that
        /// succeeds replaces the whole DataSource. fileTextBox.Tag records success (true) or
        /// failure (false).
        /// </summary>
        private void TryLoadDataSource(string file)
        {
            IList<LoggingEvent> loadedEvents;
            if (EVTARARollingFileAppender.OpenLogFile(file, out loadedEvents))
            {
                DataSource = new ObservableCollection<LoggingEventVM>(loadedEvents.Select(e => new LoggingEventVM(e)));
                fileTextBox.Tag = true;
            }
            else if (ADBLogCatAdapter.OpenLogFile(file, out loadedEvents))
            {
                DataSource = new ObservableCollection<LoggingEventVM>(loadedEvents.Select(e => new LoggingEventVM(e)));
                fileTextBox.Tag = true;
            }
            else
            {
                fileTextBox.Tag = false;
            }
        }

        private void loggingEventTxtBx_Loaded(object sender, RoutedEventArgs e)
        {
            DependencyObject root = sender as DependencyObject;
            if (root != null)
            {
                // Each LoggingEventTextBlock2 in the row template gets its LayoutPattern bound
                // one-way to the same property on the column whose header equals its ColumnName,
                // so editing a column's pattern updates every cell in it.
                foreach (LoggingEventTextBlock2 txtBlock in root.FindVisualChildren<LoggingEventTextBlock2>())
                {
                    if (_columnsMap.ContainsKey(txtBlock.ColumnName))
                    {
                        DataGridColumn column = _columnsMap[txtBlock.ColumnName];
                        Binding patternBinding = new Binding()
                        {
                            Path = new PropertyPath(LoggingEventTextBlock2.LayoutPatternProperty),
                            Source = column,
                            Mode = BindingMode.OneWay
                        };
                        txtBlock.SetBinding(LoggingEventTextBlock2.LayoutPatternProperty, patternBinding);
                    }

                    // Foreground follows the event level of the block's DataContext, mapped to a
                    // brush by the shared level colour converter.
                    Binding foregroundBinding = new Binding()
                    {
                        Path = new PropertyPath("DataContext.Level"),
                        Source = txtBlock,
                        Mode = BindingMode.OneWay,
                        Converter = _levelColorConverter
                    };
                    txtBlock.SetBinding(System.Windows.Documents.TextElement.ForegroundProperty, foregroundBinding);
                }
            }
        }

        private void loggingEventTxtBx_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void filterTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the text of whichever filter box raised the event; a parse failure
            // turns that box red and drops its query.
            if (e.Key == Key.Return)
            {
                if (sender == _filterTxtBx)
                {
                    TryBuildInclusionQuery(true);
                }
                else if (sender == _exclusionTxtBx)
                {
                    TryBuildExclusionQuery(true);
                }
            }
        }

        private void filterTxtBx_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void filterChkBx_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking or unticking either filter check box only re-runs the filter; the queries
            // themselves are not rebuilt.
            if (IsLoaded)
            {
                ForceRefresh();
            }
        }

        private void TryBuildInclusionQuery(bool refresh)
        {
            try
            {
                // The LoggingEventQuery constructor throws on text it cannot parse, which lands in
                // the catch block below.
                _filterQuery = new LoggingEventQuery(_filterTxtBx.Text);
                if (refresh)
                {
                    ForceRefresh();
                }
                _filterTxtBx.Foreground = Brushes.Black;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // With a null query this filter stage passes everything, and the red text shows
                // the query is not active.
                _filterQuery = null;
                _filterTxtBx.Foreground = Brushes.Red;
            }
        }

        private void TryBuildExclusionQuery(bool refresh)
        {
            try
            {
                _exclusionQuery = new LoggingEventQuery(_exclusionTxtBx.Text);
                if (refresh)
                {
                    ForceRefresh();
                }
                _exclusionTxtBx.Foreground = Brushes.Black;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                _exclusionQuery = null;
                _exclusionTxtBx.Foreground = Brushes.Red;
            }
        }

        private void levelComparisonCmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected string must be one of the keys in _levelComparisonMap, otherwise the
            // indexer throws KeyNotFoundException.
            _curLevelComparison = _levelComparisonMap[(string)_levelComparisonCmbBx.SelectedItem];
            if (IsLoaded)
            {
                ForceRefresh();
            }
        }

        private void levelCmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _curLevelToFilter = (Level)_levelCmbBx.SelectedItem;
            if (IsLoaded)
            {
                ForceRefresh();
            }
        }

        private void ForceRefresh()
        {
            // Queued at Background priority so several filter changes in a row run after pending
            // input and layout work. The null check covers the case where no data has been loaded,
            // when _cvs has no source.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (DataSource != null)
                {
                    _cvs.View.Refresh();
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void searchTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            // Return first rebuilds the query if its text changed and only searches forward when
            // the text parsed.
            if (e.Key == Key.Return && TryBuildSearchQuery())
            {
                NextSearchHit();
            }
        }

        private void searchTxtBx_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TryBuildSearchQuery();
        }

        private bool TryBuildSearchQuery()
        {
            try
            {
                // Parsing happens only when the text differs from _curSearchString. On a parse
                // error the previous query stays in place and _curSearchString is not updated, so
                // the same text is parsed again next time.
                if (_curSearchString != _searchTxtBx.Text)
                {
                    _searchQuery = new LoggingEventQuery(_searchTxtBx.Text);
                    _curSearchString = _searchTxtBx.Text;
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        private void NextSearchHit()
        {
            if (_searchQuery != null && DataSource != null)
            {
                // The search starts at the selected row, or at row 0 when nothing is selected
                // (SelectedIndex -1).
                int startRow = Math.Max(0, _dataGrid.SelectedIndex);
                // If the selection is still on the last hit, the search steps past it; e.g. last
                // hit 5 and selection 5 searches from 6, so pressing Return again moves on instead
                // of finding row 5.
                if (startRow == _lastMatchIndex)
                {
                    startRow++;
                }

                int matchIndex = -1;
                // Walks the filtered view in display order and stops at the first row the query
                // matches.
                for (int i = startRow; i < _listColView.Count && matchIndex < 0; i++)
                {
                    var row = (LoggingEvent)_listColView.GetItemAt(i);
                    if (_searchQuery.Matches(row))
                    {
                        matchIndex = i;
                    }
                }

                if (matchIndex >= 0)
                {
                    _lastMatchIndex = matchIndex;
                    _dataGrid.SelectedIndex = matchIndex;
                    _dataGrid.ScrollIntoView(_listColView.GetItemAt(matchIndex));
                }
                else
                {
                    MessageBox.Show("No more search results.");
                }
            }
        }

        private void PreviousSearchHit()
        {
            if (_searchQuery != null && DataSource != null)
            {
                // Mirror of NextSearchHit walking backwards; if the last hit was row 0 the start
                // becomes -1, the loop does not run and the "no more results" message is shown.
                int startRow = Math.Max(0, _dataGrid.SelectedIndex);
                if (startRow == _lastMatchIndex)
                {
                    startRow--;
                }

                int matchIndex = -1;
                for (int i = startRow; i >= 0 && matchIndex < 0; i--)
                {
                    var row = (LoggingEvent)_listColView.GetItemAt(i);
                    if (_searchQuery.Matches(row))
                    {
                        matchIndex = i;
                    }
                }

                if (matchIndex >= 0)
                {
                    _lastMatchIndex = matchIndex;
                    _dataGrid.SelectedIndex = matchIndex;
                    _dataGrid.ScrollIntoView(_listColView.GetItemAt(matchIndex));
                }
                else
                {
                    MessageBox.Show("No more search results.");
                }
            }
        }

        private void nextSearchHitBtn_Click(object sender, RoutedEventArgs e)
        {
            NextSearchHit();
        }

        private void prevSearchHitBtn_Click(object sender, RoutedEventArgs e)
        {
            PreviousSearchHit();
        }

        /// <summary>
        /// Forward navigation to the next event that carries an "IsFirstLoggingEvent" property,
        /// using the same start rule and _lastMatchIndex as the text search.
        /// </summary>
        private void nextFirstLogEvtBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DataSource != null)
            {
                int startRow = Math.Max(0, _dataGrid.SelectedIndex);
                if (startRow == _lastMatchIndex)
                {
                    startRow++;
                }

                int matchIndex = -1;
                for (int i = startRow; i < _listColView.Count && matchIndex < 0; i++)
                {
                    var logEvt = (LoggingEvent)_listColView.GetItemAt(i);
                    if (logEvt.Properties.Contains("IsFirstLoggingEvent"))
                    {
                        matchIndex = i;
                    }
                }

                if (matchIndex >= 0)
                {
                    _lastMatchIndex = matchIndex;
                    _dataGrid.SelectedIndex = matchIndex;
                    _dataGrid.ScrollIntoView(_listColView.GetItemAt(matchIndex));
                }
                else
                {
                    MessageBox.Show("No more search results.");
                }
            }
        }

        /// <summary>
        /// Backward counterpart of nextFirstLogEvtBtn_Click, with the same step-past rule for the
        /// last hit.
        /// </summary>
        private void prevFirstLogEvtBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DataSource != null)
            {
                int startRow = Math.Max(0, _dataGrid.SelectedIndex);
                if (startRow == _lastMatchIndex)
                {
                    startRow--;
                }

                int matchIndex = -1;
                for (int i = startRow; i >= 0 && matchIndex < 0; i--)
                {
                    var logEvt = (LoggingEvent)_listColView.GetItemAt(i);
                    if (logEvt.Properties.Contains("IsFirstLoggingEvent"))
                    {
                        matchIndex = i;
                    }
                }

                if (matchIndex >= 0)
                {
                    _lastMatchIndex = matchIndex;
                    _dataGrid.SelectedIndex = matchIndex;
                    _dataGrid.ScrollIntoView(_listColView.GetItemAt(matchIndex));
                }
                else
                {
                    MessageBox.Show("No more search results.");
                }
            }
        }

        private void dataGrid_CurrentCellChanged(object sender, RoutedEventArgs e)
        {
            // Acts only when the sender is a cell with keyboard focus; its text block's text is
            // copied into the details box.
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && cell.IsKeyboardFocused)
            {
                var txtBlock = cell.FindVisualChild<LoggingEventTextBlock2>();
                if (txtBlock != null)
                {
                    _cellDetailsTxtBx.Text = txtBlock.Text;
                }
            }
        }

        private void connectBtn_Click(object sender, RoutedEventArgs e)
        {
            // A new connection clears the events already shown and tears down any previous node
            // before it subscribes and connects.
            if (!string.IsNullOrWhiteSpace(ipcConnectionTxtBx.Text))
            {
                if (_source != null)
                {
                    _source.Clear();
                }
                disconnectBtn_Click(null, null);

                _comNode = new ComNode(ipcConnectionTxtBx.Text);
                _comNode.MessageReceived += comNode_MessageReceived;
                _comNode.Connect();
            }
        }

        private void comNode_MessageReceived(object obj)
        {
            // Messages arrive as object and are cast to LoggingEvent before entering the shared
            // receive path.
            OnLoggingEventReceived((LoggingEvent)obj);
        }

        private void disconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_comNode != null)
            {
                // The handler is removed before Disconnect and Dispose so no further messages
                // reach this window; setting the field to null makes repeated calls do nothing.
                _comNode.MessageReceived -= comNode_MessageReceived;
                _comNode.Disconnect();
                _comNode.Dispose();
                _comNode = null;
            }
        }

        private void adbConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_androidADBTxtBx.Text))
            {
                if (_source != null)
                {
                    _source.Clear();
                }
                adbDisconnectBtn_Click(null, null);

                // The adapter is created and subscribed once and reused for later connections, so
                // its handler is never attached twice.
                if (_logCatAdapter == null)
                {
                    _logCatAdapter = new ADBLogCatAdapter();
                    _logCatAdapter.LoggingEventReceived += OnLoggingEventReceived;
                }

                // The second argument is true only when the include-System.out check box is
                // ticked.
                _logCatAdapter.Start(_androidADBTxtBx.Text, includeSysOutChkBx.IsChecked == true);
            }
        }

        private void OnLoggingEventReceived(LoggingEvent logEvt)
        {
            // Both live sources may raise events off the UI thread; such calls are re-posted to
            // the dispatcher and handled there, since _source and the grid belong to the UI
            // thread.
            if (!this.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<LoggingEvent>(OnLoggingEventReceived), logEvt);
                return;
            }

            if (_source == null)
            {
                DataSource = new ObservableCollection<LoggingEventVM>();
            }

            // When ticked, an event marked as the first logging event clears the list, so only
            // events from that point on stay visible.
            if (clearOnFirstLogEvtChkBx.IsChecked == true)
            {
                if (logEvt.Properties.Contains("IsFirstLoggingEvent"))
                {
                    _source.Clear();
                }
            }

            if (maxCountChkBx.IsChecked == true)
            {
                // Trimming works in batches of ten: with a maximum of 100, the list grows to 110,
                // then the ten oldest rows are removed from index 9 down to 0 (so earlier indices
                // stay valid) before the new event is added, leaving 101.
                if (_source.Count >= (maxCountNumBox.Value.Value + 10))
                {
                    for (int i = 9; i >= 0; i--)
                        _source.RemoveAt(i);
                }
            }

            var vm = new LoggingEventVM(logEvt);
            _source.Add(vm);
            // Each new event is scrolled into view, so the grid follows the tail of a live log.
            _dataGrid.ScrollIntoView(vm);
        }

        private void adbDisconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_logCatAdapter != null)
            {
                _logCatAdapter.Stop();
            }
        }

        private void clearConsoleBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the collection is emptied; any live connection keeps adding events to it.
            if (_source != null)
            {
                _source.Clear();
            }
        }

        private void dataGrid_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void srcRadBtns_Checked(object sender, RoutedEventArgs e)
        {
            // Choosing the file source stops both live sources, unchecks their toggle buttons and
            // reloads the file in the text box.
            if (e.Source == fileRadBtn)
            {
                disconnectBtn_Click(null, null);
                connectToggleBtn.IsChecked = false;

                adbDisconnectBtn_Click(null, null);
                _adbConnectToggleBtn.IsChecked = false;

                TryLoadDataSource(fileTextBox.Text);
            }
            else if (e.Source == connectToggleBtn)
            {
                // Switching to a live source sets fileTextBox.Tag to false, the same value a
                // failed file load leaves.
                fileTextBox.Tag = false;
            }
            else if (e.Source == _adbConnectToggleBtn)
            {
                fileTextBox.Tag = false;
            }
        }

        private void this_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+S focuses the search box and Ctrl+F the inclusion filter box; the modifiers
            // must be exactly Control, and the focus change runs at Background priority after the
            // key event has been handled.
            if (e.Key == Key.S && e.KeyboardDevice.Modifiers == ModifierKeys.Control && !_searchTxtBx.IsKeyboardFocused)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _searchTxtBx.Focus();
                        _searchTxtBx.SelectAll();
                    }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else if (e.Key == Key.F && e.KeyboardDevice.Modifiers == ModifierKeys.Control && !_filterTxtBx.IsKeyboardFocused)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _filterTxtBx.Focus();
                        _filterTxtBx.SelectAll();
                    }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void autoSizeColsBtn_Click(object sender, RoutedEventArgs e)
        {
            foreach (var col in _dataGrid.Columns)
            {
                // SizeToCells sizes each column to the cell contents currently shown.
                col.Width = DataGridLength.SizeToCells;
            }
        }

        private void loadConfig_Click(object sender, RoutedEventArgs e)
        {
            if (FileDialogs.OpenFile())
            {
                using (FileStream fs = File.OpenRead(FileDialogs.SelectedPath))
                {
                    // The file holds the persistent properties followed by the column-settings
                    // dictionary; reading must keep that order, the same order saveConfig_Click
                    // writes.
                    PersistentProperties.LoadFromStream(fs);
                    BinaryFormatter serializer = new BinaryFormatter();
                    // The binder limits deserialization to the column-settings types; any other
                    // type in the stream throws a SerializationException and aborts the load.
                    serializer.Binder = new ColumnSettingsBinder();
                    Dictionary<string, ColumnSettings> colSettingsMap = serializer.Deserialize(fs) as Dictionary<string, ColumnSettings>;

                    ApplyColumnSettings(colSettingsMap);
                }
            }
        }

        private void saveConfig_Click(object sender, RoutedEventArgs e)
        {
            if (FileDialogs.SaveFile())
            {
                using (FileStream fs = File.OpenWrite(FileDialogs.SelectedPath))
                {
                    // Writes the persistent properties first and the serialized column settings
                    // after them, matching the read order in loadConfig_Click.
                    PersistentProperties.SaveToStream(fs);

                    Dictionary<string, ColumnSettings> colSettingsMap = new Dictionary<string, ColumnSettings>();
                    RetrieveColumnSettings(colSettingsMap);

                    BinaryFormatter serializer = new BinaryFormatter();
                    serializer.Serialize(fs, colSettingsMap);
                }
            }
        }

        private void copyRowsMI_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // Each selected row becomes one tab-separated line of its text blocks' displayed text;
            // rows whose container has not been generated come back null and are skipped.
            foreach (object item in _dataGrid.SelectedItems)
            {
                DataGridRow row = _dataGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row != null)
                {
                    foreach (var txtBlock in row.FindVisualChildren<LoggingEventTextBlock2>())
                    {
                        sb.Append(txtBlock.Text + "\t");
                    }
                    sb.AppendLine();
                }
            }
            Clipboard.SetText(sb.ToString());
        }

        private void copyCellMI_Click(object sender, RoutedEventArgs e)
        {
            // The focused element within the grid's focus scope is used, so this copies the last
            // focused cell even after focus has moved to the context menu.
            DataGridCell cell = FocusManager.GetFocusedElement(_dataGrid) as DataGridCell;
            if (cell != null)
            {
                var txtBlock = cell.FindVisualChild<LoggingEventTextBlock2>();
                if (txtBlock != null)
                {
                    Clipboard.SetText(txtBlock.Text);
                }
            }
        }

        private void goToSelRowBtn_Click(object sender, RoutedEventArgs e)
        {
            // Brings the selected row back into view, e.g. after scrolling away from a search hit.
            _dataGrid.ScrollIntoView(_dataGrid.SelectedItem);
        }

        private void ColorPicker_LostFocus(object sender, RoutedEventArgs e)
        {
            // Each colour picker carries its Level in Tag; when the picker loses focus its colour
            // replaces that level's brush in _levelColorsMap, which is stored when the window
            // closes.
            var colorPicker = sender as Xceed.Wpf.Toolkit.ColorPicker;
            if (colorPicker != null)
            {
                var level = colorPicker.Tag as Level;
                if (level != null && _levelColorsMap != null)
                {
                    _levelColorsMap[level] = new SolidColorBrush(colorPicker.SelectedColor);
                }
            }
        }

        private void columnFormatPopup_Closed(object sender, EventArgs e)
        {
        }

        private void formatColumns_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Resolves each type name from the stream and returns only the dictionary of column
        /// settings, its key/value pairs and array, ColumnSettings itself and the default string
        /// comparer; a name that does not resolve or is not on that list throws.
        /// </summary>
        private sealed class ColumnSettingsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null
                    && (type == typeof(Dictionary<string, ColumnSettings>)
                        || type == typeof(KeyValuePair<string, ColumnSettings>)
                        || type == typeof(KeyValuePair<string, ColumnSettings>[])
                        || type == typeof(ColumnSettings)
                        || type == EqualityComparer<string>.Default.GetType()))
                {
                    return type;
                }
                throw new SerializationException("Unexpected type in configuration file: " + typeName);
            }
        }
    }
}
