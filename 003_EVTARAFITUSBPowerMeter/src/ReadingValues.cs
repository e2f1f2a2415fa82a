using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The values of one reading as plain settable properties; a new instance is an empty reading
    /// (no level, wavelength 0).
    /// </summary>
    public class ReadingValues : IReadingValues
    {
        public ReadingValues()
        {
            Reading = double.NaN;
            AuxInfo = new PropertyBag();
        }

        public double Reading { get; set; }
        public ReadingValueType ReadingType { get; set; }
        public int Wavelength { get; set; }
        public int Frequency { get; set; }
        public bool IsAutoWavelength { get; set; }
        public bool IsRefMode { get; set; }
        public bool IsWattsMode { get; set; }
        public bool IsThresholdExceeded { get; set; }
        public double ResistorValue { get; set; }
        public double Temperature { get; set; }
        public IPropertyBag AuxInfo { get; set; }
    }
}
