namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// How reports are made after a test. The server maps it by name onto its settings, so the
	/// names must stay the same as there.
	/// </summary>
	public enum ReportingMethod
	{
		Manual,
		QuickSave,
		Auto,
		AutoIfPass
	}
}
