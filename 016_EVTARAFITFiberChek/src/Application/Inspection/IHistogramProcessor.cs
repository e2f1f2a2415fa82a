/*
 * Contract for a histogram filter: ProcessHistogram maps an input Histogram to an output, shaped
 * by settable mode flags and a moving-average length, with ResetMovingAve tied to that averaging.
 */
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
	public interface IHistogramProcessor
	{
		Histogram ProcessHistogram(Histogram input);

		bool EnableOtsuMode { get; set; }

		bool EnableMovingAve { get; set; }

		bool AverageBins { get; set; }

		bool AverageStats { get; set; }

		int MovingAveLength { get; set; }

		void ResetMovingAve();
	}
}
