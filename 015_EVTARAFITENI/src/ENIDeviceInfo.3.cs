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
        /// Copies the base data plus the four hardware fields only. OutputType, both wavelengths
        /// and Polarity start at zero or null.
        /// </summary>
        public ENIDeviceInfo(IENIDeviceInfo other) : base(other)
        {
            HardwareAssembly = other.HardwareAssembly;
            HardwareVersion = other.HardwareVersion;
            MacAddress = other.MacAddress;
            // Null is a valid value here and is copied as null.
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
