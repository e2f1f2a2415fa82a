/*
 * Contract for a view that shows a job definition edit model and returns a bool.
 */
namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public interface IJobDefinitionEditorView
	{
		bool Show(IJobDefinitionEditModel model);
	}
}
