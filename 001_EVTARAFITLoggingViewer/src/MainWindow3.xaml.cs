/*
 * Hosts a WPF log viewer that shows log4net LoggingEvents in a DataGrid, fed either by loading a
 * file or by live events arriving from a ComNode connection or an ADBLogCatAdapter. Every event
 * goes into the ObservableCollection behind the DataSource property, and a CollectionViewSource
 * filters it through cvs_Filter, which combines a level comparison with optional inclusion and
 * exclusion LoggingEventQuery objects. Any change to those inputs posts ForceRefresh to re-run the
 * filter. Search and first-event navigation walk the filtered ListCollectionView by index and
 * share _lastMatchIndex to step past the previous hit. Column order, widths and per-level text
 * colors are restored from SimpleStorage in the constructor, written back when the window closes,
 * and can also be exported to or imported from a binary config file.
 */
using log4net.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using EVTARA.FIT.DotNetCommons;
using System.Text;
using log4net.Util;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using InterProcCom;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using log4net.Appender;
namespace EVTARA.FIT.Logging.Viewer
{
    public partial class MainWindow3 : Window
    {

        #region Members

        /// <summary>
        /// Wraps the grid's data; its Filter event is hooked in the constructor, so every refresh
        /// runs cvs_Filter on each event.
        /// </summary>
        private CollectionViewSource _cvs;
        /// <summary>
        /// Filtered view of _source, cached when DataSource is set; search and first-event
        /// navigation index into it, so its indices follow the grid's rows rather than the raw
        /// collection.
        /// </summary>
        private ListCollectionView _listColView;
        /// <summary>
        /// Backing list of all loaded or received events; it stays null until a file loads or the
        /// first live event arrives.
        /// </summary>
        private ObservableCollection<LoggingEvent> _source;
        private BinaryFormatter _serializer;
        private Dictionary<string, DataGridColumn> _columnsMap;
        /// <summary>
        /// Starts at Level.All, the lowest log4net level, so a "&gt;=" comparison lets every event
        /// through until a level is picked.
        /// </summary>
        private Level _curLevelToFilter = Level.All;
        /// <summary>
        /// Null while the inclusion text fails to parse; LoggingEventFilter then skips inclusion
        /// filtering.
        /// </summary>
        private LoggingEventQuery _filterQuery;
        private LoggingEventQuery _exclusionQuery;
        /// <summary>
        /// Maps the operator text from the comparison combo box to a predicate applied as (event
        /// level, chosen level); for example "&gt;=" with Warn keeps Warn, Error and Fatal.
        /// </summary>
        private Dictionary<string, Func<Level, Level, bool>> _levelComparisonMap;
        private Func<Level, Level, bool> _curLevelComparison;
        private LoggingEventQuery _searchQuery;
        /// <summary>
        /// Row index in _listColView of the last hit found by any navigation method; -1 means none
        /// yet. It decides whether the next scan steps past the selected row.
        /// </summary>
        private int _lastMatchIndex = -1;
        private ComNode _comNode;
        private ADBLogCatAdapter _logCatAdapter;
        private LevelColorConverter _levelColorConverter;
        /// <summary>
        /// Per-level foreground brushes, shared with the color pickers and packed into integers
        /// when the window closes.
        /// </summary>
        private IDictionary<Level, SolidColorBrush> _levelColorsMap;
        #endregion

        /// <summary>
        /// Order matters here: the operator map and the persisted-property changes happen before
        /// InitializeComponent, and everything that touches named controls comes after it.
        /// </summary>
        public MainWindow3()
        {
            #region Level Comparisons

            _levelComparisonMap = new Dictionary<string, Func<Level, Level, bool>>();
            _levelComparisonMap[">"] = (l1, l2) => l1 > l2;
            _levelComparisonMap[">="] = (l1, l2) => l1 >= l2;
            _levelComparisonMap["=="] = (l1, l2) => l1 == l2;
            _levelComparisonMap["!="] = (l1, l2) => l1 != l2;
            _levelComparisonMap["<="] = (l1, l2) => l1 <= l2;
            _levelComparisonMap["<"] = (l1, l2) => l1 < l2;

            #endregion

            // Holding exactly Shift at startup sets SimulateClearedData, and holding exactly
            // Control clears every stored property; because both tests use ==, Shift plus Control
            // triggers neither.
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
            {
                PersistentProperties.SimulateClearedData = true;
            }

            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
            {
                PersistentProperties.ClearAllProperties();
            }
            // The first argument after the executable path is taken as a log file and stored under
            // the fileTextBox key before InitializeComponent builds the controls.
            var args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                var file = args[1];
                PersistentProperties.SetValue("fileTextBox", TextBox.TextProperty, file);
            }

