/*
 * Navigates the cells of a fiber map definition, tracking the current column and row, which
 * SetCurrentPosition sets together, and a settable flat CurrentIndex. It also exposes the job
 * workflow and job definition name and raises property change notifications.
 */
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Application.Workflow;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public interface ITestGridNavigator : ITestLabelProvider, INotifyPropertyChanged
	{
		IFiberMapDefinition Definition { get; }
		int CurrentColumn { get; }
		int CurrentRow { get; }
		void SetCurrentPosition(int column, int row);

		int CurrentIndex { get; set; }

		ITestGridCell[,] Cells { get; }

		EVTARA.FIT.FiberChek.Application.Workflow.IJobWorkflow Workflow { get; }
		string JobDefinitionName { get; }
	}
}
