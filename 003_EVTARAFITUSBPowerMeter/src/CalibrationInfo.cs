namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The level measured with one gain resistor of the meter during calibration.
    /// </summary>
    public class ResistorCalibrationInfo
    {
        public ResistorCalibrationInfo(int resistor, double value)
        {
            Resistor = resistor;
            Value = value;
        }

        public int Resistor { get; private set; }
        public double Value { get; private set; }
    }

    /// <summary>
    /// The reading of the upper range during calibration.
    /// </summary>
    public class UpperResistorCalibrationInfo
    {
        public UpperResistorCalibrationInfo(double reading)
        {
            Reading = reading;
        }

        public double Reading { get; private set; }
    }

    /// <summary>
    /// The correction value for one wavelength during calibration.
    /// </summary>
    public class WavelengthCalibrationInfo
    {
        public WavelengthCalibrationInfo(int wavelength, double value)
        {
            Wavelength = wavelength;
            Value = value;
        }

        public int Wavelength { get; private set; }
        public double Value { get; private set; }
    }
}
