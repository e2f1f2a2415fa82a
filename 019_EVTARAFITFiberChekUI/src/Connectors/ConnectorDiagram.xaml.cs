/*
 * Shows a connector definition as a grid of fixed-size cells, one per element of a two-dimensional
 * array indexed [column, row], and lets the user toggle each cell's populated state by clicking
 * it. SetCellData swaps in a new array and keeps the stored column and row counts in step with it.
 * The click handler uses those counts to range-check before indexing. Each toggle is written to
 * the user action log when the control has a peer node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.Connectors;

namespace EVTARA.FIT.FiberChek.UI.Connectors
{
    public partial class ConnectorDiagram : UserControl
    {
        #region Fields

        /// <summary>
        /// Indexed [column, row]; null until SetCellData is given an array, and any null element in
        /// it is ignored by clicks.
        /// </summary>
        IConnectorDefinitionCellEditModel[,] _cells;
        int _columns;
        int _rows;

        #endregion Fields

        #region Constructor

        public ConnectorDiagram()
        {
            InitializeComponent();

            // Fixed 60 by 35 cells with no headers, no auto-fit and hidden scroll bars, so the
            // grid keeps the same shape whatever the data.
            _grid.HideHeaders = true;
            _grid.AutoFitCells = false;
            _grid.SFGridControl.Model.RowHeights.DefaultLineSize = 60.0;
            _grid.SFGridControl.Model.ColumnWidths.DefaultLineSize = 35.0;

            _grid.SFGridControl.Model.TableStyle.Background = null;
            _grid.SFGridControl.Model.TableStyle.Borders.All = null;
            _grid.SFGridControl.Model.Options.CurrentCellBorder = Brushes.Transparent;

            _grid.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            _grid.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

            _grid.CellItemTemplate = this.Resources["CellItemTemplate"] as DataTemplate;
            // The edit template is the same as the display template, so a cell looks the same
            // while the grid treats it as being edited.
            _grid.CellEditTemplate = this.Resources["CellItemTemplate"] as DataTemplate;

            _grid.SFGridControl.CellClick += new Syncfusion.Windows.Controls.Grid.GridCellClickEventHandler(sfGrid_CellClick);
        }
        #endregion Constructor

        void sfGrid_CellClick(object sender, Syncfusion.Windows.Controls.Grid.GridCellClickEventArgs e)
        {
            // With a 3 by 2 array, a click at column 3 or row 2 fails this check and is dropped.
            if (_cells != null && e.ColumnIndex < _columns && e.RowIndex < _rows)
            {
                var cell = _cells[e.ColumnIndex, e.RowIndex];
                if (cell != null)
                {
                    cell.IsPopulated = !cell.IsPopulated;
                    var peerNode = FTreeProps.GetPeerNode(this);
                    if (peerNode!=null)
                        App.UserActionsLogger.Info("{0}.{1} {2}", peerNode.Path, cell.Name, cell.IsPopulated ? "Populated" : "Unpopulated");
                }
            }
        }

        #region Public Properties

        public static readonly DependencyProperty ErrorsProperty =
           DependencyProperty.Register("Errors", typeof(string), typeof(ConnectorDiagram), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Sets a message indicating what might be wrong with the diagram.
        /// </summary>
        public string Errors
        {
            get { return (string)GetValue(ErrorsProperty); }
            set { SetValue(ErrorsProperty, value); }
        }

        #region CellItems

        public void SetCellData(IConnectorDefinitionCellEditModel[,] cells)
        {
            _cells = cells;

            // A null array leaves both counts at zero, which makes every click fall outside the
            // range check.
            _columns = _cells != null ? _cells.GetLength(0) : 0;
            _rows = _cells != null ? _cells.GetLength(1) : 0;

            _grid.CellData = new IConnectorDefinitionCellEditModel[0, 0]; // clear the table first

            if (cells != null)
                _grid.CellData = cells;

            // This would be the place where an auto-fitting formula might occur.
            Content = null;
            // The grid is taken out of the control and put back in a later dispatcher pass, so it
            // is added to the visual tree again after the new data has been assigned.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    Content = _grid;
                }));
        }
        #endregion CellItems

        #endregion Public Properties
    }
}
