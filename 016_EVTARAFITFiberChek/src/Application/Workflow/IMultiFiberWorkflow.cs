/*
 * Declares a test workflow that steps through fibers by index. A swappable configuration gives
 * each fiber's test name and UI label, and commands move between fibers, clear or reject a result,
 * or start over. Events report restarts and report progress.
 */
using System;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Inspection.Reports;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
	public interface IMultiFiberTestConfiguration
	{
		int? FixedSize { get; }

		string GetTestName(int fiberIndex);

		LocalizedString GetUILabel(int fiberIndex, bool isLive);
	}

    public interface IMultiFiberWorkflow : ITestWorkflow
    {
		IMultiFiberTestConfiguration Configuration { get; }
		void SetConfiguration(IMultiFiberTestConfiguration configuration);

        int CurrentFiberIndex { get; }
        int TestedFiberCount { get; }
        ICATCommand<int> GoToFiberIndex { get; }
        ICATCommand<int> ClearInspectionResult { get; }
        ICATCommand ViewCurrentInspection { get; }
        /// <summary>
        /// Lets a caller check an index before running GoToFiberIndex with it.
        /// </summary>
        bool CanGoToFiberIndex(int index);
        CombinedInspectionResult CurrentInspectionResult { get; }
        bool? CurrentTestResult { get; }
        string CurrentTestName { get; }
        ICATCommand StartOver { get; }
        event EventHandler StartedOver;
        string CurrentTestComments { get; set; }

        event EventHandler<ConsolidatedReportEventArgs> ReportProgressUpdated;
        
        ICATCommand RejectFiber { get; }

		ICATCommand NextFiber { get; }

        string DataDirectory { get; }
        ICATCommand<string> SetDataDirectory { get; }
    }
}
