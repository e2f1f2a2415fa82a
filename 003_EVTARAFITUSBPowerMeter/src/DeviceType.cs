namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The kinds of power meter an <see cref="OPMDeviceHost"/> can stand for.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Not asked yet: the host has not had the type from the meter.
        /// </summary>
        _UNDEFINED = -1,
        NoDevice = 0,
        USBPowerMeter8,
        AdvancedOPM,
        PowerChekOPM,
        OPM_SERIES_X,
        FIP_200B,
        Ingenieur,
        LVTESPower,
        PowerMaster,
        USB_P5000i,
        Virtual_Powermeter,
        PowerChek,
        MasterORCA,
        OLPsx,
        POWERPRO,
        EADAPTER,
        TEST,
        /// <summary>
        /// The meter answered with a type this library does not know.
        /// </summary>
        UNKNOWN
    }
}
