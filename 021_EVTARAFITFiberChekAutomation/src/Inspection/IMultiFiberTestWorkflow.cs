using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// Testing the fibers of a multi-fiber connector one index at a time, with one report for all.
	/// </summary>
	public interface IMultiFiberTestWorkflow : INotifyPropertyChanged
	{
		bool IsActive { get; }
		bool IsLive { get; }

		IMultiFiberTestConfiguration Configuration { get; }
		void SetConfiguration( IMultiFiberTestConfiguration configuration );

		void TestFiber();
		void GoToFiberIndex( int index );
		void ViewCurrentInspection();
		void GoLive();
		void SaveReport( string filePath );
		void StartOver();

		int TestedFiberCount { get; }
		int CurrentFiberIndex { get; }
		/// <summary>
		/// Null while the current fiber has no result.
		/// </summary>
		bool? CurrentTestResult { get; }
		string CurrentTestName { get; }
		string CurrentTestComments { get; set; }
		IInspectionResult CurrentInspectionResult { get; }
		IInspectionResult GetInspectionResult( int index );
		void ClearInspectionResult( int index );

		bool CanTestFiber { get; }
		bool CanGoToFiberIndex( int index );
		bool CanGoLive { get; }
		bool CanSaveReport { get; }
		bool CanStartOver { get; }
		bool CanViewCurrentInspection { get; }

		event EventHandler InspectionStarted;
		event EventHandler InspectionImageCaptureCompleted;
		event EventHandler InspectionCompleted;
		event EventHandler<ErrorEventArgs> InspectionError;
		event EventHandler ReportStarted;
		event EventHandler<ReportCompletedEventArgs> ReportCompleted;
	}
}
