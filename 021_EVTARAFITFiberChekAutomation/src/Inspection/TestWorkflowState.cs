namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// The state of the test workflow: a live image, a frozen image, an inspected image, or an
	/// inspected image whose report has been saved (Archived).
	/// </summary>
	public enum TestWorkflowState
	{
		Live,
		Frozen,
		Inspected,
		Archived
	}
}
