using System;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// The connection to a microscope that discovery reports and a microscope is built on: a
    /// device interface that sends and receives interface messages.
    /// </summary>
    public interface IMicroscopeDevInterface : IDeviceInterface, ISendInterfaceMessage, IInterfaceMessageReceived, IDiscoverable, IDisposable
    {
    }
}
