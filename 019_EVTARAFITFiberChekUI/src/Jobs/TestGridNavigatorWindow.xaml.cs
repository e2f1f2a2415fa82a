/*
 * Shows a grid beside the shell window for moving between the non-empty cells of a test navigator
 * model, and keeps the grid's current cell and the model's current position in step. When the
 * DataContext becomes a navigator, the grid gets the model's labels and cells, and two lists of
 * non-empty positions are built: one row by row and one column by column. Arrow-key queries walk
 * these lists and wrap around at the ends. Once the grid has refreshed and the window has loaded,
 * the window is sized to its content, placed against its owner and the busy notice is dismissed.
 * Workflow events show, hide, retitle or close the window, and moves of the owner are mirrored.
 */
namespace EVTARA.FIT.FiberChek.UI.Jobs
{
	using EVTARA.FIT.Applications;
	using EVTARA.FIT.DotNetCommons.WPFUtils;
	using EVTARA.FIT.FiberChek.Application.Jobs;
	using EVTARA.FIT.FiberChek.Application.Workflow;
	
	using Microsoft.Practices.Unity;
	
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
	
	using Syncfusion.Windows.Controls.Grid;
	using IJobWorkflow = EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow;

	public partial class TestGridNavigatorWindow : CustomWindow
	{
		/// <summary>
		/// Last known owner position; parent_LocationChanged subtracts it from the new position to
		/// get how far the owner moved.
		/// </summary>
		double _parentTop;
		double _parentLeft;
		/// <summary>
		/// Set on the first grid LayoutRefreshed; Loaded checks it, so OnGridLayoutComplete runs
		/// when whichever of the two events comes second fires.
		/// </summary>
		bool _gridLayoutRefreshed;
		/// <summary>
		/// Makes sure only one grid update is queued for a burst of CurrentColumn/CurrentRow
		/// changes, until OnFiberMapPositionChanged clears it.
		/// </summary>
		bool _pendingPositionChange;
		bool _appIsActive = true;
		ShellWindow _parent;
		IJobWorkflow _workflow;
		IMessageBoxService _msgBoxSvc;
		INotificationService _noteSvc;
		BusyItem _gridControlBusyItem;
		/// <summary>
		/// Non-empty cells in row-major order, used for Left/Right. For a full 2x2 grid this is
		/// (0,0),(1,0),(0,1),(1,1).
		/// </summary>
		IList<CellPosition> _leftToRightNavList;
		/// <summary>
		/// Non-empty cells in column-major order, used for Up/Down. For a full 2x2 grid this is
		/// (0,0),(0,1),(1,0),(1,1).
		/// </summary>
		IList<CellPosition> _topToBottomNavList;
		/// <summary>
		/// Both lists hold the same cells, so this count bounds the indexing into either list.
		/// </summary>
		int _navCellCount;
		Button closeBtn;
		PreviewClickButton minimizeBtn;

		public TestGridNavigatorWindow()
		{
            this.InitializeComponent();

		    _grid.CellItemTemplate = Resources["CellItemTemplate"] as DataTemplate;
            _grid.CellEditTemplate = Resources["CellItemTemplate"] as DataTemplate;

		    _grid.PropertyChanged += this.grid_PropertyChanged;
			DataContextChanged += this_DataContextChanged;

			_leftToRightNavList = new List<CellPosition>();
			_topToBottomNavList = new List<CellPosition>();

            //FT
            FTreeProps.SetIsRootNode(this, true);
            FTreeProps.SetNodeName(this, "GridTestNavWindow");

            _grid.CellClickNavigated += grid_CellClickNavigated;
        }

