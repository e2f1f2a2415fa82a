/*
 * Declares the version 1 events twice: as .NET events, each typed by a delegate at the end, and as
 * an IDispatch source interface for COM clients, with one method per event. The three lists hold
 * the same 14 events in the same order, with matching names and parameters, so adding or changing
 * an event means changing all three together.
 */
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Automation.Legacy
{
	/// <summary>
	/// The events of the version 1 automation interface, for .NET clients.
	/// </summary>
	public interface IFCProLegacyCOMEvents
	{
		event OnCameraButtonDelegate OnCameraButton;
		event OnFocusChangedDelegate OnFocusChanged;
		event OnTestStartedDelegate OnTestStarted;
		event OnTestCompleteDelegate OnTestComplete;
		event OnFreezeCameraDelegate OnFreezeCamera;
		event OnLiveCameraDelegate OnLiveCamera;
		event OnClosingDelegate OnClosing;
		event OnPowerReadingChangedDelegate OnPowerReadingChanged;
		event OnReportCompleteDelegate OnReportComplete;
		event OnReportStartingDelegate OnReportStarting;
		event OnFocusingDelegate OnFocusing;
		event OnImageAcquisitionCompleteDelegate OnImageAcquisitionComplete;
		event OnViewActivatedDelegate OnViewActivated;
		event OnFiberInsertedDelegate OnFiberInserted;
	}

	/// <summary>
	/// The same events as a COM source (dispatch) interface: one method per event.
	/// </summary>
	[ComVisible( true )]
	[InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
	public interface IFCProLegacyCOMEventsDisp
	{
		/// <summary>
		/// The states of both buttons arrive in a single call.
		/// </summary>
		void OnCameraButton( bool focusButtonPressed, bool captureButtonPressed );
		void OnFocusChanged( double focusMeterValue );
		void OnTestStarted();
		/// <summary>
		/// result is Legacy.TestResult (Pass or Fail), not the five-valued Inspection.TestResult.
		/// </summary>
		void OnTestComplete( TestResult result );
		void OnFreezeCamera();
		void OnLiveCamera();
		void OnClosing();
		void OnPowerReadingChanged();
		void OnReportComplete( string filePath );
		void OnReportStarting();
		/// <summary>
		/// status is Started when autofocus begins and one of the other AutoFocusStatus values for
		/// its outcome.
		/// </summary>
		void OnFocusing( AutoFocusStatus status );
		void OnImageAcquisitionComplete();
		void OnViewActivated();
		void OnFiberInserted();
	}

	/// <summary>
	/// Each delegate matches the dispatch method of the same event in parameters, so a handler can
	/// forward its arguments unchanged.
	/// </summary>
	public delegate void OnCameraButtonDelegate( bool focusButtonPressed, bool captureButtonPressed );
	public delegate void OnFocusChangedDelegate( double focusMeterValue );
	public delegate void OnTestStartedDelegate();
	public delegate void OnTestCompleteDelegate( TestResult result );
	public delegate void OnFreezeCameraDelegate();
	public delegate void OnLiveCameraDelegate();
	public delegate void OnClosingDelegate();
	public delegate void OnPowerReadingChangedDelegate();
	public delegate void OnReportCompleteDelegate( string filePath );
	public delegate void OnReportStartingDelegate();
	public delegate void OnFocusingDelegate( AutoFocusStatus status );
	public delegate void OnImageAcquisitionCompleteDelegate();
	public delegate void OnViewActivatedDelegate();
	public delegate void OnFiberInsertedDelegate();
}
