/*
 * Image intensity histogram: the bin counts and their maximum, byte-valued min, max and mode, and
 * float mean, median and deviation.
 */
namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface IHistogram
	{
		uint[] Bins { get; }
		uint BinMax { get; }
		byte Max { get; }
		float Mean { get; }
		float Median { get; }
		byte Min { get; }
		byte Mode { get; }
		float Stdev { get; }
		uint Sum { get; }
	}
}