            InitializeComponent();

            #region Data

            // The "DataSource" resource must exist and be a CollectionViewSource; otherwise the
            // as-cast yields null and the Filter subscription throws.
            _cvs = TryFindResource("DataSource") as CollectionViewSource;
            _cvs.Filter += cvs_Filter;
            _serializer = new BinaryFormatter();

            #endregion

            #region Columns

            // Keyed by header text, which is later matched against
            // LoggingEventTextBlock2.ColumnName; ToDictionary throws if two headers are equal or a
            // header is not a non-null string.
            _columnsMap = _dataGrid.Columns.ToDictionary(c => c.Header as string);
            // Stored settings are applied only when present and of exactly this dictionary type;
            // otherwise the column layout from XAML stays.
            if (SimpleStorage.Default["Columns.Settings"] is Dictionary<string, ColumnSettings> settings)
            {
                ApplyColumnSettings(settings);
            }

            #endregion

            Closed += this_Closed;

            // Allows us to set a max height for the logging event detail box in each cell
            // ...there is probably a better / more efficient way of doing this that 
            // involves less events... but it works...
            _dataGrid.LoadingRow += dataGrid_LoadingRow;

            // Level colors
            if (SimpleStorage.Default["LevelColorsMap"] is Dictionary<Level, int> colorsMap)
            {
                // Stored colors are packed integers; GetLevelColorsMap defines their byte order.
                _levelColorsMap = GetLevelColorsMap(colorsMap);
            }
            // Falls back to black for all seven levels when nothing usable was stored.
            if (_levelColorsMap == null)
            {
                _levelColorsMap = new Dictionary<Level, SolidColorBrush>
                {
                    [Level.Finest] = Brushes.Black,
                    [Level.Trace] = Brushes.Black,
                    [Level.Debug] = Brushes.Black,
                    [Level.Info] = Brushes.Black,
                    [Level.Warn] = Brushes.Black,
                    [Level.Error] = Brushes.Black,
                    [Level.Fatal] = Brushes.Black
                };
            }

            // Each indexer throws KeyNotFoundException if a stored map lacks one of the seven
            // levels, so a saved map must hold all of them.
            finestColorPicker.SelectedColor = _levelColorsMap[Level.Finest].Color;
            traceColorPicker.SelectedColor = _levelColorsMap[Level.Trace].Color;
            debugColorPicker.SelectedColor = _levelColorsMap[Level.Debug].Color;
            infoColorPicker.SelectedColor = _levelColorsMap[Level.Info].Color;
            warnColorPicker.SelectedColor = _levelColorsMap[Level.Warn].Color;
            errorColorPicker.SelectedColor = _levelColorsMap[Level.Error].Color;
            fatalColorPicker.SelectedColor = _levelColorsMap[Level.Fatal].Color;
            // Built after the map is final, so the converter is handed the same dictionary
            // instance that ColorPicker_LostFocus later updates.
            _levelColorConverter = new LevelColorConverter(_levelColorsMap);
        }

        #region Level Color Conversion

        /// <summary>
        /// Unpacks each integer into A, R, G, B from BitConverter's byte order, the inverse of
        /// GetRawColorsMap. Example on a little-endian machine: 8388863 gives bytes [255, 0, 128,
        /// 0], so A=255, R=0, G=128, B=0, an opaque green.
        /// </summary>
        private static Dictionary<Level, SolidColorBrush> GetLevelColorsMap(IDictionary<Level, int> rawColorsMap)
        {
            var colorsMap = new Dictionary<Level, SolidColorBrush>();
            foreach (var level in rawColorsMap.Keys)
            {
                var raw = rawColorsMap[level];
                var rawBytes = BitConverter.GetBytes(raw);
                colorsMap.Add(level,
                    new SolidColorBrush(
                        Color.FromArgb(rawBytes[0], rawBytes[1], rawBytes[2], rawBytes[3])));
            }
            return colorsMap;
        }

