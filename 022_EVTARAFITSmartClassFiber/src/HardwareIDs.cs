using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// USB hardware identifiers of the supported devices.
    /// </summary>
    public static class HardwareIDs
    {
        /// <summary>
        /// USB vendor/product IDs for each device family. An entry with "MI_00" is matched only on
        /// USB interface 0 of a composite device.
        /// </summary>
        public static readonly ReadOnlyArray<HardwareID> Dolphin = new ReadOnlyArray<HardwareID>(new[]
        {
            new HardwareID(0x03EB, 0x6119),
            new HardwareID(0x158E, 0x2001)
        }, true);

        public static readonly ReadOnlyArray<HardwareID> Orca = new ReadOnlyArray<HardwareID>(new[]
        {
            new HardwareID(0x158E, 0x2010),
            new HardwareID(0x158E, 0x2011, "MI_00")
        }, true);

        public static readonly ReadOnlyArray<HardwareID> Sturgeon = new ReadOnlyArray<HardwareID>(new[]
        {
            new HardwareID(0x158E, 0x2012, "MI_00")
        }, true);

        public static readonly ReadOnlyArray<HardwareID> Tantor = new ReadOnlyArray<HardwareID>(new[]
        {
            new HardwareID(0x158E, 0x2002, "MI_00")
        }, true);

        public static readonly ReadOnlyArray<HardwareID> Pacu = new ReadOnlyArray<HardwareID>(new[]
        {
            new HardwareID(0x158E, 0x2003, "MI_00")
        }, true);

        /// <summary>
        /// The Sidewinder and Viper families: their USB IDs are not in this version of the code, so no device is
        /// recognised as one of them.
        /// </summary>
        public static readonly ReadOnlyArray<HardwareID> Sidewinder = new ReadOnlyArray<HardwareID>(new HardwareID[0], true);

        public static readonly ReadOnlyArray<HardwareID> Viper = new ReadOnlyArray<HardwareID>(new HardwareID[0], true);

        /// <summary>
        /// Union of all families in the order Dolphin, Orca, Sturgeon, Tantor, Pacu. A new family
        /// must be added here as well to be recognised.
        /// </summary>
        public static readonly ReadOnlyArray<HardwareID> All = new ReadOnlyArray<HardwareID>(
            Dolphin.Concat(Orca.Concat(Sturgeon.Concat(Tantor.Concat(Pacu)))).ToArray(), true);
    }
}
