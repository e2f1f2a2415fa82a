/*
 * Puts the WPF comment panel inside a customizable Windows Forms save dialog. Both constructors
 * host the panel in a docked ElementHost and give the panel a reference to this dialog. The native
 * OK and Cancel buttons are hidden, and the panel's own buttons call back into the dialog to
 * finish it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using EVTARA.FIT.DotNetCommons.Native;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.Logging;


namespace EVTARA.FIT.FiberChek.UI.BT {
	public class BTSaveDialog : CustomizableSaveFileDialog {

		#region Ctor & Init

		public BTSaveDialog() {
			InitializeComponent();
			// The panel subscribes to this dialog's PropertyChanged here and forwards its OK and
			// Cancel clicks to it, so this must run after InitializeComponent creates the panel.
			btSaveDialogContent.MyParent = this;
			this.HideOkayBtn = this.HideCancelBtn = true;
		}

		/// <summary>
		/// Wraps an already configured SaveFileDialog, so the filter, folder and file name set by
		/// the caller carry over.
		/// </summary>
		public BTSaveDialog(SaveFileDialog dialog) : base(dialog) {
			InitializeComponent();
			btSaveDialogContent.MyParent = this;
			this.HideOkayBtn = this.HideCancelBtn = true;
		}

		#endregion


		#region Public Properties

		public UserInfo UserInfo {
			get { return btSaveDialogContent.UserInfo; }
			set { btSaveDialogContent.UserInfo = value; }
		}

		public string Comments {
			get { return btSaveDialogContent.Comments; }
			set { btSaveDialogContent.Comments = value; }
		}

		#endregion


		#region Protected Methods

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion


		#region Private Fieds

		private System.ComponentModel.IContainer components;

		#endregion


		#region Private Methods

		/// <summary>
		/// The WPF panel is set as the host's Child and then added, with Dock Fill, between
		/// SuspendLayout and ResumeLayout, so it fills the dialog's extra area in a single layout
		/// pass.
		/// </summary>
		private void InitializeComponent() {
			this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
			this.btSaveDialogContent = new EVTARA.FIT.FiberChek.UI.BT.BTSaveDialogContent();
			this.SuspendLayout();
			// 
			// elementHost1
			// 
			this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementHost1.Location = new System.Drawing.Point(0, 0);
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Size = new System.Drawing.Size(150, 150);
			this.elementHost1.TabIndex = 0;
			this.elementHost1.Text = "elementHost1";
			this.elementHost1.Child = this.btSaveDialogContent;
			// 
			// BTSaveDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.elementHost1);
			this.Name = "BTSaveDialog";
			this.ResumeLayout(false);
		}

		System.Windows.Forms.Integration.ElementHost elementHost1;
		EVTARA.FIT.FiberChek.UI.BT.BTSaveDialogContent btSaveDialogContent;

		#endregion

	}

}
