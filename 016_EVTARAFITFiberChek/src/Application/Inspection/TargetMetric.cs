namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	/// <summary>
	/// Describes whether the exposure should adapt to the average, mode, or percent saturation of the histogram.
	/// </summary>
	public enum TargetMetric
	{
		/// <summary>
		/// channel gains and exposure should be adjusted so that as few saturated pixels are produced as possible
		/// </summary>
		SaturationThreshold,

		/// <summary>
		/// channel gains and exposure should be adjusted so that the target percentage of the image is saturated
		/// </summary>
		SaturationPercent,

		/// <summary>
		/// Exposure is adjusted so the histogram average reaches the target.
		/// </summary>
		HistogramMean,

		/// <summary>
		/// Exposure is adjusted so the most frequent histogram bin reaches the target.
		/// </summary>
		HistogramMode,
		Average,
	}
}
