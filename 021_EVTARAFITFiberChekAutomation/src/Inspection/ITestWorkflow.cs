using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// Testing one fiber at a time: go live, freeze, test, save the image or the report. Each
	/// action has a matching CanX property to check first.
	/// </summary>
	public interface ITestWorkflow : INotifyPropertyChanged
	{
		[ObservableProperty]
		bool IsActive { get; }
		[ObservableProperty]
		TestWorkflowState State { get; }

		void TestFiber();
		void FreezeImage();
		void SaveImage( string filePath );
		void SaveReport( string filePath, string comments );
		void GoLive();

		/// <summary>
		/// Waits until a test can be started; false when the time ran out.
		/// </summary>
		bool WaitForTestReady( int timeoutMS );

		[ObservableProperty]
		bool CanTestFiber { get; }
		[ObservableProperty]
		bool CanFreezeImage { get; }
		[ObservableProperty]
		bool CanSaveImage { get; }
		[ObservableProperty]
		bool CanSaveReport { get; }
		[ObservableProperty]
		bool CanGoLive { get; }

		/// <summary>
		/// The result of the last inspection, or null.
		/// </summary>
		IInspectionResult LastInspectionResult { get; }

		event EventHandler InspectionStarted;
		event EventHandler InspectionImageCaptureCompleted;
		event EventHandler InspectionCompleted;
		event EventHandler<ErrorEventArgs> InspectionError;
		event EventHandler ReportStarted;
		event EventHandler<ReportCompletedEventArgs> ReportCompleted;
		event EventHandler ImageCaptured;
	}
}
