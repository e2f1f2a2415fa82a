using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Measurement;
using System.Windows.Data;
using Syncfusion.Windows.Controls.Grid;
using System.Windows.Media;
using System.ComponentModel;
using EVTARA.FIT.Logging;
using Color = System.Windows.Media.Color;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
	/// <summary>
	/// A view for image and data of a single connector
	/// </summary>
	public partial class ConnectorDocumentView : UserControl
	{
		public ConnectorDocumentView()
		{
			InitializeComponent();
			_zoomPanViewer.Visibility = Visibility.Collapsed;
			_connImageView.SetZoomPanViewer(_zoomPanViewer);
			_connImageView.PropertyChanged += connImageView_PropertyChanged;
			_grid._grid.CellClickNavigated += grid_CellClickNavigated;
		}

		private void connImageView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Index")
			{
				if (_connImageView.Index < 0)
				{
					// The zoom/pan viewer takes the place of the highlight box only while no fiber
					// is selected; it starts collapsed in the constructor.
					_zoomPanViewer.Visibility = Visibility.Visible;
					if (_currentDocument != null)
					{
						// A negative overview index means no fiber is selected; the same -1 is
						// pushed to the document so that the grid deactivates its current cell and
						// both pan buttons turn off.
						_currentDocument.CurrentIndex = -1;
					}
				}
				else
				{
					_zoomPanViewer.Visibility = Visibility.Collapsed;
				}
			}
		}

		void grid_CellClickNavigated(object sender, CellPosition e)
		{
			var node = FTreeProps.GetPeerNode(this);
			if (node != null)
			{
				App.UserActionsLogger.Info("Clicked {0}.Cell_{1},{2}", new object[] { node.Path, e.ColumnIndex, e.RowIndex });
			}
		}

		/// <summary>
		/// Gets or sets the currently displayed document
		/// </summary>
		public IConnectorDocumentModel CurrentDocument
		{
			get { return _currentDocument; }
			set
			{
				if (_currentDocument != value)
				{
					if (_currentDocument != null)
					{
						_currentDocument.PropertyChanged -= currentDocument_PropertyChanged;
					}

					_currentDocument = value;

					if (_currentDocument != null)
					{
						_currentDocument.PropertyChanged += currentDocument_PropertyChanged;
					}

					_imageView.CurrentEndfaceDocument = _currentDocument;

					// The old grid's document is cleared first so that it unhooks from the
					// previous document before it is thrown away.
					_grid.CurrentDocument = null;
					_hasConnImage = false;

					if (_currentDocument != null)
					{
						// A new grid instance is built for every non-null document instead of
						// reusing the old one. The click handler moves from the old grid to the
						// new one so that clicks are still logged, and the old grid is detached
						// from the container first.
						_gridContainer.Child = null;
						_grid._grid.CellClickNavigated -= grid_CellClickNavigated;
						_grid = new RibbonConnectorGrid();
						_grid._grid.CellClickNavigated += grid_CellClickNavigated;
						_grid.CurrentDocument = _currentDocument;
						_gridContainer.Child = _grid;

						var connImage = _currentDocument.ConnectorTest.ConnectorImage;
						_connImageView.SetCurrentImage(connImage);
						if (connImage != null)
						{
							_stitchedImage.Source = FCProImageViewBase.ToBitmapSource(connImage.Image);

							var id = _currentDocument.ConnectorTest.ConnectorDefinition.Metadata.UID;
							// A user-dragged overview height is kept only while documents share
							// the same connector definition; a different definition starts again
							// at Auto.
							if (id != _connDefUID)
							{
								_connDefUID = id;
								_userConnImageHeight = null;
							}

							_collapseBtn.Visibility = Visibility.Visible;
							if (_collapseBtn.IsChecked == false)
							{
								ShowConnImage();
							}
							else
							{
								HideConnImage();
							}

							// This is set only after Show/Hide has run, and it is read by
							// UpdatePanButtons, which must therefore run after it.
							_hasConnImage = true;
						}
					}

					if (!_hasConnImage)
					{
						_stitchedImage.Source = null;
						_collapseBtn.Visibility = Visibility.Collapsed;
						HideConnImage();
					}

					UpdatePanButtons();

					// The DataContext is set last, after the grid and overview have been rebuilt
					// for the new document.
					DataContext = value;
				}
			}
		}

		void currentDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentIndex")
			{
				UpdatePanButtons();
			}
		}

		/// <summary>
		/// Update enabled status of the pan buttons
		/// </summary>
		private void UpdatePanButtons()
		{
			// Document property changes may be raised off the UI thread, so the work is re-queued
			// on the dispatcher before any control is touched.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(UpdatePanButtons));
				return;
			}

			if (_currentDocument != null && _currentDocument.ConnectorTest.FiberCount > 0)
			{
				int index = _currentDocument.CurrentIndex;
				int fibers = _currentDocument.ConnectorTest.FiberCount;

				_panLeftBtn.IsEnabled = (index > 0);
				// Right stays disabled while no fiber is selected (index -1), whereas left is
				// enabled from index 1 up. With 12 fibers, right is enabled for indices 0 through
				// 10.
				_panRightBtn.IsEnabled = ((index >= 0) && (index < (fibers - 1)));

				if (_hasConnImage)
				{
					_connImageView.Index = index;

					if (index >= 0)
					{
						// FiberStates is indexed by CurrentIndex, which here is known to be 0 or
						// more; it is assumed to have FiberCount entries.
						if (_currentDocument.ConnectorTest.FiberStates[index] == RibbonConnectorCellState.Fail)
						{
							_connImageView.BoxColor = (Brush)FindResource("FAILColor");
						}
						else
						{
							_connImageView.BoxColor = new SolidColorBrush(Color.FromRgb(0, 255, 0));
						}
					}
				}
			}
			else
			{
				_panLeftBtn.IsEnabled = false;
				_panRightBtn.IsEnabled = false;
			}
		}

		/// <summary>
		/// Event handler for the "Pan Left" button's "Click" event.
		/// </summary>
		private void panLeftBtn_Click(object sender, RoutedEventArgs e)
		{
			if (_currentDocument != null && _currentDocument.ConnectorTest.FiberCount > 0)
			{
				// This steps left past fibers that are not viewable. If none is found before index
				// 0, the selection stays unchanged.
				int index = _currentDocument.CurrentIndex - 1;
				while (index >= 0 && !_currentDocument.ConnectorTest.FiberStates[index].IsViewable())
				{
					--index;
				}
				if (index >= 0)
				{
					_currentDocument.CurrentIndex = index;
				}
			}
		}

		/// <summary>
		/// Event handler for the "Pan Right" button's "Click" event.
		/// </summary>
		private void panRightBtn_Click(object sender, RoutedEventArgs e)
		{
			if (_currentDocument != null && _currentDocument.ConnectorTest.FiberCount > 0)
			{
				// This mirrors pan-left: it skips non-viewable fibers up to FiberCount and does
				// nothing if none is found.
				int index = _currentDocument.CurrentIndex + 1;
				int size = _currentDocument.ConnectorTest.FiberCount;
				while (index < size && !_currentDocument.ConnectorTest.FiberStates[index].IsViewable())
				{
					++index;
				}
				if (index < size)
				{
					_currentDocument.CurrentIndex = index;
				}
			}
		}

		private double? _userConnImageHeight;										// Stores the user defined (i.e., dragged) connector image height
		private Guid _connDefUID;																// Stores the current connector definition's UID


		private void gridSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			// The height of the connector image row is the user defined connector image height
			_userConnImageHeight = _connImageRow.Height.Value;
		}

		private void collapseBtn_Checked(object sender, RoutedEventArgs e)
		{
			HideConnImage();
		}

		private void collapseBtn_Unchecked(object sender, RoutedEventArgs e)
		{
			ShowConnImage();
		}

		private IConnectorDocumentModel _currentDocument;						// Currently displayed document

		private bool _hasConnImage;																	// True if a connector image is available

		/// <summary>
		/// Show the collapsible connector image row.
		/// </summary>
		private void ShowConnImage()
		{
			_connImageView.Visibility = Visibility.Visible;
			_gridSplitter.Visibility = Visibility.Visible;

			if (_userConnImageHeight == null)
			{
				// If the user hasn't resized, start at Auto
				_connImageRow.Height = GridLength.Auto;
			}
			else
			{
				// otherwise restore the user defined height
				_connImageRow.Height = new GridLength(_userConnImageHeight.Value, GridUnitType.Pixel);
			}
		}

		/// <summary>
		/// Hide the collapsible connector image row.
		/// </summary>
		private void HideConnImage()
		{
			_connImageView.Visibility = Visibility.Collapsed;
			_gridSplitter.Visibility = Visibility.Collapsed;
			// The row is set back to Auto so that the collapsed content takes no fixed pixel
			// space.
			_connImageRow.Height = GridLength.Auto;
		}
	}

	/// <summary>
	/// Class that implements a grid showing ribbon connector results
	/// </summary>
	public partial class RibbonConnectorGrid : UserControl
	{
		public RibbonConnectorGrid()
		{
			InitializeComponent();
			_grid.HideHeaders = true;
			_grid.AutoFitCells = false;

			_grid.SFGridControl.Loaded += grid_Loaded;
			_grid.SFGridControl.Model.RowHeights.DefaultLineSize = 40;
			_grid.SFGridControl.Model.TableStyle.Background = null;
			_grid.SFGridControl.Model.TableStyle.Borders.All = new System.Windows.Media.Pen()
			{
				Brush = System.Windows.Media.Brushes.Gray,
				Thickness = 0.5
			};

			_grid.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
			_grid.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
			_grid.CellItemTemplate = Resources["CellItemTemplate"] as DataTemplate;
			_grid.CellEditTemplate = Resources["CellItemTemplate"] as DataTemplate;

			_grid.PropertyChanged += grid_PropertyChanged;
			_grid.LayoutRefreshed += grid_LayoutRefreshed;
			_grid.CellNavigating += grid_CellNavigating;
			_grid.SFGridControl.CurrentCellActivated += grid_CurrentCellActivated;
		}

		private void grid_Loaded(object sender, RoutedEventArgs e)
		{
			_grid.SFGridControl.Model.Sizer.AllowAutoCalculateSize = true;
			_grid.SFGridControl.Model.Sizer.ListenToSizeChanged = true;
			_grid.SFGridControl.Model.Options.ColumnSizer = Syncfusion.Windows.Controls.Grid.GridControlLengthUnitType.HeaderAndRecords;
		}

		private void grid_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentCellPosition")
			{
				if (_currentDocument != null)
				{
					int col = _grid.CurrentCellPosition.ColumnIndex;
					int row = _grid.CurrentCellPosition.RowIndex;
					// SetCurrentPosition runs on a pool thread. Its CurrentIndex change comes back
					// through OnCurrentIndexChanged, which marshals to the UI thread. The column
					// and row are captured here because the grid must not be read from that
					// thread; the document is captured so the position goes to this document, and
					// locked so that queued updates do not interleave.
					var document = _currentDocument;
					System.Threading.ThreadPool.QueueUserWorkItem(_ => { lock (document) document.SetCurrentPosition(col, row); });
				}
			}
		}

		void grid_LayoutRefreshed(object sender, EventArgs e)
		{
			if (_currentDocument != null && _currentDocument.CurrentIndex >= 0)
			{
				// The current cell is restored after the grid rebuilds its layout, but only when a
				// fiber is selected.
				_grid.SetCurrentCellPosition(_currentDocument.CurrentColumn, _currentDocument.CurrentRow);
			}
		}

		void grid_CellNavigating(object sender, NavigatingEventArgs e)
		{
			if (_cells != null)
			{
				// Do not allow navigation to cells that have no image
				if (!_cells[e.NewCellPosition.ColumnIndex, e.NewCellPosition.RowIndex].State.IsViewable())
				{
					e.Cancel = true;
				}

				// Do not allow navigation while loading new measurement data
				if (_currentDocument != null && _currentDocument.IsLoading)
				{
					e.Cancel = true;
				}
			}
		}

		private void grid_CurrentCellActivated(object sender, Syncfusion.Windows.ComponentModel.SyncfusionRoutedEventArgs args)
		{
			if (_currentDocument != null && _currentDocument.CurrentIndex == -1)
			{
				// Activating a cell while nothing is selected pushes the position to the document,
				// since no CurrentCellPosition change may be raised.
				grid_PropertyChanged(null, new PropertyChangedEventArgs("CurrentCellPosition"));
			}
		}

		/// <summary>
		/// Gets or sets the currently selected document
		/// </summary>
		public IConnectorDocumentModel CurrentDocument
		{
			get { return _currentDocument; }
			set
			{
				if (_currentDocument != value)
				{
					if (_currentDocument != null)
					{
						_currentDocument.PropertyChanged -= currentDocument_PropertyChanged;
					}

					_currentDocument = value;

					if (_currentDocument != null)
					{
						SetCellData(_currentDocument.Cells);
						_currentDocument.PropertyChanged += currentDocument_PropertyChanged;
						// Returning here skips the SetCellData(null) below, so that call runs only
						// when the new document is null.
						return;
					}

					SetCellData(null);
				}
			}
		}

		private IConnectorDocumentModel _currentDocument;						// Currently selected document
		private IRibbonConnectorCell[,] _cells;											// Currently displayed cells

		public void SetCellData(IRibbonConnectorCell[,] cells)
		{
			_cells = cells;
			// Assigning an empty array first forces the editor to see a change even when the same
			// array instance is set again.
			_grid.CellData = new IRibbonConnectorCell[0, 0];
			_grid.CellData = cells;
		}

		void currentDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentIndex")
			{
				OnCurrentIndexChanged();
			}
		}

		private static readonly ILogger Logger = LoggingService.GetLogger("UserActions");


		/// <summary>
		/// Event handler for the document's "CurrentIndexChanged" event.
		/// </summary>
		private void OnCurrentIndexChanged()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(OnCurrentIndexChanged));
				return;
			}

			int index = _currentDocument.CurrentIndex;
			if (index >= 0)
			{
				int columns = _currentDocument.ConnectorTest.ConnectorDefinition.ColumnCount;
				// The linear fiber index is row-major. With 8 columns, index 19 gives column 3 and
				// row 2. ColumnCount must not be zero.
				int col = index % columns;
				int row = index / columns;
				_grid.SetCurrentCellPosition(col, row);
			}
			else
			{
				_grid.SFGridControl.CurrentCell.Deactivate();
			}
		}

		private void Grid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Logger.Info("Grid_PreviewMouseLeftButtonUp");
		}
	}

	/// <summary>
	/// Class that implements a value converter from double to int
	/// </summary>
	public class ToIntConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter,
				System.Globalization.CultureInfo culture)
		{
			// The conversion uses invariant culture, and the value is rounded to the nearest
			// integer, with halves going to even.
			return System.Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
				System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
