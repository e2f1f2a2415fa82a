using System;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Defines access to ENI device info.
    /// </summary>
    public interface IENIDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Gets the hardware assembly.
        /// </summary>
        /// <value>The hardware assembly.</value>
        string HardwareAssembly { get; }

        /// <summary>
        /// Gets the hardware version.
        /// </summary>
        /// <value>The hardware version.</value>
        string HardwareVersion { get; }

        /// <summary>
        /// Gets the mac address.
        /// </summary>
        /// <value>The mac address.</value>
        string MacAddress { get; }

        /// <summary>
        /// Gets the manufacture date.
        /// </summary>
        /// <value>The manufacture date.</value>
        DateTime? ManufactureDate { get; }
    }
}
