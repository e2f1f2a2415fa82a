/*
 * Maps between a physical ORCA device and the logical device objects found for it, in both
 * directions.
 */
using Devices = EVTARA.FIT.Devices;
namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	public interface IOrcaDeviceMap
	{
		IOrcaDevice TryFindPhysicalDevice(object logicalDevice);
		object[] TryFindLogicalDevices(IOrcaDevice physicalDevice);
	}
}
