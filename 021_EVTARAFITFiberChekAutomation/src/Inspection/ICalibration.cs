/*
 * Calibration exposed only by name; IConfigurableCalibration adds observable settings.
 */
namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface ICalibration
	{
		string Name { get; }
	}
}
