namespace EVTARA.FIT.FiberChek.Application.Setup
{
	/// <summary>
	/// What an empty numeric setting falls back to.
	/// </summary>
	public enum DefaultValueType
	{
		Zero,
		Infinity,
		// Other names for the values above (callers use both).
		LowestThreshold = Zero,
		HighestThreshold = Infinity,
	}
}
