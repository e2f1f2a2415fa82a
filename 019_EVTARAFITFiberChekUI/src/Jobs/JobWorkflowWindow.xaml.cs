/*
 * A tool window that shows a job's fiber map as a grid, stays beside the shell window and moves
 * with it. Setting Model through DataContext fills the grid headers and cells and builds row-major
 * and column-major lists of non-empty cells, which drive wrap-around keyboard navigation. The
 * grid's current cell and the fiber map's position are synced both ways, and map changes are
 * coalesced onto the dispatcher. The window starts off-screen with the app marked busy; once it
 * has loaded and the grid has laid out, it sizes to content, positions itself, and clears busy.
 * Closing asks for confirmation while the test is away from its home state, then closes the model,
 * and a model close also closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.DotNetCommons;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.Windows.Threading;
using System.Windows.Controls;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.Applications;
using Syncfusion.Windows.Controls.Grid;
using IJobWorkflow = EVTARA.FIT.FiberChek.Application.Jobs.IJobWorkflow;

namespace EVTARA.FIT.FiberChek.UI.Jobs
{
	public partial class JobWorkflowWindow : CustomWindow
	{
		/// <summary>
		/// The parent's last known position, used to work out how far the parent moved.
		/// </summary>
		private double _parentTop, _parentLeft;
		/// <summary>
		/// Records that the grid finished its layout before Loaded, so Loaded can finish sizing.
		/// </summary>
		private bool _gridLayoutRefreshed;
		/// <summary>
		/// Set when the model has closed, so OnClosing skips the warning and does not close the
		/// model again.
		/// </summary>
		private bool _modelClosed;
		/// <summary>
		/// Set once this window has started closing the model, so model_Closed does not call Close
		/// again during closing.
		/// </summary>
		private bool _isClosing;
		private bool _appIsActive = true;
		/// <summary>
		/// True while a grid position update is queued, so several map notifications produce one
		/// update.
		/// </summary>
		private bool _pendingPositionChange;
		private ShellWindow _parent;
		private IMultiFiberWorkflow _workflow;
		private IApplicationStatus _appStatus;
		private IMessageBoxService _msgBoxSvc;
		/// <summary>
		/// Non-empty cells in row-major order, used for Left and Right navigation.
		/// </summary>
		private IList<CellPosition> _leftToRightNavList;
		/// <summary>
		/// The same cells in column-major order, used for Up and Down navigation.
		/// </summary>
		private IList<CellPosition> _topToBottomNavList;
		/// <summary>
		/// Both lists hold the same cells, so this single count covers either one.
		/// </summary>
		private int _navCellCount;
		private Button closeBtn;
		private PreviewClickButton minimizeBtn;

		public JobWorkflowWindow()
		{
			InitializeComponent();
			// One template serves both display and edit, so editing a cell looks the same as
			// viewing it.
			_grid.CellItemTemplate = this.Resources["CellItemTemplate"] as DataTemplate;
			_grid.CellEditTemplate = this.Resources["CellItemTemplate"] as DataTemplate;

			_grid.PropertyChanged += grid_PropertyChanged;

			this.DataContextChanged += this_DataContextChanged;

			_leftToRightNavList = new List<CellPosition>();
			_topToBottomNavList = new List<CellPosition>();
		}

		[InjectionConstructor]
		public JobWorkflowWindow(ShellWindow owner, IMultiFiberWorkflow workflow, IApplicationStatus appStatus,
			IMessageBoxService msgBoxSvc)
			: this()
		{
			_parent = owner;
			_parentTop = owner.Top;
			_parentLeft = owner.Left;
			_parent.LocationChanged += parent_LocationChanged;

			_workflow = workflow;
			_workflow.PropertyChanged += workflow_PropertyChanged;
			System.Windows.Application.Current.Activated += app_Activated;
			System.Windows.Application.Current.Deactivated += app_Deactivated;

			this.Loaded += this_Loaded;

			// temporarily move it off-screen until it's ready to show
			this.Left = -5000;
			this.Top = -5000;

			Owner = owner;
			_grid.LayoutRefreshed += grid_LayoutRefreshed;
			_grid.CellNavigating += grid_CellNavigating;
			_grid.QueryNextCellPosition += grid_QueryNextCellPosition;

			_appStatus = appStatus;
			_msgBoxSvc = msgBoxSvc;
			appStatus.PropertyChanged += appStatus_PropertyChanged;
		}

		private void appStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsBusy" && _appStatus != null)
			{
				// User input is blocked for as long as the application reports busy.
				_inputBlocker.BlockAllUserInput = _appStatus.IsBusy;
			}
		}

		[AutoResolverDependency]
		public IJobWorkflow Model
		{
			get { return DataContext as IJobWorkflow; }
			set { DataContext = value; }
		}

		[InjectionMethod]
		public void ShowMe()
		{
			// Show is queued on the dispatcher rather than called while the container is still
			// injecting dependencies.
			Dispatcher.BeginInvoke((Action)Show);
		}

		#region workflow/datacontext management
		private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldModel = e.OldValue as IJobWorkflow;
			if (oldModel != null)
			{
				oldModel.Closed -= model_Closed;

				var fiberMapInpc = oldModel.FiberMap as INotifyPropertyChanged;
				if (fiberMapInpc != null)
				{
					fiberMapInpc.PropertyChanged -= fiberMap_PropertyChanged;
				}
			}

			var model = e.NewValue as IJobWorkflow;
			if (model != null)
			{
				// Busy stays set until OnLayoutComplete has sized and placed the window.
				_appStatus.IsBusy = true;
				_grid.ColumnHeaderData = model.FiberMap.Definition.ColumnLabels;
				_grid.RowHeaderData = model.FiberMap.Definition.RowLabels;
				_grid.CellData = model.FiberMap.Cells;

				model.Closed += model_Closed;

				var fiberMapInpc = model.FiberMap as INotifyPropertyChanged;
				if (fiberMapInpc != null)
				{
					fiberMapInpc.PropertyChanged += fiberMap_PropertyChanged;
				}

				_leftToRightNavList.Clear();
				_topToBottomNavList.Clear();

				var columns = model.FiberMap.Definition.ColumnCount;
				var rows = model.FiberMap.Definition.RowCount;

				// Example for a full 2x2 map, with positions written as (column,row): row-major
				// gives (0,0),(1,0),(0,1),(1,1) and column-major gives (0,0),(0,1),(1,0),(1,1).
				for (var row = 0; row < rows; ++row)
				{
					for (var col = 0; col < columns; ++col)
					{
						var cell = model.FiberMap.Cells[col, row];
						if (!cell.IsEmpty)
						{
							_leftToRightNavList.Add(new CellPosition(col, row));
						}
					}
				}

				for (var col = 0; col < columns; ++col)
				{
					for (var row = 0; row < rows; ++row)
					{
						var cell = model.FiberMap.Cells[col, row];
						if (!cell.IsEmpty)
						{
							_topToBottomNavList.Add(new CellPosition(col, row));
						}
					}
				}
			}
			else
			{
				_grid.ColumnHeaderData = null;
				_grid.RowHeaderData = null;
				_grid.CellData = null;
				_leftToRightNavList.Clear();
				_topToBottomNavList.Clear();
			}

			_navCellCount = _leftToRightNavList.Count;
		}

		private void fiberMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentColumn" || e.PropertyName == "CurrentRow")
			{
				// When CurrentColumn and CurrentRow both change, only one grid update is queued.
				if (!_pendingPositionChange)
				{
					_pendingPositionChange = true;
					this.Dispatcher.BeginInvoke((Action)OnFiberMapPositionChanged);
				}
			}
		}

		private void grid_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentCellPosition")
			{
				if (this.Model != null)
				{
					var map = this.Model.FiberMap;
					// Pushes the grid's selection into the fiber map, which is the opposite
					// direction of OnFiberMapPositionChanged.
					map.SetCurrentPosition(_grid.CurrentCellPosition.ColumnIndex, _grid.CurrentCellPosition.RowIndex);
				}
			}
		}

		private void OnFiberMapPositionChanged()
		{
			// Cleared first so map changes that arrive during this update can queue a new one.
			_pendingPositionChange = false;
			if (Model == null) return;

			_grid.SetCurrentCellPosition(Model.FiberMap.CurrentColumn, Model.FiberMap.CurrentRow);
		}

		private void grid_CellNavigating(object sender, NavigatingEventArgs e)
		{
			var columnIndex = e.NewCellPosition.ColumnIndex;
			var rowIndex = e.NewCellPosition.RowIndex;

			// Indices outside the map dimensions are allowed through; only an empty cell inside
			// the map cancels the move.
			if (columnIndex < Model.FiberMap.Definition.ColumnCount && rowIndex < Model.FiberMap.Definition.RowCount)
			{
				var cell = Model.FiberMap.Cells[columnIndex, rowIndex];
				if (cell.IsEmpty)
				{
					e.Cancel = true;
				}
			}
		}

		private void grid_QueryNextCellPosition(object sender, QueryNavigateEventArgs e)
		{
			CellPosition next;
			// When no target is found, the event stays unhandled and the grid falls back to its
			// default navigation.
			if (NextCellPosition(e.CurrentCellPosition, e.Direction, out next))
			{
				e.NextCellPosition = next;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Walks the direction's list as a ring from the current cell and returns the next
		/// non-empty cell. Left and Up step backward and Right and Down step forward, wrapping at
		/// the ends. With 4 cells, Left from index 0 goes to 3, and Right from 3 goes to 0. It
		/// returns false when there is no direction, fewer than two cells, the start is not in the
		/// list, or a full lap finds nothing.
		/// </summary>
		private bool NextCellPosition(CellPosition start, CellNavigationDirection direction, out CellPosition next)
		{
			next = CellPosition.None;
			if (direction == CellNavigationDirection.None)
			{
				return false;
			}

			// no need to move if there is less than two cells to pick from
			if (_navCellCount < 2)
			{
				return false;
			}

			var startIndex = -1;

			// find starting element index
			if (direction == CellNavigationDirection.Left || direction == CellNavigationDirection.Right)
			{
				startIndex = _leftToRightNavList.IndexOf(start);
			}
			else
			{
				startIndex = _topToBottomNavList.IndexOf(start);
			}

			// no idea where we are
			if (startIndex < 0)
			{
				return false;
			}

			// move until we find an element
			var index = startIndex;
			do
			{
				// get element
				if (direction == CellNavigationDirection.Left || direction == CellNavigationDirection.Up)
				{
					index--;
					if (index < 0) index += _navCellCount;
				}
				else
				{
					index++;
					if (index >= _navCellCount) index = 0;
				}

				if (direction == CellNavigationDirection.Left || direction == CellNavigationDirection.Right)
				{
					next = _leftToRightNavList[index];
				}
				else
				{
					next = _topToBottomNavList[index];
				}

				// The lists were built from cells that were non-empty when the model was set; this
				// check skips any cell that has since become empty.
				var cell = Model.FiberMap.Cells[next.ColumnIndex, next.RowIndex];
				if (!cell.IsEmpty)
				{
					return true;
				}
			} while (index != startIndex); // if we went through the whole ring, return false

			return false; // began to loop back around, so give up
		}
		#endregion

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			closeBtn = this.FindName<Button>("PART_CloseButton");
			minimizeBtn = this.FindName<PreviewClickButton>("PART_minimize");
			if (minimizeBtn != null)
			{
				minimizeBtn.PreviewClick += minimizeBtn_PreviewClick;
			}

			if (_workflow != null)
			{
				// Replays the home-state handling now that the template's buttons exist, so their
				// visibility matches the current workflow.
				workflow_PropertyChanged(_workflow, new PropertyChangedEventArgs("IsInHomeState"));
			}
		}

		private void minimizeBtn_PreviewClick(object sender, RoutedEventArgs e)
		{
			// even if NOT minimizing, the window should move to the taskbar if minimized directly afterwards...
			this.ShowInTaskbar = true;
		}

		protected override void OnStateChanged(EventArgs e)
		{
			base.OnStateChanged(e);

			if (this.WindowState != System.Windows.WindowState.Minimized)
			{
				// Together with the preview click, this keeps the taskbar entry only while the
				// window is minimized.
				this.ShowInTaskbar = false;
			}
		}

		private void model_Closed(object sender, EventArgs e)
		{
			_modelClosed = true;

			// When the close began in OnClosing, _isClosing is already true, so Close is not
			// called again during closing.
			if (!_isClosing)
			{
				Close();
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			// Skipped when the shell is closing, another handler already cancelled, or the model
			// has already closed.
			if (!_parent.IsClosing && !e.Cancel && !_modelClosed && Model != null && Model.TestWorkflow != null)
			{
				// warn before canceling job - e.Cancel set to true if cancelled
				if (!Model.TestWorkflow.IsInHomeState)
				{
					var response = _msgBoxSvc.Show(LocalizationExtensions.Localize("CancelGroupWarning"),
						MessageBoxResponse.Yes | MessageBoxResponse.No, MessageBoxType.Warning);
					// Answering No cancels the close; Yes closes the model and lets the window
					// close.
					e.Cancel = (response == MessageBoxResponse.No);
					if (!e.Cancel)
					{
						_isClosing = true;
						if (Model != null)
						{
							Model.Close();
						}
					}
				}
				else
				{
					_isClosing = true;
					Model.Close();
				}
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			if (_parent != null)
			{
				_parent.LocationChanged -= parent_LocationChanged;
			}

			if (_workflow != null)
			{
				_workflow.PropertyChanged -= workflow_PropertyChanged;
			}

			if (_appStatus != null)
			{
				_appStatus.PropertyChanged -= appStatus_PropertyChanged;
			}

			System.Windows.Application.Current.Activated -= app_Activated;
			System.Windows.Application.Current.Deactivated -= app_Deactivated;

			// Clearing Model runs this_DataContextChanged, which detaches the model's events and
			// empties the grid.
			Model = null;
		}

		private void grid_LayoutRefreshed(object sender, EventArgs e)
		{
			_gridLayoutRefreshed = true;
			// Handled only once; later layout refreshes do not resize or move the window again.
			_grid.LayoutRefreshed -= grid_LayoutRefreshed;

			if (this.IsLoaded)
			{
				this.OnGridLayoutComplete();
			}
		}

		private void OnGridLayoutComplete()
		{
			this.SizeToContent = System.Windows.SizeToContent.Manual;
			// Switching to Manual and then back makes the window size itself to the newly laid-out
			// grid, even if it was already set to WidthAndHeight.
			this.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;

			// Background priority lets the pending size change settle before the window is
			// positioned.
			this.Dispatcher.BeginInvoke((Action)(OnLayoutComplete), DispatcherPriority.Background);
		}

		private void this_Loaded(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke((Action) (() => { _grid.SFGridControl.Focus(); }), DispatcherPriority.Background);

			if (_gridLayoutRefreshed)
			{
				this.OnGridLayoutComplete();
			}
		}

		private void OnLayoutComplete()
		{
			// Fixes the measured size so that later grid changes do not resize the window.
			SizeToContent = System.Windows.SizeToContent.Manual;
			this.MaxWidth = int.MaxValue;
			this.MaxHeight = int.MaxValue;

			this.SetRight(_parent.Left);
			// Keeps the window from starting past the left edge of the screen.
			if (this.Left < 0)
			{
				Left = 0;
			}

			// Example: parent Top 100 and height 800 give a center of 500; a 300-high window gets
			// Top 350. A 1000-high window would compute 0 and is clamped to 100, so it never
			// starts above the parent.
			var centerPoint = _parent.Top + (_parent.ActualHeight / 2);
			var topmostCenteredPoint = centerPoint - (this.ActualHeight / 2);
			Top = Math.Max(topmostCenteredPoint, _parent.Top);

			_appStatus.IsBusy = false;

			// Applies the map's current position to the grid now that it is laid out.
			this.Dispatcher.BeginInvoke((Action)OnFiberMapPositionChanged, DispatcherPriority.Background);
		}

		private void parent_LocationChanged(object sender, EventArgs e)
		{
			// Example: when the parent moves from Left 200 to 250, this window also moves 50 to
			// the right.
			var leftDiff = _parent.Left - _parentLeft;
			var topDiff = _parent.Top - _parentTop;

			Left += leftDiff;
			Top += topDiff;

			_parentLeft = _parent.Left;
			_parentTop = _parent.Top;

			var isMaximized = false;
			if (_parent != null)
			{
				isMaximized = CustomWindowHelper.GetIsMaximized(_parent);
			}
			else
			{
				isMaximized = _parent.WindowState == System.Windows.WindowState.Maximized;
			}

			if (isMaximized)
			{
				Left = 0;
			}
		}

		private void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!CheckAccess())
			{
				// The workflow can raise events off the UI thread, so the handler re-runs
				// synchronously on the dispatcher.
				Dispatcher.Invoke(new Action<object, PropertyChangedEventArgs>(workflow_PropertyChanged), sender,
					e);
				return;
			}

			if (e.PropertyName == "IsActive")
			{
				// The window is shown only when both the workflow and the application are active,
				// and hidden otherwise.
				if (_workflow.IsActive && _appIsActive)
				{
					this.Show();
				}
				else
				{
					this.Hide();
				}
			}
			else if (e.PropertyName == "IsInHomeState")
			{
				// Once the workflow leaves its home state, the Close button is hidden and the
				// minimize button is shown.
				if (!_workflow.IsInHomeState)
				{
					if (closeBtn != null)
					{
						closeBtn.Hide();
					}
					if (minimizeBtn != null)
					{
						minimizeBtn.Show();
						//on-radar defect #36133
						minimizeBtn.Margin = new Thickness(0, 0, 6, 0);
					}
				}
			}
		}

		private void app_Deactivated(object sender, EventArgs e)
		{
			// don't hide the grid, as the results window can be seen still ...
		}

		private void app_Activated(object sender, EventArgs e)
		{
			// if the workflow is active, the message box shows fine!
		}
	}
}
