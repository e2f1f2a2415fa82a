using System;
using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.FiberChek.Application.FCMobile
{
	/// <summary>
	/// Finds the mobile devices that hold the FCMobile folder.
	/// </summary>
	public interface IFCMDeviceDiscovery : IDiscovery<IFCMDevice>, IDisposable
	{
	}
}
