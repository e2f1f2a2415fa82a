using System;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// A device interface to an optical power meter (Minnow, PowerChek, or the OPM module of an ORCA
    /// handset). An <see cref="OPMDeviceHost"/> talks to the meter through it.
    /// </summary>
    public interface IOPMDeviceInterface : IDeviceInterface
    {
        /// <summary>
        /// Gets whether the host must unlock the meter before using it.
        /// </summary>
        bool PerformUnlock { get; }

        /// <summary>
        /// Gets whether the meter is the OPM module of an ORCA handset.
        /// </summary>
        bool IsORCA { get; }

        /// <summary>
        /// Gets whether the meter is an OLP-87.
        /// </summary>
        bool IsOLP87 { get; }

        /// <summary>
        /// Attaches a new stream to a meter that came back on the same connection path.
        /// </summary>
        void Reconnect(IDeviceIOStream ioStream);

        /// <summary>
        /// Occurs when <see cref="Reconnect"/> has attached a new stream.
        /// </summary>
        event EventHandler Reconnected;
    }
}
