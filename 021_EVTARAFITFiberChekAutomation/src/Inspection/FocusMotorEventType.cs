/*
 * Kinds of focus motor event: autofocus started or finished, or a manual step.
 */
namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public enum FocusMotorEventType
	{
		AutoFocusStarted,
		AutoFocusFinished,
		ManualFocusStep
	}
}
