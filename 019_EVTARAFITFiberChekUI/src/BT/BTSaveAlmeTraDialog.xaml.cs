using System.Windows;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.UI.BT {
	public partial class BTSaveAlmeTraDialog : Window {

		#region Ctor & Init

		/// <summary>
		/// Standalone report window that always shows the file name field, because its content is
		/// in AlmeTra mode.
		/// </summary>
		public BTSaveAlmeTraDialog() {
			InitializeComponent();
		}

		#endregion


		#region Public Properties

		/// <summary>
		/// This is the text of the dialog's file name box. It is read back only if the caller asks
		/// for it.
		/// </summary>
		public string FileName {
			get { return dialogContent.FileName; }
			set { dialogContent.FileName = value; }
		}

		public UserInfo UserInfo {
			get { return dialogContent.UserInfo; }
			set { dialogContent.UserInfo = value; }
		}

		public string Comments {
			get { return dialogContent.Comments; }
			set { dialogContent.Comments = value; }
		}

		#endregion

	}

}
