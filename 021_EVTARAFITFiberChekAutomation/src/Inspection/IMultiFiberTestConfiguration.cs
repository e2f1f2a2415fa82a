namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// Specifies the configuration of a multi-fiber inspection.
	/// </summary>
	public interface IMultiFiberTestConfiguration
	{
		/// <summary>
		/// Gets a null reference if the user is expected to specify the number of fiber in the inspection;
		/// otherwise, this is the number of fiber in the inspection.
		/// </summary>
		int? FixedSize
		{
			// A null value means the user supplies the fiber count. Otherwise fiberIndex should
			// stay below FixedSize.
			get;
		}
		
		/// <summary>
		/// Returns a label that the user can use to display on what fiber is being tested.
		/// </summary>
		/// <param name="fiberIndex">
		/// The index of the fiber to get the test label for.
		/// </param>
		/// <returns>The set of characters for fiberIndex.</returns>
		string GetTestName( int fiberIndex );

		/// <summary>
		/// Returns a label that the user can use to display in the UI, to indicate the position of the fiber.
		/// </summary>
		/// <param name="fiberIndex">
		/// The index of the fiber to get the test label for.
		/// </param>
		/// <param name="isLive"> If true, this will return the scratch view status, otherwise, the scratch status will be returned.</param>
		/// <returns></returns>
		string GetUILabel( int fiberIndex, bool isLive );
	}
}
