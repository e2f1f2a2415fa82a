/*
 * A setup group that also carries a device name.
 */
using Applications = EVTARA.FIT.Applications;
using Windows = System.Windows;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public interface IDeviceSetup : Applications.Setup.ISetupGroup
	{
		string DeviceName { get; }
	}
}
