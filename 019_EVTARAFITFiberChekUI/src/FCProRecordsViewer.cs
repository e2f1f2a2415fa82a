using System.IO;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.FiberChek.Reports;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// Shows the records of an OPM readings file (.opm, FCProRecords CSV) in a table.
	/// </summary>
	public class FCProRecordsViewer : CustomWindow
	{
		private readonly DataGrid _grid;
		private string _filePath;

		public FCProRecordsViewer()
		{
			Width = 800;
			Height = 500;
			_grid = new DataGrid() { IsReadOnly = true, AutoGenerateColumns = true };
			Content = _grid;
		}

		/// <summary>The file whose records are shown.</summary>
		public string FilePath
		{
			get { return _filePath; }
			set
			{
				_filePath = value;
				Title = Path.GetFileName(value);
				_grid.ItemsSource = value == null ? null : FCProRecords.CSVToDataTable(File.ReadAllLines(value)).DefaultView;
			}
		}
	}
}
