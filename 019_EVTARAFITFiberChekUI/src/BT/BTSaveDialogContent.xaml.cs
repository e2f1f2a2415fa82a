/*
 * Provides the comment, job and location panel that is shared by the hosted save dialog and the
 * standalone report window. When a parent dialog is set, OK, Cancel and the column width are
 * routed through it. Without a parent, the buttons close the enclosing WPF window. Once loaded, a
 * window hook answers WM_GETDLGCODE, and Return is swallowed, so keystrokes stay in the panel's
 * fields.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Native;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.UI.BT {
	public partial class BTSaveDialogContent : UserControl {

		#region Ctor & Init

		public BTSaveDialogContent() {
			InitializeComponent();
			Loaded += new RoutedEventHandler(this_Loaded);
		}

		void this_Loaded(object sender, RoutedEventArgs e) {
			HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
			if (source != null) {
				// The hook needs the HwndSource, which exists only after the control is in a
				// window, so it is added on Loaded and not in the constructor.
				source.AddHook(new HwndSourceHook(MyHwndSourceHook));
			}
		}

		const uint DLGC_WANTARROWS = 0x00000001; // Control wants arrow keys
		const uint DLGC_WANTTAB = 0x00000002; // Control wants tab keys
		const uint DLGC_WANTALLKEYS = 0x00000004; // Control wants all keys
		const uint DLGC_HASSETSEL = 0x00000008; // Understands EM_SETSEL message
		const uint DLGC_WANTCHARS = 0x00000080; // Control wants WM_CHAR messages
		const uint WM_GETDLGCODE = 0x87;
		
		/// <summary>
		/// Answering WM_GETDLGCODE with DLGC_WANTALLKEYS makes the surrounding dialog send every
		/// key, including Tab and arrows, to the hosted WPF content. All other messages fall
		/// through unhandled with a zero result.
		/// </summary>
		private IntPtr MyHwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
			ref bool handled) {
			if (msg == WM_GETDLGCODE) {
				handled = true;
				return new IntPtr(DLGC_WANTALLKEYS);
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// Return is marked handled before any child sees it, so pressing Enter in the panel does
		/// nothing; every other key goes on normally.
		/// </summary>
		protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e) {
			if (e.Key == System.Windows.Input.Key.Return) {
				e.Handled = true;
			}
			else {
				base.OnPreviewKeyDown(e);
			}
		}

		#endregion


		#region Public Properties

		/// <summary>
		/// The value must be non-null, because the setter subscribes to its PropertyChanged right
		/// away.
		/// </summary>
		internal CustomizableSaveFileDialog MyParent {
			get { return _parent; }
			set {
				_parent = value;
				_parent.PropertyChanged += parent_PropertyChanged;
			}
		}

		public string FileName {
			get { return fileNameTxtBx.Text; }
			set { fileNameTxtBx.Text = value; }
		}

		public UserInfo UserInfo {
			// The cast assumes the DataContext holds a UserInfo or null; any other type throws.
			get { return (UserInfo)this.DataContext; }
			set { DataContext = value; }
		}

		public string Comments {
			get { return notes.Text;  }
			set { notes.Text = value; }
		}

		/// <summary>
		/// Layout changes only when the value differs, so assigning the value already held,
		/// including the initial default, changes nothing. Standard hides the file name and gives
		/// the spare width to column1; AlmeTra shows it and gives the spare width to column0.
		/// </summary>
		public BTSaveDialogType DialogType {
			get { return _dialogType; }
			set {
				if (_dialogType != value) {
					_dialogType = value;
					switch (_dialogType) {
					case BTSaveDialogType.Standard: {
							fileNameLbl.Visibility = fileNameTxtBx.Visibility = Visibility.Collapsed;
							column0.Width = GridLength.Auto;
							column1.Width = new GridLength(1, GridUnitType.Star);
						}
						break;
					case BTSaveDialogType.AlmeTra: {
							fileNameLbl.Visibility = fileNameTxtBx.Visibility = Visibility.Visible;
							column0.Width = new GridLength(1, GridUnitType.Star);
							column1.Width = GridLength.Auto;
						}
						break;
					}
				}
			}
		}

		#endregion


		#region Private Methods

		private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Aligns column0 with the parent's file name edge in pixels. A width of 0 or less is
			// ignored and the current width is kept.
			if (e.PropertyName == "FileNameRightEdge" && _parent.FileNameRightEdge > 0) {
				column0.Width =
					new GridLength(_parent.FileNameRightEdge, GridUnitType.Pixel);
			}
		}

		private void okayBtn_Click(object sender, RoutedEventArgs e) {
			if (_parent != null) {
				_parent.DoOkayClick();
			}
			else {
				Window curApp = Window.GetWindow(this);
				if (curApp != null) {
					// Setting DialogResult throws InvalidOperationException when the window was
					// not opened with ShowDialog; the exception is ignored and the window is
					// closed anyway.
					try {
						curApp.DialogResult = true;
					}
					catch (System.InvalidOperationException) {
						// ignore and hope for the best.
					}						
					curApp.Close();
				}
			}
		}

		private void cancelBtn_Click(object sender, RoutedEventArgs e) {
			if (_parent != null) {
				_parent.DoCancelClick();
			}
			else {
				Window curApp = Window.GetWindow(this);
				if (curApp != null) {
					try {
						curApp.DialogResult = false;
					}
					catch (System.InvalidOperationException) {
						// ignore and hope for the best.
					}						
					curApp.Close();
				}
			}
		}

		private void jobIDCmbBx_DataContextChanged(object sender,
				DependencyPropertyChangedEventArgs e) {
			// Only a UserInfo rebuilds the list, so a null or other value keeps the previous job
			// IDs. The items are read from this control's UserInfo property, not from e.NewValue.
			if (e.NewValue is UserInfo) {
				jobIDCmbBx.Items.Clear();
				foreach (string jobID in UserInfo.AvailableJobIDs) {
					jobIDCmbBx.Items.Add(jobID);
				}				
			}			
		}

		private void jobIDCmbBx_GotFocus(object sender, RoutedEventArgs e) {
			jobIDCmbBx.IsDropDownOpen = true;
		}

		private void locationCmbBx_GotFocus(object sender, RoutedEventArgs e) {
			ComboBox combo = sender as ComboBox;
			if (combo != null) {
				combo.IsDropDownOpen = true;
			}
		}
		#endregion


		#region Private Fields

		private CustomizableSaveFileDialog _parent;
		private BTSaveDialogType _dialogType;

		#endregion

	}

}
