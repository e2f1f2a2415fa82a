/*
 * Shows the two kinds of report save dialog and copies the user's comments back to the caller only
 * when the user confirms. SaveAlmeTraReport runs a standalone WPF window, while SaveFile sets up a
 * Windows Forms SaveFileDialog, wraps it in BTSaveDialog together with the comment panel, and owns
 * it to the active WPF window. The reporting settings are used only the first time a save runs
 * without an initial directory. A persisted storage flag records that this first time has passed.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.BT;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.Native;

namespace EVTARA.FIT.FiberChek.UI.BT {

	/// <summary>
	/// Shows the report save dialogs: a standalone window for AlmeTra reports, or the standard
	/// file dialog with the comment, job and location panel added.
	/// </summary>
	public class BTDialogServiceImpl : IBTDialogService {

		/// <summary>
		/// Supplies the report folder that SaveFile creates and proposes on the first save that has
		/// no initial directory.
		/// </summary>
		private EVTARA.FIT.FiberChek.NEW.Settings.IReporting _reportingSettings;
		public BTDialogServiceImpl(
				EVTARA.FIT.FiberChek.NEW.Settings.IReporting reportingSettings) {
			_reportingSettings = reportingSettings;
		}

		public bool SaveAlmeTraReport(
				string fileName, ref string testComments, UserInfo userInfo) {
			BTSaveAlmeTraDialog dialog = new BTSaveAlmeTraDialog();
			dialog.FileName = fileName;
			dialog.UserInfo = userInfo;
			dialog.Comments = testComments;
			// ShowDialog returns a nullable bool, and only an explicit true counts as a save;
			// false or null leaves testComments untouched.
			bool? result = dialog.ShowDialog();
			if (result == true) {
				testComments = dialog.Comments;
				return true;
			}
			return false;
		}

		public string SaveFile(FileDialogParams @params, ref string testComments,
				UserInfo userInfo) {
			System.Windows.Forms.SaveFileDialog saveFile =
				new System.Windows.Forms.SaveFileDialog();
			saveFile.Filter = @params.Filter;
			saveFile.FilterIndex = @params.FilterIndex;
			if (@params.InitialDirectory != null) {
				saveFile.InitialDirectory = @params.InitialDirectory;
			}
			else {
				// The report folder is proposed only once: after the flag is stored, later calls
				// with no InitialDirectory leave the dialog's own default. If creating the folder
				// or saving the flag throws, the flag stays unset, so the next call tries again,
				// and this call opens the dialog without an initial directory.
				try {
					bool found = SimpleStorage.Default.ContainsKey("FirstTimeSaveFile");
					if (!found) {
						System.IO.Directory.CreateDirectory(this._reportingSettings.Folder);
						saveFile.InitialDirectory = this._reportingSettings.Folder;
						SimpleStorage.Default["FirstTimeSaveFile"] = true;
						SimpleStorage.Default.Save();
					}
				}
				catch {
					//Fcpro_ 5386 no need to crash if we cannot get True folder on R5600 saving file
				}				
			}
			if (@params.InitialFileName != null) {
				saveFile.FileName = @params.InitialFileName;
			}
			BTSaveDialog saveDialog = new BTSaveDialog(saveFile);
			saveDialog.UserInfo = userInfo;
			saveDialog.Comments = testComments;
			// The owner stays IntPtr.Zero when the current application is not an App or has no
			// active window, so the dialog then opens without an owner.
			IntPtr hwnd = IntPtr.Zero;
			App app = System.Windows.Application.Current as App;
			if (app != null && app.ActiveWindow != null) {
				WindowInteropHelper helper = new WindowInteropHelper(app.ActiveWindow);
				hwnd = helper.Handle;
			}
			DialogResult result = saveDialog.ShowDialog(hwnd);
			// Only OK returns the chosen path and updates the comments; any other result returns
			// null and leaves testComments as passed in.
			if (result == System.Windows.Forms.DialogResult.OK) {
				testComments = saveDialog.Comments;
				return saveFile.FileName;
			}
			return null;
		}

	}

}
