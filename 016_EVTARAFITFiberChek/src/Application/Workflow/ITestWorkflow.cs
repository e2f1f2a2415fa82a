/*
 * Adds testing to the capture workflow: opening a saved file, running an inspection through
 * TestFiber, and viewing, saving and archiving reports. Events signal the start of an inspection,
 * the end of image capture and the combined result.
 */
using System.Diagnostics.CodeAnalysis;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Application.Inspection;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
	public interface ITestWorkflow : ICaptureWorkflow
	{
		bool IsFrozen { get; }
		bool IsInspected { get; }
		bool IsArchived { get; }
		void OpenFile(string filePath);
		bool IsOpenedFileState { get; }
        CombinedInspectionResult LastInspectionResult { get; }
        IInspectionDocumentModel InspectionDocumentModel { get; }

		ICATCommand TestFiber { get; }

		IEvent InspectionStartedEvent { get; }
		IEvent InspectionImageCaptureCompletedEvent { get; }
		/// <summary>
		/// The event payload has the same CombinedInspectionResult type that LastInspectionResult
		/// exposes.
		/// </summary>
		IEvent<CombinedInspectionResult> InspectionCompletedEvent { get; }

        ICATCommand ViewReportDetails { get; }
        ICATCommand ViewReport { get; }
        IParameterizedCATCommand<string, string> SaveReport { get; }

		IEvent ReportArchiveStartedEvent { get; }
		IEvent<string> ReportArchivedEvent { get; }
	}
}
