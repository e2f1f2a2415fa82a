/*
 * Contract for a view that shows a ProfileEditor model and returns a bool.
 */
namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public interface IProfileEditorView
	{
		bool Show(ProfileEditor editorModel);
	}
}
