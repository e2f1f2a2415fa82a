namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Tells whether the pixels inside or outside a region are the ones analysed.
	/// </summary>
	public enum RegionOfInterestPolarity
	{
		/// <summary>
		/// the pixels inside the region are the region of interest
		/// </summary>
		Inside,

		/// <summary>
		/// the pixels outside the region are the region of interest (i.e. any pixels "behind" the region are to be ignored)
		/// </summary>
		Outside,
		Keep,
	}

	/// <summary>
	/// Tells what shape bounds the analysed region.
	/// </summary>
	public enum RegionOfInterestType
	{
		/// <summary>
		/// the entire width and height of the image comprise the region
		/// </summary>
		WholeImage,

		/// <summary>
		/// the fiber circle defines the region.
		/// </summary>
		FiberCircle,
		Disabled,

		FixedRoiAndIgnoreMask,
		UserDefined,
	}
}
