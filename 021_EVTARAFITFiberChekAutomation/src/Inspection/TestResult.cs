namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// The overall result of an inspection. NotSet means there is none yet; Edit means it passed
	/// no error but failed some checks; Error means the inspection itself failed.
	/// </summary>
	public enum TestResult
	{
		NotSet,
		Pass,
		Fail,
		Edit,
		Error
	}
}
