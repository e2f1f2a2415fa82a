/*
 * Lists available PACU devices as an observable read-only collection and offers a setup command
 * taking one device.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using cat = EVTARA.FIT.Applications.Commanding;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
	public interface IPacuDeviceManager
	{
		ReadOnlyObservableCollection<IPacuDevice> AvailableDevices { get; }
		cat.ICATCommand<IPacuDevice> SetupDevice { get; }
	}
}