        void grid_CellClickNavigated(object sender, CellPosition e)
        {
            App.UserActionsLogger.Info("Clicked GridTestNavWindow.Cell_{0},{1}", e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// Unity uses this constructor. It chains to the parameterless one, so the grid templates
        /// and lists exist before any handlers are attached.
        /// </summary>
        [InjectionConstructor]
        public TestGridNavigatorWindow(ShellWindow owner,
			IJobWorkflow workflow,
			INotificationService noteSvc,
			IMessageBoxService msgBoxSvc) : this()
		{
			_parent = owner;
			_parentTop = owner.Top;
			_parentLeft = owner.Left;
			_parent.LocationChanged += this.parent_LocationChanged;

			_workflow = workflow;
			_workflow.PropertyChanged += this.workflow_PropertyChanged;
			_workflow.StartedOver += this.workflow_StartedOver;

			System.Windows.Application.Current.Activated += this.app_Activated;
			System.Windows.Application.Current.Deactivated += this.app_Deactivated;

			Loaded += this.this_Loaded;

			// Starts off-screen; OnLayoutComplete moves it into place once the grid has been laid
			// out.
			Left = -5000.0;
			Top = -5000.0;
			Owner = owner;
			WindowStartupLocation = WindowStartupLocation.Manual;

			_grid.LayoutRefreshed += this.grid_LayoutRefreshed;
			_grid.CellNavigating += this.grid_CellNavigating;
			_grid.QueryNextCellPosition += this.grid_QueryNextCellPosition;

			_noteSvc = noteSvc;
			_msgBoxSvc = msgBoxSvc;

			App.Instance.PropertyChanged += this.appStatus_PropertyChanged;
		}

		void appStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsBusy")
			{
				// Blocks all input to the window while the application reports it is busy.
				_inputBlocker.BlockAllUserInput = App.Instance.IsBusy;
			}
		}

		[InjectionMethod]
		public void ShowMe()
		{
			// Queued on the dispatcher instead of being called directly during injection.
			Dispatcher.BeginInvoke(new Action(() => Show()));
		}
		
		[AutoResolverDependency]
		public ITestGridNavigator Model
		{
			// Model is the DataContext, so setting it runs this_DataContextChanged.
			get { return (ITestGridNavigator) GetValue(DataContextProperty); }
			set { SetValue(DataContextProperty, value); }
		}

		void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldModel = e.OldValue as ITestGridNavigator;
			if (oldModel != null)
			{
				oldModel.PropertyChanged -= this.navigator_PropertyChanged;
			}

			var model = e.NewValue as ITestGridNavigator;
			if (model != null)
			{
				model.PropertyChanged += this.navigator_PropertyChanged;
				// Dismissed in OnLayoutComplete once the grid has been laid out and the window
				// placed.
				_gridControlBusyItem = this._noteSvc.PostBusyItem("JobWorkflowWindow.LayoutGridControl");

				_grid.ColumnHeaderData = model.Definition.ColumnLabels;
				_grid.RowHeaderData = model.Definition.RowLabels;
				_grid.CellData = model.Cells;

				// Cleared before rebuilding so that cells of a previous model don't remain.
				_leftToRightNavList.Clear();
				_topToBottomNavList.Clear();

				var cols = model.Definition.ColumnCount;
				var rows = model.Definition.RowCount;
				for (var row = 0; row < rows; row++)
				{
					for (var col = 0; col < cols; col++)
					{
						if (!model.Cells[col, row].IsEmpty)
						{
							_leftToRightNavList.Add(new CellPosition(col, row));
						}
					}
				}
				for (var col = 0; col < cols; col++)
				{
					for (var row = 0; row < rows; row++)
					{
						if (!model.Cells[col, row].IsEmpty)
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

		void navigator_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			string propName = e.PropertyName;
			if (propName == "CurrentColumn" ||
				propName == "CurrentRow")
			{
				if (!_pendingPositionChange)
				{
					_pendingPositionChange = true;
					// Deferred so that a column change and a row change arriving together lead to
					// a single SetCurrentCellPosition with both values.
					Dispatcher.BeginInvoke((Action)this.OnFiberMapPositionChanged);
				}
			}
		}

		void grid_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if ((e.PropertyName == "CurrentCellPosition") && (Model != null))
			{
				// Grid-to-model direction. The model's resulting property change comes back
				// through navigator_PropertyChanged and sets the grid to the same cell.
				Model.SetCurrentPosition(_grid.CurrentCellPosition.ColumnIndex, _grid.CurrentCellPosition.RowIndex);
			}
		}

		void OnFiberMapPositionChanged()
		{
			// Cleared first so that changes arriving after this point queue a new update.
			_pendingPositionChange = false;
			if (Model == null)
			{
				return;
			}

			_grid.SetCurrentCellPosition(Model.CurrentColumn, Model.CurrentRow);
		}

		void grid_CellNavigating(object sender, NavigatingEventArgs e)
		{
			var col = e.NewCellPosition.ColumnIndex;
			var row = e.NewCellPosition.RowIndex;
			// Positions beyond the model's column or row count are allowed; only an empty cell
			// inside the grid cancels the move.
			var inGrid = (col < Model.Definition.ColumnCount) && (row < Model.Definition.RowCount);
			if (inGrid && Model.Cells[col, row].IsEmpty)
			{
				e.Cancel = true;
			}
		}

		void grid_QueryNextCellPosition(object sender, QueryNavigateEventArgs e)
		{
			CellPosition next;
			// On false the event stays unhandled, so the grid uses its own default navigation.
			if (NextCellPosition(e.CurrentCellPosition, e.Direction, out next))
			{
				e.NextCellPosition = next;
				e.Handled = true;
			}
		}

		bool NextCellPosition(CellPosition start, CellNavigationDirection direction, out CellPosition next)
		{
			next = CellPosition.None;
			if (direction == CellNavigationDirection.None)
			{
				return false;
			}
			// With zero or one navigable cell there is nowhere else to go.
			if (_navCellCount < 2)
			{
				return false;
			}

			var listIndex = -1;
			if ((direction == CellNavigationDirection.Left) || (direction == CellNavigationDirection.Right))
			{
				listIndex = _leftToRightNavList.IndexOf(start);
			}
			else
			{
				listIndex = _topToBottomNavList.IndexOf(start);
			}
			// The start cell isn't in the list (for example an empty cell), so the grid's default
			// is used.
			if (listIndex < 0)
			{
				return false;
			}

			// Steps one list slot at a time with wrap-around and stops after a full cycle back to
			// the start. Example: with 4 cells at index 0 moving Left, -1 + 4 = 3, the last cell.
			var nextListIndex = listIndex;
			do
			{
				if ((direction == CellNavigationDirection.Left) || (direction == CellNavigationDirection.Up))
				{
					--nextListIndex;
					if (nextListIndex < 0)
					{
						nextListIndex += _navCellCount;
					}
				}
				else
				{
					++nextListIndex;
					if (nextListIndex >= _navCellCount)
					{
						nextListIndex = 0;
					}
				}

				if ((direction == CellNavigationDirection.Left) || (direction == CellNavigationDirection.Right))
				{
					next = _leftToRightNavList[nextListIndex];
				}
				else
				{
					next = _topToBottomNavList[nextListIndex];
				}

				// The lists are built once per model, so each candidate is checked against the
				// current cell state and empty ones are skipped.
				if (!Model.Cells[next.ColumnIndex, next.RowIndex].IsEmpty)
				{
					return true;
				}
			} while (nextListIndex != listIndex);

			// Reached only when every other listed cell is now empty.
			return false;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The close button is collapsed, so this window can't be closed from its title bar;
			// Close comes from workflow_StartedOver.
			closeBtn = this.FindName<Button>("PART_CloseButton");
			if (closeBtn != null)
			{
				closeBtn.Visibility = Visibility.Collapsed;
			}

			minimizeBtn = this.FindName<PreviewClickButton>("PART_minimize");
			if (minimizeBtn != null)
			{
				minimizeBtn.PreviewClick += this.minimizeBtn_PreviewClick;
			}

			// Applies the current home state now that the template buttons exist; earlier
			// notifications found them null.
			workflow_PropertyChanged(null, new PropertyChangedEventArgs("IsInHomeState"));
		}

		void minimizeBtn_PreviewClick(object sender, RoutedEventArgs e)
		{
			// Puts the window in the taskbar while minimized so it can be restored; OnStateChanged
			// removes it once it is no longer minimized.
			ShowInTaskbar = true;
		}

		protected override void OnStateChanged(EventArgs e)
		{
			base.OnStateChanged(e);

			if (WindowState != WindowState.Minimized)
			{
				ShowInTaskbar = false;
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			if (_parent != null)
			{
				_parent.LocationChanged -= this.parent_LocationChanged;
			}

            if (_workflow != null)
            {
                _workflow.PropertyChanged -= this.workflow_PropertyChanged;
                _workflow.StartedOver -= this.workflow_StartedOver;
            }

            App.Instance.PropertyChanged -= this.appStatus_PropertyChanged;

			System.Windows.Application.Current.Activated -= this.app_Activated;
			System.Windows.Application.Current.Deactivated -= this.app_Deactivated;

            // Clearing Model detaches navigator_PropertyChanged through this_DataContextChanged.
            Model = null;
		}

		void grid_LayoutRefreshed(object sender, EventArgs e)
		{
			_gridLayoutRefreshed = true;
			// Unsubscribed so that sizing and placement happen only after the first refresh.
			_grid.LayoutRefreshed -= this.grid_LayoutRefreshed;

			if (this.IsLoaded)
			{
				OnGridLayoutComplete();
			}
		}

		void OnGridLayoutComplete()
		{
			// Switching to Manual and back to WidthAndHeight makes WPF measure the window again
			// against the grid's new content size.
			SizeToContent = SizeToContent.Manual;
			SizeToContent = SizeToContent.WidthAndHeight;

			Dispatcher.BeginInvoke(new Action(this.OnLayoutComplete), DispatcherPriority.Background);
		}

		void this_Loaded(object sender, EventArgs e)
		{
            // Focus is queued at Background priority so it runs after loading work has finished.
            this.Dispatcher.BeginInvoke(new Action(() => { _grid.SFGridControl.Focus();}), DispatcherPriority.Background);

			if (_gridLayoutRefreshed)
			{
				OnGridLayoutComplete();
			}
		}

		void OnLayoutComplete()
		{
			// Fixes the fitted size so that later content changes don't resize the window, and
			// lifts the size limits.
			SizeToContent = SizeToContent.Manual;
			MaxWidth = Int32.MaxValue;
			MaxHeight = Int32.MaxValue;
			// Places the window using the owner's Left edge; a negative Left is clamped to 0.
			this.SetRight(_parent.Left);
			if (Left < 0.0)
			{
				Left = 0.0;
			}
			// Example: owner Top 100 and height 800, window height 400 gives 100+400-200=300. A
			// 1000-high window gives 0, which Max raises to 100, so the window never sits above
			// the owner's top.
			var newTop = _parent.Top + (_parent.ActualHeight/2.0) - (ActualHeight/2.0);
			Top = Math.Max(newTop, _parent.Top);

			_noteSvc.TryDismissItem(ref _gridControlBusyItem);

            // Applies the model's position again now that the grid has its final layout.
            Dispatcher.BeginInvoke(new Action(this.OnFiberMapPositionChanged), DispatcherPriority.Background);
		}

		void parent_LocationChanged(object sender, EventArgs e)
		{
			// Example: owner moves from Left 200 to 250, so dx = 50 and this window also shifts 50
			// to the right.
			var dx = _parent.Left - _parentLeft;
			var dy = _parent.Top - _parentTop;

			Left += dx;
			Top += dy;
			_parentLeft = _parent.Left;
			_parentTop = _parent.Top;

			var parentWinMaxed = false;
			if (_parent != null)
			{
				parentWinMaxed = CustomWindowHelper.GetIsMaximized(_parent);
			}
			else
			{
				parentWinMaxed = _parent.WindowState == WindowState.Maximized;
			}
			// While the owner is maximized, this window is pinned to the left screen edge.
			if (parentWinMaxed)
			{
				Left = 0.0;
			}
		}

		void workflow_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Workflow events may come from other threads; Dispatcher.Invoke runs this handler
			// again synchronously on the UI thread.
			if (!this.CheckAccess())
			{
				this.Dispatcher.Invoke(new Action<object, PropertyChangedEventArgs>(this.workflow_PropertyChanged), sender, e);
				return;
			}

			if (e.PropertyName == "IsActive")
			{
				// Shown only while the workflow is active and _appIsActive is true; otherwise it
				// is hidden.
				if (_workflow.IsActive && _appIsActive)
				{
					Show();
				}
				else
				{
					Hide();
				}
			}
			if (e.PropertyName == "IsInHomeState")
			{
				if (!_workflow.IsInHomeState)
				{
					if (closeBtn != null)
                    {
						closeBtn.Hide();
                    }
					if (minimizeBtn != null)
					{
						minimizeBtn.Show();
						// Leaves a 6-unit right margin for the minimize button.
						minimizeBtn.Margin = new Thickness(0.0, 0.0, 6.0, 0.0);
					}
				}
			}

			if (e.PropertyName == "IsStarted")
			{
				if (_workflow.IsStarted &&
					(_workflow.JobInfo != null))
				{
					// hide guid job names
					if (!_workflow.JobInfo.HasGeneratedName)
					{
						Title = _workflow.JobInfo.Name;
					}
				}
			}
		}

		void workflow_StartedOver(object sender, EventArgs e)
		{
			// Closing runs OnClosed, which detaches every handler the injection constructor
			// attached.
			Close();
		}

		void app_Deactivated(object sender, EventArgs e)
		{
		}

		void app_Activated(object sender, EventArgs e)
		{
		}
	}
}
