namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
	/// <summary>
	/// Asset states as named by the cloud asset service.
	/// </summary>
	public enum AssetStatus
	{
		ACTIVE,
		BROKEN, // For Future. maybe not used but included for sake of Completeness.
		CALIBRATION,
		RETIRED,
		LOANED, // For Future. maybe not used but included for sake of Completeness.
		STOLEN, // For Future. maybe not used but included for sake of Completeness.
		LOST, // For Future. maybe not used but included for sake of Completeness.
		SOLD,
		REPAIR, // For Future. maybe not used but included for sake of Completeness.
		SPARE, // For Future. maybe not used but included for sake of Completeness.
		CONTRACTOR // For Future. maybe not used but included for sake of Completeness.
	}
}
