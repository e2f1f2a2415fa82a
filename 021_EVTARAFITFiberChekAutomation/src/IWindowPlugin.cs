/*
 * Plugin contract whose Initialize method receives the IWindow it attaches to.
 */
namespace EVTARA.FIT.FiberChek.Automation
{
	public interface IWindowPlugin
	{
		void Initialize( IWindow window );
	}
}
