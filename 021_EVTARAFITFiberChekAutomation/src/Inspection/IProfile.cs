namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// An inspection profile that can be selected for the next inspection.
	/// </summary>
	public interface IProfile
	{
		string Name { get; }
	}
}
