using EVTARA.FIT.Devices;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// The device families of the SCF devices, under the names their callers use.
    /// </summary>
    public static class SCFDeviceFamily
    {
        public const DeviceFamily Dolphin = DeviceFamily.Dolphin;
        public const DeviceFamily Tantor = DeviceFamily.Tantor;
        public const DeviceFamily SidewinderFamily = DeviceFamily.Sidewinder;
        /// <summary>
        /// The Sturgeon (FVAi/FVDi) handhelds: DeviceFamily has no value of that name; Handheld is used.
        /// </summary>
        public const DeviceFamily Sturgeon = DeviceFamily.Handheld;
    }
}
