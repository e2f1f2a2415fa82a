using System;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Device information for an ENI device
    /// </summary>
    public class ENIDeviceInfo : DeviceInfo, IENIDeviceInfo
    {
        /// <summary>
        /// Leaves all properties at their defaults: null strings, zero ints and a null date.
        /// </summary>
        public ENIDeviceInfo()
        {
        }

        /// <summary>
        /// Copies only the four hardware fields on top of what the base constructor copies. The
        /// source-module fields OutputType, Wavelength1, Wavelength2 and Polarity are not taken
        /// from the other instance.
        /// </summary>
        public ENIDeviceInfo(IENIDeviceInfo other) : base(other)
        {
            HardwareAssembly = other.HardwareAssembly;
            HardwareVersion = other.HardwareVersion;
            MacAddress = other.MacAddress;
            // A null ManufactureDate stays null, so readers must check HasValue before using it.
            ManufactureDate = other.ManufactureDate;
        }

        /// <summary>
        /// Get or set the hardware assembly
        /// </summary>
        public string HardwareAssembly { get; set; }

        /// <summary>
        /// Get or set the hardware version
        /// </summary>
        public string HardwareVersion { get; set; }

        /// <summary>
        /// Get or set the mac address
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// Get or set the date
        /// </summary>
        public Nullable<DateTime> ManufactureDate { get; set; }

        /// <summary>
        /// Get or set the output port type for the source module.
        /// </summary>
        public int OutputType { get; set; }

        /// <summary>
        /// Gets or sets the wavelength #1 for the source module.
        /// </summary>
        public int Wavelength1 { get; set; }

        /// <summary>
        /// Gets or sets the wavelength #2 for the source module.
        /// </summary>
        public int Wavelength2 { get; set; }

        /// <summary>
        /// Gets or sets the polarity for the source module.
        /// </summary>
        public String Polarity { get; set; }
    }
}
