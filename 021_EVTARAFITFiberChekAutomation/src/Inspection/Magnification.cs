/*
 * Two magnification levels; the version 1 interface uses Legacy.Magnification instead.
 */
namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public enum Magnification
	{
		Low,
		High
	}
}
