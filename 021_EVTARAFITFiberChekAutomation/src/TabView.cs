/*
 * Main window tabs; None is zero, so an unset TabView reads as None.
 */
namespace EVTARA.FIT.FiberChek.Automation
{
	public enum TabView
	{
		None = 0,
		Inspection = 1,
		OPM = 2,
		Import = 3
	}
}
