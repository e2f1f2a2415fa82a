using System.Linq;
using System.Windows;
using EVTARA.FIT.Applications;
using Microsoft.Win32;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// Shows the Windows file and folder dialogs for the program's view models (IFileDialogService).
	/// </summary>
	public class FileDialogServiceImpl : IFileDialogService
	{
		public string GetOpenFilePath()
		{
			return GetOpenFilePath(null);
		}

		public string GetOpenFilePath(FileDialogParams @params)
		{
			var paths = ShowOpenDialog(@params, false);
			return paths == null ? null : paths.FirstOrDefault();
		}

		public string[] GetOpenFilePaths()
		{
			return GetOpenFilePaths(null);
		}

		public string[] GetOpenFilePaths(FileDialogParams @params)
		{
			return ShowOpenDialog(@params, true);
		}

		public string GetSaveFilePath()
		{
			return GetSaveFilePath(null);
		}

		public string GetSaveFilePath(FileDialogParams @params)
		{
			var dlg = new SaveFileDialog();
			Apply(dlg, @params);
			return dlg.ShowDialog(ActiveWindow) == true ? dlg.FileName : null;
		}

		public string ChooseFolder()
		{
			using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
			{
				return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dlg.SelectedPath : null;
			}
		}

		private static string[] ShowOpenDialog(FileDialogParams @params, bool multiselect)
		{
			var dlg = new OpenFileDialog() { Multiselect = multiselect };
			Apply(dlg, @params);
			return dlg.ShowDialog(ActiveWindow) == true ? dlg.FileNames : null;
		}

		private static void Apply(FileDialog dlg, FileDialogParams @params)
		{
			if (@params == null)
			{
				return;
			}
			if (@params.Filter != null)
			{
				dlg.Filter = @params.Filter;
				dlg.FilterIndex = @params.FilterIndex;
			}
			dlg.InitialDirectory = @params.InitialDirectory;
			dlg.FileName = @params.InitialFileName;
		}

		private static Window ActiveWindow
		{
			get
			{
				var app = System.Windows.Application.Current as App;
				return app != null && app.ActiveWindow != null ? app.ActiveWindow : System.Windows.Application.Current.MainWindow;
			}
		}
	}
}
