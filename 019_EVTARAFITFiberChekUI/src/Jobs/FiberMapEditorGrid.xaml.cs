/*
 * Shows a two-dimensional object array in a DataGrid with rows and columns swapped: each source
 * column becomes one grid row and each source row becomes one grid column. Assigning DataSource
 * rebuilds both the row objects and the template columns, and every column's cells bind to one
 * index of a row's Data array. How a cell looks comes from the CellTemplate and
 * CellEditingTemplate properties, which each column reaches through a binding up to this control,
 * and IsReadOnly is pushed onto every column. Cell load and edit handlers move keyboard focus into
 * a cell's editor once editing begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Windows.Controls;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.UI.Jobs
{
    /// <summary>
    /// Interaction logic for FiberMapEditorGrid.xaml
    /// </summary>
    public partial class FiberMapEditorGrid
    {
        /// <summary>
        /// Template for each cell in display mode; every generated column binds to it through a
        /// RelativeSource ancestor binding, so setting it later restyles all cells without
        /// rebuilding the columns.
        /// </summary>
        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof (DataTemplate), typeof (FiberMapEditorGrid),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Same as CellTemplate, but used while a cell is being edited.
        /// </summary>
        public static readonly DependencyProperty CellEditingTemplateProperty =
            DependencyProperty.Register("CellEditingTemplate", typeof (DataTemplate), typeof (FiberMapEditorGrid),
                                        new FrameworkPropertyMetadata(null));


        /// <summary>
        /// Defaults to false; a change is copied onto each existing column by OnIsReadOnlyChanged,
        /// and columns built later take the current value when they are created.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof (bool), typeof (FiberMapEditorGrid),
                                        new FrameworkPropertyMetadata(false, OnIsReadOnlyChanged));

        public DataTemplate CellTemplate
        {
            get { return (DataTemplate) GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        public DataTemplate CellEditingTemplate
        {
            get { return (DataTemplate) GetValue(CellEditingTemplateProperty); }
            set { SetValue(CellEditingTemplateProperty, value); }
        }


        public bool IsReadOnly
        {
            get { return (bool) GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FiberMapEditorGrid) d).OnIsReadOnlyChanged(e);
        }

        /// <summary>
        /// Columns created afterwards read IsReadOnly themselves in OnDataSourceChanged, so only
        /// columns already present need updating here; the null check covers a change that arrives
        /// before the grid field is set.
        /// </summary>
        protected virtual void OnIsReadOnlyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_dataGrid != null)
            {
                foreach (var col in _dataGrid.Columns)
                {
                    col.IsReadOnly = IsReadOnly;
                }
            }
        }

        /// <summary>
        /// Column definition built once per grid column after %colIndex% is replaced with that
        /// column's number, so its cells show Data[n] of each row; Width * gives all columns an
        /// equal share of the spare width.
        /// </summary>
        private const string ColumnTemplateXaml =
            @"
				<tk:DataGridTemplateColumn xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
										   xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" 
										   xmlns:tk=""http://schemas.microsoft.com/wpf/2008/toolkit""
										   xmlns:local=""clr-namespace:EVTARA.FIT.FiberChek.UI.Jobs;assembly=FiberChekPRO"" 
										   Width=""*"">
					<tk:DataGridTemplateColumn.CellTemplate>
						<DataTemplate>
							<ContentControl>
								<ContentControl.Style>
									<Style TargetType=""ContentControl"">
										<Setter Property=""Content"" Value=""{Binding Path=Data[%colIndex%]}""/>
										<Setter Property=""ContentTemplate"" Value=""{Binding RelativeSource={RelativeSource AncestorType=local:FiberMapEditorGrid}, Path=CellTemplate}""/>
									</Style>
								</ContentControl.Style>
							</ContentControl>
						</DataTemplate>
					</tk:DataGridTemplateColumn.CellTemplate>
					<tk:DataGridTemplateColumn.CellEditingTemplate>
						<DataTemplate>
							<ContentControl>
								<ContentControl.Style>
									<Style TargetType=""ContentControl"">
										<Setter Property=""Content"" Value=""{Binding Path=Data[%colIndex%]}""/>
										<Setter Property=""ContentTemplate"" Value=""{Binding RelativeSource={RelativeSource AncestorType=local:FiberMapEditorGrid}, Path=CellEditingTemplate}""/>
									</Style>
								</ContentControl.Style>
							</ContentControl>
						</DataTemplate>
					</tk:DataGridTemplateColumn.CellEditingTemplate>
				</tk:DataGridTemplateColumn>				
";

        public FiberMapEditorGrid()
        {
            this.InitializeComponent();
        }

        private object[,] _dataSource;

        /// <summary>
        /// The setter compares references only: assigning the same array again, or changing its
        /// elements in place, does not rebuild the grid.
        /// </summary>
        public object[,] DataSource
        {
            get { return _dataSource; }
            set
            {
                if (_dataSource != value)
                {
                    _dataSource = value;
                    OnDataSourceChanged();
                }
            }
        }

        public DataGrid GridControl
        {
            get { return _dataGrid; }
        }

        /// <summary>
        /// One entry per source column; this list becomes the grid's ItemsSource.
        /// </summary>
        private List<DataRow> _dataRows;

        /// <summary>
        /// Example: a source of 3 rows by 2 columns (GetLength(0)=3, GetLength(1)=2) yields 2
        /// DataRow objects holding 3 values each, and 3 grid columns bound to Data[0], Data[1] and
        /// Data[2]. Columns are cleared first, so a null source leaves an empty grid bound to an
        /// empty list.
        /// </summary>
        private void OnDataSourceChanged()
        {
            _dataRows = new List<DataRow>();
            _dataGrid.Columns.Clear();

            if (_dataSource != null)
            {
                // Copy each source column into a new array that becomes one grid row.
                for (int col = 0; col < _dataSource.GetLength(1); ++col)
                {
                    object[] data = new object[_dataSource.GetLength(0)];
                    for (int row = 0; row < data.Length; ++row)
                    {
                        data[row] = _dataSource[row, col];
                    }

                    _dataRows.Add(new DataRow(data));
                }


                // One grid column per source row; the row number is the index that column's
                // bindings read from Data.
                for (int row = 0; row < _dataSource.GetLength(0); ++row)
                {
                    string strRow = row.ToString();
                    var column = MiscUtils.XamlToObject<DataGridTemplateColumn>(ColumnTemplateXaml.Replace("%colIndex%", strRow));
                    column.IsReadOnly = IsReadOnly;
                    _dataGrid.Columns.Add(column);
                }
            }

            _dataGrid.ItemsSource = _dataRows;
        }

        /// <summary>
        /// Watches IsEditing on each loaded cell so that editing can move focus into the editor;
        /// cell_Unloaded removes the same handler so it is not left attached to cells that leave
        /// the visual tree.
        /// </summary>
        private void cell_Loaded(object sender, RoutedEventArgs e)
        {
            var cell = sender as DataGridCell;

            if (cell != null)
            {
                cell.AddPropertyChanged(DataGridCell.IsEditingProperty, cell_IsEditingChanged);
            }
        }

        private void cell_Unloaded(object sender, RoutedEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null)
            {
                cell.RemovePropertyChanged(DataGridCell.IsEditingProperty, cell_IsEditingChanged);
            }
        }

        /// <summary>
        /// Reacts only when editing starts. The lookup is queued on the dispatcher because the
        /// editing template's controls may not exist yet at this point; it focuses the first text
        /// box found under the cell's first ContentControl, or the ContentControl itself when there
        /// is none.
        /// </summary>
        private void cell_IsEditingChanged(object sender, EventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null && cell.IsEditing)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                                                      {
                                                          var cc = cell.VisualChildren().OfType<System.Windows.Controls.ContentControl>().FirstOrDefault();
                                                          if (cc != null)
                                                          {
                                                              var tb = cc.VisualChildren().OfType<TextBoxBase>().FirstOrDefault();
                                                              if (tb != null)
                                                              {
                                                                  tb.Focus();
                                                              }
                                                              else
                                                              {
                                                                  cc.Focus();
                                                              }
                                                          }
                                                      }));
            }
        }

        /// <summary>
        /// Setting the header width to 0 and then, on a later dispatcher turn, back to NaN
        /// (automatic width) makes the grid measure the row header width again.
        /// </summary>
        private void rowHeader_LostFocus(object sender, RoutedEventArgs e)
        {
            _dataGrid.RowHeaderWidth = 0;
            Dispatcher.BeginInvoke(new Action(() => { _dataGrid.RowHeaderWidth = Double.NaN; }));
        }

        /// <summary>
        /// Row item for the grid: Data holds the values of one source column in source-row order,
        /// and Label raises PropertyChanged only when its value actually changes.
        /// </summary>
        private class DataRow : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public DataRow(object[] data)
            {
                Data = data;
            }

            public object[] Data { get; private set; }

            private string _label;

            public string Label
            {
                get { return _label; }
                set
                {
                    if (_label != value)
                    {
                        _label = value;
                        NotifyPropertyChanged("Label");
                    }
                }
            }
        }
    }
}
