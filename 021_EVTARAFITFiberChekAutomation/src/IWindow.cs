using System;
using System.ComponentModel;
using System.Windows;
using EVTARA.FIT.FiberChek.Automation.Firmware;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Automation.Legacy;
using EVTARA.FIT.FiberChek.Automation.OPM;

namespace EVTARA.FIT.FiberChek.Automation
{
	/// <summary>
	/// This interface represents an instance of the FiberChekPro main window.
	/// </summary>
	public interface IWindow
	{
		/// <summary>
		/// Module accessors for this window.
		/// </summary>
		IInspectionModule GetInspectionModule();
		IOPMModule GetOPMModule();

		IFCProConfiguration GetConfig();
		/// <summary>
		/// GetConfig returns a copy to edit. Changes are applied when it is passed back here.
		/// </summary>
		void CommitConfig( IFCProConfiguration fcproConfig );

		IApplication Application { get; }

		void Close();
		bool IsClosed { get; }


		/// <summary>
		/// Occurs when the window is closed.
		/// </summary>
		event EventHandler Closed;

		/// <summary>
		/// An in-process WPF view. It may throw InvalidOperationException when only a window handle
		/// is available.
		/// </summary>
		FrameworkElement GetNewFiberView();


		/// <summary>
		/// [INTERNAL USE ONLY] Gets the hWnd to a FiberView control belonging to this instance.
		/// This method should not be used externally because it bypasses any .NET remoting constructs in place for automation.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		IntPtr GetNewFiberViewHandle();


		/// <summary>
		/// Window position and size in screen coordinates.
		/// </summary>
		int Width { get; set; }
		int Height { get; set; }
		int X { get; set; }
		int Y { get; set; }

		bool ShowInTaskbar { get; set; }
		bool IsHidden { get; }
		void Hide();
		void Unhide();

		void Minimize();
		void Maximize();
		void Restore();

		string Title { get; set; }

		void Activate();

		//not observable, but it doesn't change once it's been created.
		IFCProLegacyCOM GetLegacyInterface();

		TabView SelectedTab { get; }
		/// <summary>
		/// Returns whether the tab could be selected.
		/// </summary>
		bool SetSelectedTab( TabView tabView );
		event EventHandler SelectedTabChanged;

		bool IsTabVisible( TabView tabView );


		[Obsolete("Set IWindow.AutoSelectImportTab to false instead.")]
		bool LockInspectionTab { get; set; }

		/// <summary>
		/// Controls whether the window switches to the Import tab automatically.
		/// </summary>
		bool AutoSelectImportTab { get; set; }

		/// <summary>
		/// The entry point for firmware updates and system resets of connected microscopes.
		/// </summary>
		IFirmwareUpdateService FirmwareUpdateService { get; }
	}
}
