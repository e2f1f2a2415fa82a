/*
 * Shows a ViewModel's logging events in a DataGrid through the "DataSource" CollectionViewSource,
 * whose filter asks the model's PassesEffectiveFilter about each item. When the model raises
 * EffectiveFilterUpdated, the view is refreshed on the dispatcher. When its DataSource grows, the
 * grid scrolls to the end if AutoScroll is set. Column visibility, width and order are read from
 * the model's ColumnProperties when Model is assigned, and written back when the owning window
 * closes. A context menu adapts to single or multiple selection for copying, viewing, bookmarking
 * and saving rows.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Linq;
using System.Text;

using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Logging.Viewer
{
	/// <summary>
	/// Interaction logic for LoggingEventTable.xaml
	/// </summary>
	public partial class LoggingEventTable : UserControl
	{

		public static readonly DependencyProperty AutoScrollProperty =
			DependencyProperty.Register("AutoScroll", typeof(bool), typeof(LoggingEventTable), new FrameworkPropertyMetadata(true));

		private ViewModel _model;
		private CollectionViewSource _cvs;
		private ListCollectionView _listColView;
		private ScrollViewer _dataGridScrollViewer;
		/// <summary>
		/// The model's DataSource count at the last Count change; growth beyond it triggers
		/// auto-scroll.
		/// </summary>
		private int _prevDataSourceCount;

		public LoggingEventTable()
		{
			InitializeComponent();
			_cvs = TryFindResource("DataSource") as CollectionViewSource;
			_cvs.Filter += cvs_Filter;
			this.Loaded += this_Loaded;
		}

		public ViewModel Model
		{
			get { return _model; }
			set
			{
				if (_model != value)
				{
					_model = value;
					// Supplies a dispatcher-based marshaller if the model has none, then binds the
					// current DataSource by replaying its change notification.
					if (_model.ThreadMarshaller == null)
						_model.ThreadMarshaller = new WPFThreadMarshaller(Dispatcher);
					_model.PropertyChanged += model_PropertyChanged;
					_model.EffectiveFilterUpdated += () => this.ForceRefresh();
					model_PropertyChanged(this, new PropertyChangedEventArgs("DataSource"));

					SyncFromColumnSettings();
				}
			}
		}

		public ListCollectionView CollectionView
		{
			get { return (ListCollectionView)_cvs.View; }
		}

		public bool AutoScroll
		{
			get { return (bool)GetValue(AutoScrollProperty); }
			set { SetValue(AutoScrollProperty, value); }
		}

		public void SyncFromColumnSettings()
		{
			foreach (var col in _dataGrid.Columns.ToList())
			{
				// Columns are matched to settings by header text; a column with no matching key
				// keeps its XAML settings.
				string header = col.Header != null ? col.Header.ToString() : "";
				if (Model.ColumnProperties.ContainsKey(header))
				{
					ColumnProperties cp = Model.ColumnProperties[header];
					col.Visibility = cp.IsVisible ? Visibility.Visible : Visibility.Collapsed;
					// A NaN width means size the column to its cells.
					col.Width = Double.IsNaN(cp.Width) ? DataGridLength.SizeToCells : new DataGridLength(cp.Width);
					col.DisplayIndex = cp.DisplayIndex;
				}
			}
		}

		public void SyncToColumnSettings()
		{
			foreach (var col in _dataGrid.Columns.ToList())
			{
				string header = col.Header != null ? col.Header.ToString() : "";
				if (Model.ColumnProperties.ContainsKey(header))
				{
					ColumnProperties cp = Model.ColumnProperties[header];
					cp.IsVisible = col.Visibility == Visibility.Visible;
					// ActualWidth is stored, so a column that sized to its cells comes back with
					// that width fixed.
					cp.Width = col.ActualWidth;
					cp.DisplayIndex = col.DisplayIndex;
				}
			}
		}

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			// The scroll viewer exists only once the grid's template is applied, which is why it
			// is looked up on Loaded.
			_dataGridScrollViewer = _dataGrid.VisualChildren().OfType<ScrollViewer>().FirstOrDefault();

			var win = Window.GetWindow(this);
			if (win != null)
			{
				win.Closing += (o, a) => this.SyncToColumnSettings();
			}
		}

		private void cvs_Filter(object sender, FilterEventArgs e)
		{
			e.Accepted = Model.PassesEffectiveFilter((LoggingEventVM)e.Item);
		}

		private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DataSource")
			{
				// The old view's handler is detached before rebinding, and the count resets to
				// zero so the first growth of the new source scrolls.
				if (_listColView != null)
					((INotifyPropertyChanged)_listColView).PropertyChanged -= listColView_PropertyChanged;
				_cvs.Source = Model.DataSource;
				_listColView = (ListCollectionView)_cvs.View;
				_prevDataSourceCount = 0;
				((INotifyPropertyChanged)_listColView).PropertyChanged += listColView_PropertyChanged;
			}
		}

		private void listColView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Count" && _model != null)
			{
				// Compares the unfiltered source count. For example, with 10 seen and 12 now, it
				// scrolls and stores 12; a drop to 0 stores 0 without scrolling.
				if (_model.DataSource.Count > _prevDataSourceCount)
				{
					// When the change is raised off the UI thread, scrolling is queued on the
					// dispatcher.
					if (!this.CheckAccess())
						this.Dispatcher.BeginInvoke((Action)this.DoAutoScroll);
					else
						DoAutoScroll();
				}
				_prevDataSourceCount = _model.DataSource.Count;
			}
		}

		private void DoAutoScroll()
		{
			if (_dataGridScrollViewer != null && AutoScroll)
				_dataGridScrollViewer.ScrollToEnd();
		}

		private void ForceRefresh()
		{
			// Refreshing at Background priority lets higher-priority dispatcher work run first,
			// then re-applies cvs_Filter to every item.
			Dispatcher.BeginInvoke((Action)(() => _cvs.View.Refresh()), DispatcherPriority.Background);
		}

		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			// With nothing selected, the menu keeps its previous item states.
			if (_dataGrid.SelectedItems.Count == 0)
				return;

			if (_dataGrid.SelectedItems.Count > 1)
			{
				_saveRowsMI.Visibility = Visibility.Visible;
				_copyRowsMI.Header = "Copy rows";

				_copyCellMI.Visibility = Visibility.Collapsed;
				_viewCellMI.Visibility = Visibility.Collapsed;
				_toggleBookmarkMI.Visibility = Visibility.Collapsed;
				_selectionMI.Visibility = Visibility.Visible;
				_eventSrcMI.Visibility = Visibility.Collapsed;

				_selectionCountTxtBx.Text = _dataGrid.SelectedItems.Count.ToString();

				// Sorted by Time, so last minus first is the span. The format shows only minutes,
				// seconds and milliseconds; for example, 1 h 2 min 3.5 s shows as 02:03.500.
				LoggingEventVM[] _events = _dataGrid.SelectedItems.OfType<LoggingEventVM>().OrderBy((ev) => ev.Time).ToArray();
				TimeSpan eventDeltaTime = _events.Last().Time - _events.First().Time;
				if (eventDeltaTime < TimeSpan.Zero)
					eventDeltaTime = eventDeltaTime.Negate();
				_deltaTimeTxtBx.Text = String.Format(@"{0:mm\:ss\.fff}", eventDeltaTime);
			}
			else
			{
				_saveRowsMI.Visibility = Visibility.Collapsed;
				_copyRowsMI.Header = "Copy row";

				_copyCellMI.Visibility = Visibility.Visible;
				_viewCellMI.Visibility = Visibility.Visible;
				_toggleBookmarkMI.Visibility = Visibility.Visible;
				_selectionMI.Visibility = Visibility.Collapsed;
				_eventSrcMI.Visibility = Visibility.Visible;

				LoggingEventVM selected = _dataGrid.SelectedItem as LoggingEventVM;
				if (selected != null)
					_eventSrcTxtBx.Text = selected.LoggingEventSource;
				else
					_eventSrcTxtBx.Text = null;
			}
		}

		private void copyRowsMI_Click(object sender, RoutedEventArgs e)
		{
			var sb = new StringBuilder();
			foreach (var item in _dataGrid.SelectedItems)
			{
				// Items without a generated row container are skipped; each TextBox text in a row
				// is followed by a tab.
				var row = _dataGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
				if (row != null)
				{
					foreach (var cell in row.FindVisualChildren<TextBox>())
					{
						sb.Append(cell.Text + "\t");
					}
					sb.AppendLine();
				}
			}
			Clipboard.SetText(sb.ToString());
		}

		private void copyCellMI_Click(object sender, RoutedEventArgs e)
		{
			var dgc = FocusManager.GetFocusedElement(_dataGrid) as DataGridCell;
			if (dgc != null)
			{
				var box = dgc.FindVisualChild<TextBox>();
				if (box != null)
				{
					Clipboard.SetText(box.Text);
				}
			}
		}

		private void viewCellMI_Click(object sender, RoutedEventArgs e)
		{
			var dgc = FocusManager.GetFocusedElement(_dataGrid) as DataGridCell;
			if (dgc != null)
			{
				var box = dgc.FindVisualChild<TextBox>();
				var owner = Window.GetWindow(this);
				if (box != null)
				{
					var win = new CellViewWindow();
					win.textBox.Text = box.Text + Environment.NewLine;
					win.textBox.Foreground = box.Foreground;
					win.Owner = owner;
					// The window opens off-screen so it can size to its content. Once loaded, it
					// is centered over the owner, or over the screen if there is none, and its
					// size limits are lifted at Background priority.
					win.Left = -5000;
					win.Top = -5000;
					win.Loaded += (o, a) =>
					{
						win.SizeToContent = System.Windows.SizeToContent.Manual;
						if (owner != null)
						{
							win.Left = owner.Left + 0.5 * (owner.ActualWidth - win.ActualWidth);
							win.Top = owner.Top + 0.5 * (owner.ActualHeight - win.ActualHeight);
						}
						else
						{
							win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
						}
						Dispatcher.BeginInvoke((Action)(() =>
						{
							win.MaxWidth = win.MaxHeight = int.MaxValue;
							win.MinWidth = win.MinHeight = 0;
						}), DispatcherPriority.Background);
					};
					win.Show();
				}
			}
		}

		private void toggleBookmarkMI_Click(object sender, RoutedEventArgs e)
		{
			LoggingEventVM item = _dataGrid.SelectedItem as LoggingEventVM;
			if (item != null)
			{
				_model.ToggleBookmark(item);
			}
		}

		private void dataGridCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var dgc = FocusManager.GetFocusedElement(_dataGrid) as DataGridCell;
			// Double-clicking toggles a bookmark only in the column headed "Bookmarks".
			if (dgc != null && dgc.Column.Header as string == "Bookmarks")
			{
				LoggingEventVM item = dgc.DataContext as LoggingEventVM;
				if (item != null)
				{
					_model.ToggleBookmark(item);
				}
			}
		}

		private void saveRowsMI_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new SaveLogsDialog();
			// The dialog's owner is the nearest Window ancestor.
			dialog.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
			if (dialog.ShowDialog() == true)
			{
				// Only the selected events are saved, with the path, format and options chosen in
				// the dialog.
				_model.SaveLogs(_dataGrid.SelectedItems.OfType<LoggingEventVM>(), dialog.FilePath, dialog.Format, dialog.UseViewFilter, dialog.IncludeBookmarks);
			}
		}
	}
}
