using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The values of one power meter reading.
    /// </summary>
    public interface IReadingValues
    {
        /// <summary>
        /// The measured level: dBm, dB in reference mode, or watts in watts mode.
        /// </summary>
        double Reading { get; }
        ReadingValueType ReadingType { get; }
        /// <summary>
        /// The wavelength in nm.
        /// </summary>
        int Wavelength { get; }
        /// <summary>
        /// The modulation frequency in Hz; 0 for continuous light.
        /// </summary>
        int Frequency { get; }
        bool IsAutoWavelength { get; }
        bool IsRefMode { get; }
        bool IsWattsMode { get; }
        bool IsThresholdExceeded { get; }
        double ResistorValue { get; }
        double Temperature { get; }
        /// <summary>
        /// Further values by name, e.g. "Reference" and "LowLimit".
        /// </summary>
        IPropertyBag AuxInfo { get; }
    }

    /// <summary>
    /// The state of a reading, as the meter or the stored record reports it.
    /// </summary>
    public enum ReadingValueType
    {
        Unknown = 0,
        ReadingValid,
        ReadingInactive,
        ReadingHiddenInRef,
        Reading,
        Value,
        Above,
        Below,
        Upper,
        Lower,
        High,
        Low,
        Dark,
        NaN,
        Idle,
        Invalid
    }
}
