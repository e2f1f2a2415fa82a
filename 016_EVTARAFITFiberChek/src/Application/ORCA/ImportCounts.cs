namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	/// <summary>
	/// Import counts for all categories of data being imported.
	/// </summary>
	class ImportCounts
	{
		// Counts
		public int All = 0;
		/// <summary>
		/// Every count starts at zero for each new operation.
		/// </summary>
		public int New = 0;
		public int Imported = 0;
		public int Skipped = 0;
		public int Target = 0; // Number of records to process
	}
}
