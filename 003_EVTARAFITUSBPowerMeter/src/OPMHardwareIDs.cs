using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The USB vendor/product pairs of the power meters, as HIDIOStreamDiscovery lists them.
    /// </summary>
    public static class OPMHardwareIDs
    {
        /// <summary>
        /// The Minnow meter first, then its firmware loader.
        /// </summary>
        public static readonly ReadOnlyArray<HardwareID> Minnow = new ReadOnlyArray<HardwareID>(
            new[] { new HardwareID(0x3eb, 0x2013), new HardwareID(0x3eb, 0x2FED) }, true);

        /// <summary>
        /// The PowerChek HID interface first, then its USB CDC interface.
        /// </summary>
        public static readonly ReadOnlyArray<HardwareID> PowerChek = new ReadOnlyArray<HardwareID>(
            new[] { new HardwareID(0x158e, 0x2022), new HardwareID(0x158e, 0x2021) }, true);

        public static readonly ReadOnlyArray<HardwareID> All = new ReadOnlyArray<HardwareID>(
            Minnow.Concat(PowerChek).ToArray(), true);
    }
}
