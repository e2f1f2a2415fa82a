/*
 * Main window of a log viewer. The constructor picks a settings file, writing embedded defaults
 * beside the assembly if none exists, and loads it into the view model. It then restores the
 * window position, seeds missing data-source options, and puts any command-line file into the
 * open-files list before the UI is built. Changes to the file list box queue one background load
 * through Model.OpenFiles, and each entry is coloured by whether it loaded. All match navigation
 * (search, errors, user actions, first events) goes through GoToNextMatch/GoToPreviousMatch, which
 * scan the table's collection view from the selected row. Closing records position and
 * bookmark-window visibility, then saves settings to the path in use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.SST;
using log4net.Core;
using Microsoft.Win32;
using Level = log4net.Core.Level;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using FileMode = System.IO.FileMode;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;


namespace EVTARA.FIT.Logging.Viewer
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		#region members

		#region fields

		/// <summary>
		/// View model shared as the DataContext, as the table's Model and as the owner of
		/// persistent settings.
		/// </summary>
		ViewModel _model;
		/// <summary>
		/// Set in this_Loaded to the first ScrollViewer in the grid's visual tree, and null before
		/// that; goToTop_Click and goToBottom_Click depend on it.
		/// </summary>
		ScrollViewer _dataGridScrollViewer;    // for the DataGrid

		/// <summary>
		/// Cached search query, also used as the DataContext of the search group box.
		/// </summary>
		LoggingEventQuery _searchQuery;
		/// <summary>
		/// True when the window was opened for a command-line file, so that the first file-list
		/// change loads even if auto-load is off; cleared once that load is queued.
		/// </summary>
		bool _cmdLineOpenedFile;
		/// <summary>
		/// Collapses a burst of file-list changes into a single DoLoadFiles; reset at the start of
		/// DoLoadFiles.
		/// </summary>
		bool _doLoadFilesQueued;
		string _defaultSettingsFilePath;
		/// <summary>
		/// Path actually loaded from and saved to on close; starts as the default path.
		/// </summary>
		string _settingsFilePath;
		DataGrid _dataGrid;

		BookmarksWindow _bookmarksWindow;

		#endregion

		#endregion members

		#region constructors

		/// <summary>
		/// Passing null makes the constructor fall back to the default settings file.
		/// </summary>
		public MainWindow() : this(null) { }

		public MainWindow(string settingsFilePath)
		{
			_model = new ViewModel();
			_model.ThreadMarshaller = new WPFThreadMarshaller(Dispatcher);
			DataContext = _model;

			_settingsFilePath = _defaultSettingsFilePath =
			                    Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
			                                 "Settings.json");
			// After this step the default file always exists, so the fallback in the catch below
			// has something to read.
			if (!File.Exists(_defaultSettingsFilePath))
				File.WriteAllBytes(_defaultSettingsFilePath, Properties.Resources.DefaultSettings);
			// A caller-supplied path is used only if it is non-blank and exists; otherwise the
			// default stays.
			if (!MiscUtils.IsNullOrWhiteSpace(settingsFilePath) && File.Exists(settingsFilePath))
				_settingsFilePath = settingsFilePath;

			if (File.Exists(_settingsFilePath))
			{
				// If the chosen file fails to load, the default is retried; an exception from that
				// retry is not caught and leaves the constructor.
				try
				{
					_model.LoadSettings(_settingsFilePath);
				}
				catch
				{
					MessageBox.Show(
						string.Format("Failed to load settings from \"{0}\". Using default settings path instead.",
						              _settingsFilePath));
					_settingsFilePath = _defaultSettingsFilePath;
					_model.LoadSettings(_settingsFilePath);
				}
			}

			// Position is restored only when both Top and Left were saved; otherwise the window is
			// centred.
			if (_model.PersistentSettings.HasProperty("Window.Top") &&
				_model.PersistentSettings.HasProperty("Window.Left"))
			{
				WindowStartupLocation = WindowStartupLocation.Manual;
				Top = _model.PersistentSettings.GetDouble("Window.Top");
				Left = _model.PersistentSettings.GetDouble("Window.Left");
			}
			else
				WindowStartupLocation = WindowStartupLocation.CenterScreen;

			// These defaults are written only when absent, so saved choices survive.
			if (!_model.PersistentSettings.HasProperty("DataSource.AutoLoadFiles"))
				_model.PersistentSettings.SetBool("DataSource.AutoLoadFiles", true);

			if (!_model.PersistentSettings.HasProperty("DataSource.MultiFileMode"))
				_model.PersistentSettings.SetBool("DataSource.MultiFileMode", false);

			if (!_model.PersistentSettings.HasProperty("DataSource.IsFile"))
				_model.PersistentSettings.SetBool("DataSource.IsFile", true);

			// A command-line file replaces the whole OpenFiles list with one entry and forces file
			// mode. App.CmdLineOpenFile is cleared so a later MainWindow, such as the one from
			// loadSettings_Click, does not reopen it.
			if (App.CmdLineOpenFile != null)
			{
				_model.PersistentSettings.SetNewPropertyList("OpenFiles").AddString(App.CmdLineOpenFile);
				_model.PersistentSettings.SetBool("DataSource.IsFile", true);
				App.CmdLineOpenFile = null;
				_cmdLineOpenedFile = true;
			}

			// _table and the other named elements exist only after this call, so the table and
			// search wiring follow it.
			InitializeComponent();
			_dataGrid = _table._dataGrid;  // for convenience
			_table.Model = Model;

			_searchQuery = Model.SearchQuery;   // cache for convenience
			searchGrpBox.DataContext = _searchQuery;

			_table.SyncFromColumnSettings();

			// Adding or removing file entries raises fileItems_CollectionChanged, which may
			// trigger a load.
			var items = _fileSrcBox.Items as INotifyCollectionChanged;
			if (items != null)
				items.CollectionChanged += fileItems_CollectionChanged;
			((INotifyCollectionChanged)_model.Bookmarks).CollectionChanged += bookmarks_CollectionChanged;
		}

		#endregion constructors

		public ViewModel Model
		{
			get { return _model; }
		}

		#region event handlers

		/// <summary>
		/// Adding the saved paths here raises fileItems_CollectionChanged once per path, and that
		/// queues one load when file mode and auto-load (or the command-line flag) apply.
		/// </summary>
		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			this.EnsureFitsOnScreen();

			Model.UpdateLayoutPattern();

			IPropertyList openFilesList = Model.PersistentSettings.GetPropertyList("OpenFiles");
			if (openFilesList != null && openFilesList.Count > 0)
			{
				foreach (string path in openFilesList.AsStringList())
					_fileSrcBox.Items.Add(path);
			}

			// The visual tree exists only once the window has loaded, so the scroll viewer is
			// looked up here rather than in the constructor.
			IEnumerable<ScrollViewer> scrollViewers = _dataGrid.VisualChildren().OfType<ScrollViewer>();
			_dataGridScrollViewer = scrollViewers.FirstOrDefault();
			if (_model.PersistentSettings.GetBool("BookmarksWindow.Show"))
				ShowBookmarksWindow();
		}

		/// <summary>
		/// Only records values into settings; they are written to disk in OnClosed.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			_model.PersistentSettings.SetDouble("Window.Top", Top);
			_model.PersistentSettings.SetDouble("Window.Left", Left);
			bool showBookmarks = _bookmarksWindow != null && _bookmarksWindow.Visibility == Visibility.Visible;
			_model.PersistentSettings.SetBool("BookmarksWindow.Show", showBookmarks);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (_bookmarksWindow != null)
				_bookmarksWindow.ForceClose();
			// Settings go to _settingsFilePath even if saveSettings_Click wrote them elsewhere
			// earlier.
			_model.SaveSettings(_settingsFilePath);
			Console.WriteLine("Settings saved");
		}

		/// <summary>
		/// Copies the list on the UI thread and runs Model.OpenFiles on a pool thread. valids is
		/// indexed like files, and back on the dispatcher each entry turns blue if valid or black
		/// if not. Entries without a generated container are skipped; fileSrcBoxItem_Loaded makes
		/// new containers black.
		/// </summary>
		void DoLoadFiles()
		{
			// Cleared first so that list changes made during this load can queue another one.
			_doLoadFilesQueued = false;
			List<string> files = _fileSrcBox.Items.OfType<string>().ToList();
			Cursor = Cursors.Wait;
			ThreadPool.QueueUserWorkItem(o =>
				{
					bool[] valids = Model.OpenFiles(files);
					Dispatcher.BeginInvoke(new Action(() =>
						{
							Cursor = null;
							for (int i = 0; i < valids.Length; i++)
							{
								Brush color = valids[i] ? Brushes.Blue : Brushes.Black;
								FrameworkElement item = _fileSrcBox.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
								if (item != null)
								{
									TextElement.SetForeground(item, color);
								}
							}
						}));
				});
		}

		/// <summary>
		/// Example: three paths added in this_Loaded raise three events. Only the first queues
		/// DoLoadFiles at Background priority, so one load runs after all three are in the list.
		/// </summary>
		void fileItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_fileSrcRadBtn.IsChecked == true && (_autoLoadFilesChkBx.IsChecked == true || _cmdLineOpenedFile))
			{
				if (!_doLoadFilesQueued)
				{
					_doLoadFilesQueued = true;
					_cmdLineOpenedFile = false;
					Dispatcher.BeginInvoke(new Action(DoLoadFiles), DispatcherPriority.Background);
				}
			}
		}

		private void fileSrcBoxItem_Loaded(object sender, RoutedEventArgs e)
		{
			var dp = sender as DependencyObject;
			if (dp != null)
				TextElement.SetForeground(dp, Brushes.Black);
		}

		private void reloadFileSrcBtn_Click(object sender, RoutedEventArgs e)
		{
			DoLoadFiles();
		}

		private void dataFilterMI_Click(object sender, RoutedEventArgs e)
		{
			new DataFilterDialog(Model) { Owner = this }.ShowDialog();
		}

		private void clearDataMI_Click(object sender, RoutedEventArgs e)
		{
			Model.DataSource.Clear();
		}

		private void formatColumnsMI_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new FormatColumnsDialog(Model) { Owner = this };
			if (dialog.ShowDialog() == true)
			{
				_table.SyncFromColumnSettings();
				if (dialog.PatternsChanged)
				{
					Model.UpdateLayoutPattern();
					Model.Rerender();
				}
			}
		}

		private void autoSizeColsMI_Click(object sender, RoutedEventArgs e)
		{
			foreach (DataGridColumn col in _dataGrid.Columns)
				col.Width = DataGridLength.SizeToCells;
		}

		private void levelColorsMID_Click(object sender, RoutedEventArgs e)
		{
			if (new LevelColorsDialog(Model) { Owner = this }.ShowDialog() == true)
				Model.Rerender();
		}

		/// <summary>
		/// A NaN Height means auto-size, so it is first set to ActualHeight for the delta to apply.
		/// Example: ActualHeight 100 and a drag of -30 gives 70, or MinHeight if that is larger.
		/// </summary>
		private void fileSrcBoxThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if (double.IsNaN(_fileSrcBox.Height))
				_fileSrcBox.Height = _fileSrcBox.ActualHeight;
			_fileSrcBox.Height = Math.Max(_fileSrcBox.MinHeight, _fileSrcBox.Height + e.VerticalChange);
		}

		private void connectionTypeCmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Chooses the preset connection string for the selected connection type.
			if (Equals(_connectionTypeCmbBx.SelectedItem, ConnectionType.AndroidADB))
				_connectionStringCmbBx.SelectedItem = "FCMobileLogging";
			else if (Equals(_connectionTypeCmbBx.SelectedItem, ConnectionType.DotNetIPC))
				_connectionStringCmbBx.SelectedItem = "FCProLogging";

			// Changing the type while connected toggles the connect button off.
			if (_connectRealTimeBtn.IsChecked == true)
				new ToggleButtonAutomationPeer(_connectRealTimeBtn).Toggle();
		}

		private void connectRealTimeBtn_Click(object sender, RoutedEventArgs e)
		{
			// The button's checked state after the click decides between connecting and
			// disconnecting.
			if (_connectRealTimeBtn.IsChecked == true)
				Model.ConnectRealTime((ConnectionType)_connectionTypeCmbBx.SelectedValue,
				                                     _connectionStringCmbBx.Text,
				                                     _incStdinErrChkBx.IsChecked == true);
			else
				Model.DisconnectRealTime();
		}

		private void fileSrcRadBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Ignored before load; after that, choosing the file source while connected toggles
			// the real-time button off.
			if (!IsLoaded)
				return;
			if (_connectRealTimeBtn.IsChecked == true)
				new ToggleButtonAutomationPeer(_connectRealTimeBtn).Toggle();
		}

		/// <summary>
		/// Index of the last row found by either match method, so that repeating a search from that
		/// row moves past it.
		/// </summary>
		int _lastMatchIndex = -1;

		/// <summary>
		/// Starts at the selected row, or 0 if none is selected. If that row was the last hit, it
		/// starts one further on. Example: last hit 5 and still selected gives a scan from 6; row 5
		/// selected by hand with no earlier hit there is tested itself. The first match is selected
		/// and scrolled into view, otherwise a message is shown.
		/// </summary>
		void GoToNextMatch(Func<LoggingEventVM, bool> matchFunc)
		{
			int startIndex = Math.Max(0, _dataGrid.SelectedIndex);
			if (startIndex == _lastMatchIndex)
				++startIndex;
			int matchIndex = -1;
			for (int i = startIndex; i < _table.CollectionView.Count && matchIndex < 0; ++i)
			{
				LoggingEventVM vm = (LoggingEventVM)_table.CollectionView.GetItemAt(i);
				if (matchFunc(vm))
					matchIndex = i;
			}

			if (matchIndex >= 0)
			{
				_lastMatchIndex = matchIndex;
				_dataGrid.SelectedIndex = matchIndex;
				_dataGrid.ScrollIntoView(_table.CollectionView.GetItemAt(matchIndex));
			}
			else
				MyMessageBox.Show("No more search results.", this);
		}

		/// <summary>
		/// Mirror of GoToNextMatch going backwards. Example: last hit 0 and still selected gives
		/// startIndex -1, the loop never runs and "No more search results." appears.
		/// </summary>
		void GoToPreviousMatch(Func<LoggingEventVM, bool> matchFunc)
		{
			int startIndex = Math.Max(0, _dataGrid.SelectedIndex);  // in case nothing selected
			if (startIndex == _lastMatchIndex)
				--startIndex;
			int matchIndex = -1;
			for (int i = startIndex; i >= 0 && matchIndex < 0; --i)
			{
				LoggingEventVM vm = (LoggingEventVM)_table.CollectionView.GetItemAt(i);
				if (matchFunc(vm))
					matchIndex = i;
			}

			if (matchIndex >= 0)
			{
				_lastMatchIndex = matchIndex;
				_dataGrid.SelectedIndex = matchIndex;
				_dataGrid.ScrollIntoView(_table.CollectionView.GetItemAt(matchIndex));
			}
			else
				MyMessageBox.Show("No more search results.", this);
		}

		private void searchBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Pushes the typed text into the query before searching, so Return searches for
				// what is in the box even if the binding has not updated yet.
				BindingExpression expr = BindingOperations.GetBindingExpression(_searchBox, TextBox.TextProperty);
				if (expr != null)
					expr.UpdateSource();
				NextSearchHit();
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

		void NextSearchHit()
		{
			if (_searchQuery.IsEmpty)
				return;
			GoToNextMatch(log => _searchQuery.Matches(log));
		}

		void PreviousSearchHit()
		{
			GoToPreviousMatch(log => _searchQuery.Matches(log));
		}

		private void goToNext1stEvent_Click(object sender, RoutedEventArgs e)
		{
			GoToNextMatch(log => log.IsFirstLoggingEvent);
		}

		private void goToPrev1stEvent_Click(object sender, RoutedEventArgs e)
		{
			GoToPreviousMatch(log => log.IsFirstLoggingEvent);
		}

		private void goToSelectedRow_Click(object sender, RoutedEventArgs e)
		{
			_dataGrid.ScrollIntoView(_dataGrid.SelectedItem);
		}

		private void goToTop_Click(object sender, RoutedEventArgs e)
		{
			_dataGridScrollViewer.ScrollToTop();
			_dataGrid.SelectedIndex = 0;
		}

		private void goToBottom_Click(object sender, RoutedEventArgs e)
		{
			_dataGridScrollViewer.ScrollToBottom();
			// On an empty view this sets -1, which leaves no row selected.
			_dataGrid.SelectedIndex = _table.CollectionView.Count - 1;
		}

		private void nextError_Click(object sender, RoutedEventArgs e)
		{
			// Uses log4net level ordering, so Error and every higher level match.
			GoToNextMatch(log => log.Level >= Level.Error);
		}

		private void previousError_Click(object sender, RoutedEventArgs e)
		{
			GoToPreviousMatch(log => log.Level >= Level.Error);
		}

		private void nextUserAction_Click(object sender, RoutedEventArgs e)
		{
			GoToNextMatch(log => log.Logger == "UserActions");
		}

		private void previousUserAction_Click(object sender, RoutedEventArgs e)
		{
			GoToPreviousMatch(log => log.Logger == "UserActions");
		}

		/// <summary>
		/// Modifiers must match exactly: Ctrl+E goes to the next error and Ctrl+Shift+E to the
		/// previous one; Ctrl+T goes to the top and Ctrl+Shift+T to the bottom. Ctrl+B toggles a
		/// bookmark, and Ctrl+S and Ctrl+O save and open. Handlers are called with null arguments.
		/// </summary>
		private void this_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			Key key = e.Key;
			ModifierKeys mods = e.KeyboardDevice.Modifiers;
			bool ctrl = mods == ModifierKeys.Control;
			bool ctrlShift = mods == (ModifierKeys.Control | ModifierKeys.Shift);
			if (key == Key.F && ctrl)
			{
				new ExpanderAutomationPeer(_searchExapnder).Expand();
				// Focus is deferred to Background priority so the expanded content exists before
				// the search box takes focus.
				Dispatcher.BeginInvoke(new Action(() =>
					{
						_searchBox.Focus();
					}), DispatcherPriority.Background);
			}
			else if (key == Key.E)
			{
				if (ctrl)
					nextError_Click(null, null);
				else if (ctrlShift)
					previousError_Click(null, null);
			}
			else if (key == Key.T)
			{
				if (ctrl)
					goToTop_Click(null, null);
				else if (ctrlShift)
					goToBottom_Click(null, null);
			}
			else if (key == Key.B)
			{
				if (ctrl)
					ToggleBookmark();
			}
			else if (key == Key.S && ctrl)
				saveLogsMI_Click(null, null);
			else if (key == Key.O && ctrl)
				openFileMI_Click(null, null);
		}

		/// <summary>
		/// Switching to the file source reloads the list when auto-load is on; ignored before load.
		/// </summary>
		private void fileSrcRadBtn_Checked(object sender, RoutedEventArgs e)
		{
			if (!IsLoaded)
				return;
			if (_autoLoadFilesChkBx.IsChecked == true)
				DoLoadFiles();
		}

		private void loadSettings_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Filter = "JSON Files (*.json)|*.json" };
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The new window reads the chosen file. Closing this one still saves its own
				// settings to its own path.
				MainWindow window = new MainWindow(dialog.FileName);
				window.Show();
				Close();
			}
		}

		private void saveSettings_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new SaveFileDialog { Filter = "JSON Files (*.json)|*.json" };
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Position and column layout are copied into settings first so the saved file
				// matches the screen; _settingsFilePath is not changed.
				_model.PersistentSettings.SetDouble("Window.Top", Top);
				_model.PersistentSettings.SetDouble("Window.Left", Left);
				_table.SyncToColumnSettings();
				_model.SaveSettings(dialog.FileName);
			}
		}

		private void loadViewFilter_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Filter = "JSON Files (*.json)|*.json" };
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				_model.LoadInclusionFilter(dialog.FileName);
		}

		private void saveViewFilter_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new SaveFileDialog { Filter = "JSON Files (*.json)|*.json" };
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				_model.SaveInclusionFilter(dialog.FileName);
		}

		private void sortByTimestampMI_Click(object sender, RoutedEventArgs e)
		{
			_model.ResortByTimestamp();
		}

		void ToggleBookmark()
		{
			var item = _dataGrid.SelectedItem as LoggingEventVM;
			if (item != null)
				_model.ToggleBookmark(item);
		}

		public void GoToBookmark(Bookmark b)
		{
			// Events hidden by the current filter are not in the grid, so the user is told instead
			// of the event being selected.
			if (!_model.PassesEffectiveFilter(b.LoggingEvent))
			{
				MyMessageBox.Show("Bookmarked event is filtered from view.", this);
				return;
			}

			_dataGrid.SelectedItem = b.LoggingEvent;
			_dataGrid.ScrollIntoView(_dataGrid.SelectedItem);
		}

		void bookmarks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only additions show the window; removing a bookmark leaves it as it is.
			if (e.Action == NotifyCollectionChangedAction.Add)
				ShowBookmarksWindow();
		}

		void ShowBookmarksWindow()
		{
			// The window is created once, and later a hidden one is made visible again rather than
			// recreated.
			if (_bookmarksWindow == null)
			{
				_bookmarksWindow = new BookmarksWindow(_model, this);
				_bookmarksWindow.Show();
			}
			else if (_bookmarksWindow.Visibility != Visibility.Visible)
			{
				_bookmarksWindow.Visibility = Visibility.Visible;
			}
		}

		private void bookmarksMI_Click(object sender, RoutedEventArgs e)
		{
			ShowBookmarksWindow();
		}

		private void saveLogsMI_Click(object sender, RoutedEventArgs e)
		{
			SaveLogsDialog dialog = new SaveLogsDialog() { Owner = this };
			if (dialog.ShowDialog() == true)
				_model.SaveLogs(_model.DataSource, dialog.FilePath, dialog.Format, dialog.UseViewFilter, dialog.IncludeBookmarks);
		}

		private void openFileMI_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Filter = "Binary LOG Files (*.fclog)|*.fclog" };
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Only an explicit false clears the list, so an indeterminate checkbox keeps
				// existing entries. Each change raises a collection event, and with auto-load on
				// they end in a single queued load.
				if (_multiFileModeChkBx.IsChecked == false)
					_fileSrcBox.Items.Clear();
				_fileSrcBox.Items.Add(dialog.FileName);
			}
		}

		#endregion event handlers
	}
}
