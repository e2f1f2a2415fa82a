namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The kinds of power meter an <see cref="OPMDeviceHost"/> can stand for.
    /// </summary>
    public enum DeviceType
    {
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
        Virtual_Powermeter
    }
}
