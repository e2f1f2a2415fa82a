/*
 * Plugin contract whose Initialize method receives the IApplication it attaches to.
 */
namespace EVTARA.FIT.FiberChek.Automation
{
	public interface IApplicationPlugin
	{
		void Initialize( IApplication app );
	}
}
