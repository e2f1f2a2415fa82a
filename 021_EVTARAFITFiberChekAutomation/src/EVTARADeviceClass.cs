/*
 * Public device kinds with implicit values 0, 1 and 2, so jdC_Microscope is the default value.
 */
namespace EVTARA.FIT.FiberChek.Automation
{
	public enum EVTARADeviceClass
	{
		jdC_Microscope,
		OPM,
		OLP_82
	}
}