        /// <summary>
        /// Packs A, R, G and B as the four bytes of an Int32 in array order, so GetLevelColorsMap
        /// recovers the same color when run with the same byte order.
        /// </summary>
        private static Dictionary<Level, int> GetRawColorsMap(IDictionary<Level, SolidColorBrush> levelColorsMap)
        {
            var rawColorsMap = new Dictionary<Level, int>();
            foreach (var level in levelColorsMap.Keys)
            {
                var color = levelColorsMap[level].Color;
                var raw = new[] { color.A, color.R, color.G, color.B };
                rawColorsMap.Add(level, BitConverter.ToInt32(raw, 0));
            }
            return rawColorsMap;
        }

        #endregion

        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Arbitrary 200 pixels for now...
            e.Row.MaxHeight = 200;
        }

        /// <summary>
        /// Applies display order and widths by header text; columns without an entry keep their
        /// current state, and a null header is looked up as the empty string.
        /// </summary>
        private void ApplyColumnSettings(Dictionary<string, ColumnSettings> settingsMap)
        {
            // Shift is pressed -> Reset Columns
            var shiftIsPressed = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift;

            foreach (var column in _dataGrid.Columns.ToList())
            {
                var key = column.Header != null ? column.Header.ToString() : "";
                if (settingsMap.ContainsKey(key))
                {
                    var colSettings = settingsMap[key];
                    // The stored index must lie between 0 and the column count minus one, or the
                    // DataGrid throws.
                    column.DisplayIndex = colSettings.DisplayIndex;
                    if (!shiftIsPressed)
                    {
                        // A width of zero or less, as left for hidden columns by
                        // RetrieveColumnSettings, becomes Auto; for example 150 gives a fixed
                        // 150-unit column.
                        if (colSettings.Width > 0)
                        {
                            column.Width = new DataGridLength(colSettings.Width);
                        }
                        else
                        {
                            column.Width = DataGridLength.Auto;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes an entry for every column that has a header, overwriting any existing key;
        /// columns without a header are skipped.
        /// </summary>
        private void RetrieveColumnSettings(Dictionary<string, ColumnSettings> settingsMap)
        {
            foreach (var column in _dataGrid.Columns.ToList())
            {
                if (column.Header != null)
                {
                    var settings = new ColumnSettings()
                    {
                        DisplayIndex = column.DisplayIndex,
                    };
                    // Only visible columns record ActualWidth; hidden ones keep the ColumnSettings
                    // default for Width.
                    if (column.Visibility == Visibility.Visible)
                    {
                        settings.Width = column.ActualWidth;
                    }
                    settingsMap[column.Header.ToString()] = settings;
                }
            }
        }

        #region Window

        /// <summary>
        /// Picks the source radio button from whether IPC connection text is present, then builds
        /// both filter queries and refreshes once, after a delay argument of 1000.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Shift plus Control held at load time makes the delayed action also call
            // EnsureFitsOnScreen.
            var ensureFitsOnScreen = System.Windows.Forms.Control.ModifierKeys == (System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control);
            if (!string.IsNullOrWhiteSpace(ipcConnectionTxtBx.Text))
            {
                _ipcConRadBtn.IsChecked = true;
            }
            else
            {
                fileRadBtn.IsChecked = true;
            }

            Dispatcher.DelayInvoke(new Action(() =>
            {
                // Passing false avoids two extra refreshes, since ForceRefresh runs once right
                // after.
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
        /// Items that are not LoggingEvent are rejected; an event shows only if both the level test
        /// and the query filters accept it.
        /// </summary>
        private void cvs_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is LoggingEvent logEvt)
            {
                e.Accepted = LevelFilter(logEvt)
                             && LoggingEventFilter(logEvt);
            }
            else
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Exclusion is tested first and inclusion only if the event survived; each applies only
        /// when its query parsed and its checkbox is checked. An event matched by both queries is
        /// hidden, and one matched only by the inclusion query is shown.
        /// </summary>
        private bool LoggingEventFilter(LoggingEvent e)
        {
            bool accepted = true;
            if (_exclusionQuery != null
                && _exclFilterChkBx.IsChecked == true)
            {
                accepted = !_exclusionQuery.Matches(e);
            }
            if (accepted 
                && _filterQuery != null
                && _inclFilterChkBx.IsChecked == true)
            {
                accepted = _filterQuery.Matches(e);
            }
            return accepted;
        }

        /// <summary>
        /// While no comparison has been chosen, every event passes; otherwise the predicate
        /// receives (event level, selected level).
        /// </summary>
        private bool LevelFilter(LoggingEvent e)
        {
            return _curLevelComparison == null
                   || _curLevelToFilter == null
                   || _curLevelComparison(e.Level, _curLevelToFilter);
        }

        /// <summary>
        /// Persists the column layout and colors, then drops any IPC connection.
        /// </summary>
        private void this_Closed(object sender, EventArgs e)
        {
            var validColsMap = new Dictionary<string, ColumnSettings>();
            RetrieveColumnSettings(validColsMap);
            SimpleStorage.Default["Columns.Settings"] = validColsMap;
            SimpleStorage.Default["LevelColorsMap"] = GetRawColorsMap(_levelColorsMap);
            SimpleStorage.Default.Save();
            // Passing nulls works because the handler never reads its arguments.
            disconnectBtn_Click(null, null);
        }

        /// <summary>
        /// Setting a different collection rebinds the view source and recaches the
        /// ListCollectionView; assigning the current instance does nothing.
        /// </summary>
        public ObservableCollection<LoggingEvent> DataSource
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    _cvs.Source = _source;
                    // The cast relies on WPF generating a ListCollectionView for an IList source
                    // such as ObservableCollection.
                    _listColView = (ListCollectionView)_cvs.View;
                }
            }
        }

        #endregion

        #region Source

        private void chooseFileBtn_Click(object sender, RoutedEventArgs e)
        {
            if (FileDialogs.OpenFile())
            {
                fileTextBox.Text = FileDialogs.SelectedPath;
            }
        }

        /// <summary>
        /// Loads only after the window has loaded and while the file source is selected, so text
        /// set before loading does not trigger a load here.
        /// </summary>
        private void fileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsLoaded 
                && fileRadBtn != null
                && fileRadBtn.IsChecked == true)
            {
                TryLoadDataSource(fileTextBox.Text);
            }
        }

        private void refreshFileBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IsLoaded
                && fileRadBtn != null
                && fileRadBtn.IsChecked == true)
            {
                TryLoadDataSource(fileTextBox.Text);
            }
        }

        /// <summary>
        /// Tries the EVTARARollingFileAppender format first and then the ADB logcat format, and the
        /// first that opens replaces the whole DataSource. On failure the current data stays, and
        /// Tag is set to false to mark the path as not loaded.
        /// </summary>
        private void TryLoadDataSource(string file)
        {
            IList<LoggingEvent> logEvts;
            if (EVTARARollingFileAppender.OpenLogFile(file, out logEvts))
            {
                DataSource = new ObservableCollection<LoggingEvent>(logEvts);
                fileTextBox.Tag = true;
            }
            else if (ADBLogCatAdapter.OpenLogFile(file, out logEvts))
            {
                DataSource = new ObservableCollection<LoggingEvent>(logEvts);
                fileTextBox.Tag = true;
            }
            else
            {
                fileTextBox.Tag = false;
            }
        }

        #endregion

        #region Datagrid

        /// <summary>
        /// Fires for each event cell, binding every LoggingEventTextBlock2 inside it to its
        /// column's layout pattern and to a foreground derived from the event level.
        /// </summary>
        private void loggingEventTxtBx_Loaded(object sender, RoutedEventArgs e)
        {
            var textBlock = sender as DependencyObject;
            if (textBlock != null)
            {
                foreach (var textBlock2 in textBlock.FindVisualChildren<LoggingEventTextBlock2>())
                {
                    // ColumnName must equal a column header to get a pattern; unmatched blocks
                    // still get the color binding.
                    if (_columnsMap.ContainsKey(textBlock2.ColumnName))
                    {
                        var column = _columnsMap[textBlock2.ColumnName];
                        // The column object is the binding source, so changing the pattern on the
                        // column updates every bound cell in it.
                        var layoutPatternBinding = new Binding
                        {
                            Path = new PropertyPath(LoggingEventTextBlock2.LayoutPatternProperty),
                            Source = column,
                            Mode = BindingMode.OneWay
                        };
                        textBlock2.SetBinding(LoggingEventTextBlock2.LayoutPatternProperty, layoutPatternBinding);
                    }
                    // The path DataContext.Level, with the text block itself as source, follows
                    // whichever event the row shows, and the level is passed through
                    // LevelColorConverter.
                    var textBlockForegroundBinding =
                        new Binding
                        {
                            Path = new PropertyPath($"{nameof(FrameworkElement.DataContext)}.Level"),
                            Source = textBlock2,
                            Mode = BindingMode.OneWay,
                            Converter = _levelColorConverter
                        };
                    textBlock2.SetBinding(TextElement.ForegroundProperty, textBlockForegroundBinding);
                }
            }
        }

        private void loggingEventTxtBx_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Filtering

        /// <summary>
        /// Both filter boxes share this handler; Return commits the text, and the sender tells the
        /// inclusion box from the exclusion box.
        /// </summary>
        private void filterTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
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

        /// <summary>
        /// Before the window has loaded, ticking a box only changes state; the first refresh comes
        /// from this_Loaded.
        /// </summary>
        private void filterChkBx_Checked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                ForceRefresh();
            }
        }

        /// <summary>
        /// If the LoggingEventQuery constructor throws, the query becomes null, which turns
        /// inclusion filtering off, and the text turns red with no refresh posted; success restores
        /// black.
        /// </summary>
        private void TryBuildInclusionQuery(bool refresh)
        {
            try
            {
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
                _filterQuery = null;
                _filterTxtBx.Foreground = Brushes.Red;
            }
        }

        /// <summary>
        /// Same pattern as TryBuildInclusionQuery, for the query whose matches are hidden.
        /// </summary>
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

        /// <summary>
        /// SelectedItem must be one of the six operator strings; any other text throws
        /// KeyNotFoundException, and a null selection also throws on the lookup.
        /// </summary>
        private void levelComparisonCmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _curLevelComparison = _levelComparisonMap[(string)_levelComparisonCmbBx.SelectedItem];
            if (IsLoaded)
            {
                ForceRefresh();
            }
        }

        /// <summary>
        /// The cast assumes the combo box items are log4net Level objects.
        /// </summary>
        private void levelCmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _curLevelToFilter = (Level)_levelCmbBx.SelectedItem;
            if (IsLoaded)
            {
                ForceRefresh();
            }
        }

        /// <summary>
        /// Posted at Background priority, so the refresh runs after pending input and layout work;
        /// nothing happens while no data is loaded.
        /// </summary>
        private void ForceRefresh()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (DataSource != null)
                {
                    _cvs.View.Refresh();
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        #endregion

        #region Searching

        /// <summary>
        /// Return builds or reuses the search query and jumps to the next hit only if the text
        /// parsed.
        /// </summary>
        private void searchTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (TryBuildSearchQuery())
                {
                    NextSearchHit();
                }                
            }
        }

        private void searchTxtBx_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TryBuildSearchQuery();
        }

        private string _curSearchString;

        /// <summary>
        /// Rebuilds the query only when the text changed. _curSearchString is updated only after a
        /// successful parse, so a bad text is retried each time while the earlier query stays in
        /// effect. It returns true whenever the text is unchanged.
        /// </summary>
        private bool TryBuildSearchQuery()
        {
            try
            {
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

        /// <summary>
        /// Scans forward in the filtered view from the selected row, or from row 0 with no
        /// selection. If the selected row is the previous hit, the scan starts one row past it, so
        /// repeated presses advance: with the last hit at 5 and row 5 selected, the scan starts at
        /// 6. If the user selected another row, that row itself is checked first.
        /// </summary>
        private void NextSearchHit()
        {
            if (_searchQuery != null 
                && DataSource != null)
            {
                var idx = Math.Max(0, _dataGrid.SelectedIndex);
                if (idx == _lastMatchIndex)
                {
                    idx++;
                }
                var match = -1;
                // Stops at the first match or at the end of the view, without wrapping around.
                for (var i = idx; i < _listColView.Count && match < 0; i++)
                {
                    if (_searchQuery.Matches(_listColView.GetItemAt(i) as LoggingEvent))
                    {
                        match = i;
                    }
                }
                if (match >= 0)
                {
                    _lastMatchIndex = match;
                    _dataGrid.SelectedIndex = match;
                    // Selecting alone may leave the row off-screen, so it is also scrolled into
                    // view.
                    _dataGrid.ScrollIntoView(_listColView.GetItemAt(match));
                }
                else
                {
                    MessageBox.Show("No more search results.");
                }
            }
        }

        /// <summary>
        /// Mirror of NextSearchHit, scanning backwards; with the previous hit at row 0 and that row
        /// selected, idx becomes -1, the loop does not run and the end message shows.
        /// </summary>
        private void PreviousSearchHit()
        {
            if (_searchQuery != null
                && DataSource != null)
            {
                var idx = Math.Max(0, _dataGrid.SelectedIndex);
                if (idx == _lastMatchIndex)
                {
                    idx -= 1;
                }
                var match = -1;
                for (var i = idx; i >= 0 && match < 0; i--)
                {
                    if (_searchQuery.Matches(_listColView.GetItemAt(i) as LoggingEvent))
                    {
                        match = i;
                    }
                }
                if (match >= 0)
                {
                    _lastMatchIndex = match;
                    _dataGrid.SelectedIndex = match;
                    _dataGrid.ScrollIntoView(_listColView.GetItemAt(match));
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
        /// Same forward scan as NextSearchHit, but it matches events that carry an
        /// IsFirstLoggingEvent property. It shares _lastMatchIndex with text search, so a prior
        /// search hit on the selected row also makes it step past that row.
        /// </summary>
        private void nextFirstLogEvtBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DataSource != null)
            {
                var idx = Math.Max(0, _dataGrid.SelectedIndex);
                if (idx == _lastMatchIndex)
                {
                    idx++;
                }
                var match = -1;
                for (var i = idx; i < _listColView.Count && match < 0; i++)
                {
                    if ((_listColView.GetItemAt(i) as LoggingEvent).Properties.Contains("IsFirstLoggingEvent"))
                    {
                        match = i;
                    }
                }
                if (match >= 0)
                {
                    _lastMatchIndex = match;
                    _dataGrid.SelectedIndex = match;
                    _dataGrid.ScrollIntoView(_listColView.GetItemAt(match));
                }
                else
                {
                    MessageBox.Show("No more search results.");
                }
            }
        }

        /// <summary>
        /// Backward counterpart of nextFirstLogEvtBtn_Click, with the same -1 start when the
        /// previous hit was row 0.
        /// </summary>
        private void prevFirstLogEvtBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DataSource != null)
            {
                var idx = Math.Max(0, _dataGrid.SelectedIndex);
                if (idx == _lastMatchIndex)
                {
                    idx -= 1;
                }
                var match = -1;
                for (var i = idx; i >= 0 && match < 0; i--)
                {
                    if ((_listColView.GetItemAt(i) as LoggingEvent).Properties.Contains("IsFirstLoggingEvent"))
                    {
                        match = i;
                    }
                }
                if (match >= 0)
                {
                    _lastMatchIndex = match;
                    _dataGrid.SelectedIndex = match;
                    _dataGrid.ScrollIntoView(_listColView.GetItemAt(match));
                }
                else
                {
                    MessageBox.Show("No more search results.");
                }
            }
        }
        #endregion

        #region Connections

        /// <summary>
        /// Clears shown events and disposes any earlier node before creating one for the typed
        /// connection text; the handler is attached before Connect, so it is in place when messages
        /// start.
        /// </summary>
        private void connectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ipcConnectionTxtBx.Text))
            {
                _source?.Clear();
                disconnectBtn_Click(null, null);
                _comNode = new ComNode(ipcConnectionTxtBx.Text);
                _comNode.MessageReceived += comNode_MessageReceived;
                _comNode.Connect();
            }
        }

        /// <summary>
        /// Every message payload must be a LoggingEvent; any other type throws InvalidCastException
        /// here.
        /// </summary>
        private void comNode_MessageReceived(object obj)
        {
            OnLoggingEventReceived((LoggingEvent)obj);
        }

        /// <summary>
        /// Unsubscribes first, so no message reaches the window during teardown; with no node the
        /// call does nothing, so it can run repeatedly.
        /// </summary>
        private void disconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_comNode != null)
            {
                _comNode.MessageReceived -= comNode_MessageReceived;
                _comNode.Disconnect();
                _comNode.Dispose();
                _comNode = null;
            }
        }

        /// <summary>
        /// The adapter is created and subscribed once and then reused, so restarting does not add
        /// duplicate handlers; any running session is stopped before Start.
        /// </summary>
        private void adbConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_androidADBTxtBx.Text))
            {
                _source?.Clear();
                adbDisconnectBtn_Click(null, null);
                if (_logCatAdapter == null)
                {
                    _logCatAdapter = new ADBLogCatAdapter();
                    _logCatAdapter.LoggingEventReceived += OnLoggingEventReceived;
                }
                _logCatAdapter.Start(_androidADBTxtBx.Text, includeSysOutChkBx.IsChecked == true);
            }
        }

        /// <summary>
        /// Can be called from any thread: off the UI thread it re-posts itself through BeginInvoke,
        /// because the collection feeds a bound view and must change on the UI thread.
        /// </summary>
        private void OnLoggingEventReceived(LoggingEvent logEvt)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(
                    new Action<LoggingEvent>(OnLoggingEventReceived), 
                    logEvt);
                return;
            }

            // The first live event creates the collection and binds it through the DataSource
            // setter.
            if (_source == null)
            {
                DataSource = new ObservableCollection<LoggingEvent>();
            }
            // With the option on, an event marked IsFirstLoggingEvent wipes all earlier events, so
            // it becomes the only row.
            if (clearOnFirstLogEvtChkBx.IsChecked == true
                && logEvt.Properties.Contains("IsFirstLoggingEvent"))
            {
                _source.Clear();
            }
            // Trimming waits until the count is 10 over the limit and then drops the oldest 10 at
            // once. Example: with a limit of 100, at 110 events indices 9 down to 0 are removed,
            // leaving 100, and the new event makes 101. Removing from index 9 downwards keeps the
            // lower indices valid.
            if (maxCountChkBx.IsChecked == true 
                && _source.Count >= (maxCountNumBox.Value.Value + 10))
            {
                for (var i = 9; i >= 0; i--)
                {
                    _source.RemoveAt(i);
                }
            }
            _source.Add(logEvt);
            // Keeps the newest event in view as events stream in.
            _dataGrid.ScrollIntoView(logEvt);
        }

        private void adbDisconnectBtn_Click(object sender, RoutedEventArgs e)
        {
            _logCatAdapter?.Stop();
        }

        #endregion

        private void clearConsoleBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_source != null)
            {
                _source.Clear();
            }
        }

        private void dataGrid_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Choosing the file source stops both live sources, unticks their toggles and reloads the
        /// file; choosing a live source only clears the file Tag.
        /// </summary>
        private void srcRadBtns_Checked(object sender, RoutedEventArgs e)
        {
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
                fileTextBox.Tag = false;
            }
            else if (e.Source == _adbConnectToggleBtn)
            {
                fileTextBox.Tag = false;
            }
        }

        /// <summary>
        /// Ctrl+S focuses the search box and Ctrl+F the filter box. Modifiers must equal Control
        /// exactly, so Ctrl+Shift+S does nothing, and focusing is posted at Background so it
        /// happens after the current key event finishes.
        /// </summary>
        private void this_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.S
                && e.KeyboardDevice.Modifiers == ModifierKeys.Control
                && !_searchTxtBx.IsKeyboardFocused)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _searchTxtBx.Focus();
                    _searchTxtBx.SelectAll();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else if (e.Key == Key.F
                     && e.KeyboardDevice.Modifiers == ModifierKeys.Control
                     && !_filterTxtBx.IsKeyboardFocused)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _filterTxtBx.Focus();
                    _filterTxtBx.SelectAll();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// SizeToCells fits each column to its cell contents, ignoring the header width.
        /// </summary>
        private void autoSizeColsBtn_Click(object sender, RoutedEventArgs e)
        {
            foreach (DataGridColumn column in _dataGrid.Columns)
            {
                column.Width = DataGridLength.SizeToCells;
            }
        }

        #region Config

        /// <summary>
        /// Reads the layout written by saveConfig_Click in the same order: the PersistentProperties
        /// block, an Int32 count, then for each column a string header, an Int32 display index and
        /// a Double width. The two methods must stay in step.
        /// </summary>
        private void loadConfig_Click(object sender, RoutedEventArgs e)
        {
            if (FileDialogs.OpenFile())
            {
                using (var stream = File.OpenRead(FileDialogs.SelectedPath))
                {
                    PersistentProperties.LoadFromStream(stream);
                    // The reader continues from wherever LoadFromStream left the stream position.
                    var reader = new BinaryReader(stream);
                    var columnSettings = new Dictionary<string, ColumnSettings>();
                    var count = reader.ReadInt32();
                    for (var i = 0; i < count; i++)
                    {
                        var key = reader.ReadString();
                        var settings = new ColumnSettings()
                        {
                            DisplayIndex = reader.ReadInt32(),
                            Width = reader.ReadDouble()
                        };
                        columnSettings[key] = settings;
                    }
                    // The same Shift rule as at startup applies, so holding Shift keeps the loaded
                    // widths out.
                    ApplyColumnSettings(columnSettings);
                }
            }
        }

        /// <summary>
        /// Writes the format that loadConfig_Click reads back; the writer shares the stream, which
        /// the using block closes.
        /// </summary>
        private void saveConfig_Click(object sender, RoutedEventArgs e)
        {
            if (FileDialogs.SaveFile())
            {
                using (var stream = File.OpenWrite(FileDialogs.SelectedPath))
                {
                    PersistentProperties.SaveToStream(stream);
                    var columnSettings = new Dictionary<string, ColumnSettings>();
                    RetrieveColumnSettings(columnSettings);
                    var writer = new BinaryWriter(stream);
                    writer.Write(columnSettings.Count);
                    foreach (var pair in columnSettings)
                    {
                        writer.Write(pair.Key);
                        writer.Write(pair.Value.DisplayIndex);
                        writer.Write(pair.Value.Width);
                    }
                    // The writer is never disposed, so Flush pushes its buffered bytes into the
                    // stream before the using block closes it.
                    writer.Flush();
                }
            }
        }

        #endregion

        #region Cell Details

        /// <summary>
        /// Shows the full text of the focused cell's event block in the details box; a sender that
        /// is not a keyboard-focused DataGridCell is ignored.
        /// </summary>
        private void dataGrid_CurrentCellChanged(object sender, RoutedEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null 
                && cell.IsKeyboardFocused)
            {
                var txtBlock = cell.FindVisualChild<LoggingEventTextBlock2>();
                if (txtBlock != null)
                {
                    _cellDetailsTxtBx.Text = txtBlock.Text;
                }
            }
        }

        #endregion

        #region Copy/Paste

        /// <summary>
        /// Builds text with one line per selected row, each text block followed by a tab. Rows the
        /// grid has not generated, such as virtualized off-screen ones, have no container and are
        /// left out.
        /// </summary>
        private void copyRowsMI_Click(object sender, RoutedEventArgs e)
        {
            var contextMenu = new StringBuilder();
            foreach (var item in _dataGrid.SelectedItems)
            {
                var row = _dataGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row != null)
                {
                    foreach (var txtBlock in row.FindVisualChildren<LoggingEventTextBlock2>())
                    {
                        contextMenu.Append(txtBlock.Text + "\t");
                    }
                    contextMenu.AppendLine();
                }
            }
            Clipboard.SetText(contextMenu.ToString());
        }

        /// <summary>
        /// Copies the text of the cell holding focus within the grid's focus scope; nothing happens
        /// if no cell has it.
        /// </summary>
        private void copyCellMI_Click(object sender, RoutedEventArgs e)
        {
            var cell = System.Windows.Input.FocusManager.GetFocusedElement(_dataGrid) as DataGridCell;
            if (cell != null)
            {
                var txtBlock = cell.FindVisualChild<LoggingEventTextBlock2>();
                if (txtBlock != null)
                {
                    Clipboard.SetText(txtBlock.Text);
                }
            }
        }
        #endregion

        #region Misc UI

        private void goToSelRowBtn_Click(object sender, RoutedEventArgs e)
        {
            _dataGrid.ScrollIntoView(_dataGrid.SelectedItem);
        }

        /// <summary>
        /// Each picker's Tag carries its Level; the map entry is replaced when the picker loses
        /// focus, and the new color is saved when the window closes.
        /// </summary>
        private void ColorPicker_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Xceed.Wpf.Toolkit.ColorPicker colorPicker
                && colorPicker.Tag is Level level)
            {
                _levelColorsMap[level] = new SolidColorBrush(colorPicker.SelectedColor);
            }
        }
        #endregion
    }
}
