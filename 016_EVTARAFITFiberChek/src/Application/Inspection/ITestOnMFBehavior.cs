/*
 * Read-only contract exposing a readiness flag and an inspection workflow, with change
 * notification through INotifyPropertyChanged.
 */
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Workflow;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public interface ITestOnMFBehavior : INotifyPropertyChanged
	{
		bool IsReady { get; }
		IInspectionWorkflow Workflow { get; }
	}
}
