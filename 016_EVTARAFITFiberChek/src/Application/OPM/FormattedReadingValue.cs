/*
 * Turns one power meter reading into display strings for the value, units, wavelength and
 * frequency, plus an optional pass flag. The one-argument constructor prints the raw value with
 * three decimals as dB or dBm, depending on reference mode. The units constructor converts dBm to
 * mW when asked and rescales the watts to a readable prefix. It then formats the value through the
 * overridable FormatValidReading, maps the modulation frequency and marks auto wavelength.
 * FormatReading reuses the units stored by that constructor to format further values the same way.
 * The subclass adds a third precision tier.
 */
using System;
using EVTARA.FIT.USBPowerMeter;
using System.Globalization;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class FormattedReadingValue
    {
        /// <summary>
        /// Set only by the units constructor and read by FormatReading.
        /// </summary>
        private PowerUnits _actualUnits;

        public FormattedReadingValue(IReadingValues source)
        {
            if (source.ReadingType == ReadingValueType.ReadingValid)
            {
                // Three fixed decimals, for example -12.3456 becomes "-12.346".
                Reading = source.Reading.ToString("f3", CultureInfo.InvariantCulture);
            }
            else if (source.ReadingType == ReadingValueType.ReadingInactive)
            {
                Reading = "???";
            }
            else
            {
                Reading = source.ReadingType.ToString();
            }

            Units = source.IsRefMode ? "dB" : "dBm";
            Wavelength = source.Wavelength.ToString(CultureInfo.InvariantCulture);
            Frequency = string.Format(CultureInfo.InvariantCulture, "{0:f0} Hz", source.Frequency);
            Source = source;
            // Passes stays null unless the auxiliary info carries the property.
            if (source.AuxInfo.HasProperty("Passes"))
            {
                Passes = source.AuxInfo.GetBool("Passes");
            }

        }

        public IReadingValues Source { get; private set; }
        public FormattedReadingValue()
        {
            Wavelength = Frequency = string.Empty;
            Units = Reading = string.Empty;

            // A placeholder source keeps Source non-null for FormatReading.
            Source = new ReadingValues();
        }

        public FormattedReadingValue(IReadingValues source, PowerUnits units)
        {
            _actualUnits = units;
            // This default unit name is replaced by the scaled prefix for mW readings and cleared
            // for readings that are neither valid nor hidden.
            Units = units.ToString();

            if (source.ReadingType == ReadingValueType.ReadingHiddenInRef)
            {
                Reading = "----";
            }
            else if (source.ReadingType == ReadingValueType.ReadingValid)
            {
                // Example: -10 dBm in mW gives 10^(-1) = 0.1 mW, which GetScaledWatts turns into
                // 100 µW, and FormatValidReading prints "100.0".
                double resultValue = ConvertRawPowerReading(source.Reading, units);
                if (units == PowerUnits.mW)
                {
                    string tmpUnits;
                    GetScaledWatts(resultValue, out resultValue, out tmpUnits);
                    Units = tmpUnits;
                }

                Reading = FormatValidReading(resultValue);
            }
            else
            {
                if (source.ReadingType == ReadingValueType.ReadingInactive)
                {
                    Reading = "???";
                }
                else
                {
                    Reading = source.ReadingType.ToString();
                }

                Units = string.Empty;
            }

            // Only 0, 270, 330, 1000 and 2000 are mapped. 1000 becomes "1 kHz", and any other
            // value leaves Frequency unset.
            switch (source.Frequency)
            {
                case 0:
                    Frequency = string.Empty;
                    break;
                case 270:
                case 330:
                    Frequency = string.Format(CultureInfo.InvariantCulture, "{0:f0} Hz", source.Frequency);
                    break;
                case 1000:
                case 2000:
                    Frequency = string.Format(CultureInfo.InvariantCulture, "{0:f0} kHz", source.Frequency / 1000);
                    break;
            }

            // Auto wavelength replaces whatever frequency text was chosen above.
            if (source.IsAutoWavelength)
            {
                Frequency = "Auto";
            }
            if (source.ReadingType == ReadingValueType.ReadingHiddenInRef)
            {
                Wavelength = "----";
            }
            else
            {
                // This constructor uses the installed UI culture, while the other constructor uses
                // the invariant culture.
                Wavelength = source.Wavelength.ToString(CultureInfo.InstalledUICulture);
            }
            IsAutoDetected = (source.ReadingType != ReadingValueType.ReadingHiddenInRef) && source.IsAutoWavelength;
            Source = source;
            if (source.AuxInfo.HasProperty("Passes"))
            {
                Passes = source.AuxInfo.GetBool("Passes");
            }
        }

        public string Reading { get; private set; }
        public string Units { get; private set; }
        public string Wavelength { get; private set; }
        public string Frequency { get; private set; }
        public bool IsAutoDetected { get; private set; }
        public bool? Passes { get; private set; }

        /// <summary>
        /// The value is converted and scaled like the constructor's reading, but the scaled unit
        /// name is discarded. The result therefore depends on Source.ReadingType and not on the
        /// value.
        /// </summary>
        public string FormatReading(double value, string formatString)
        {
            value = ConvertRawPowerReading(value, _actualUnits);

            if (_actualUnits == PowerUnits.mW)
            {
                string tmpUnits;

                GetScaledWatts(value, out value, out tmpUnits);
            }
            if (Source.ReadingType == ReadingValueType.ReadingValid)
            {
                return value.ToString(formatString, CultureInfo.InvariantCulture);
            }
            else if (Source.ReadingType == ReadingValueType.ReadingHiddenInRef)
            {
                return "----";
            }
            return Source.ReadingType.ToString();
        }

        /// <summary>
        /// Values of magnitude 100 or more get one decimal and smaller ones two, for example
        /// 123.456 gives "123.5" and 5.678 gives "5.68".
        /// </summary>
        protected virtual string FormatValidReading(double value)
        {
            if (Math.Abs(value) >= 100)
                return value.ToString("f1", CultureInfo.InvariantCulture);
            return value.ToString("f2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Below 1 the value is multiplied by 1000 up to three times (µW, nW, pW), and at 100 mW or
        /// more it is divided into W. Examples: 0.0005 mW becomes 500 nW, 250 mW becomes 0.25 W,
        /// and 1 to under 100 stays in mW.
        /// </summary>
        internal static void GetScaledWatts(double readingmW, out double readingScaled, out string units)
        {
            readingScaled = readingmW;
            units = "mW";
            if (readingScaled < 1)
            {
                readingScaled = readingScaled * 1000;
                units = "µW";
                if (readingScaled < 1)
                {
                    readingScaled = readingScaled * 1000;
                    units = "nW";
                    if (readingScaled < 1)
                    {
                        readingScaled = readingScaled * 1000;
                        units = "pW";
                    }
                }
            }
            else
            {
                if (readingScaled >= 100)
                {
                    readingScaled = readingScaled / 1000;
                    units = "W";
                }
            }
        }

        internal static double ConvertRawPowerReading(double value, PowerUnits units)
        {
            // Only mW changes the value, as 10^(dBm/10), so 3 dBm gives about 1.995 mW. Every
            // other unit is returned unchanged.
            if (units != PowerUnits.dBm)
            {
                // raw power readings are always in dBm
                if (units == PowerUnits.mW)
                {
                    // convert
                    value = Math.Pow(10, value / 10);
                }
            }
            return value;
        }
    }

    public class PCKFormattedReadingValue : FormattedReadingValue
    {
        public PCKFormattedReadingValue(IReadingValues source, PowerUnits units)
            : base(source, units)
        { }

        /// <summary>
        /// Adds a tier below 10 with three decimals, so 1.23456 gives "1.235" and 12.345 gives
        /// "12.35".
        /// </summary>
        protected override string FormatValidReading(double value)
        {
            if (Math.Abs(value) >= 100)
                return value.ToString("f1", CultureInfo.InvariantCulture);
            else if (Math.Abs(value) >= 10)
                return value.ToString("f2", CultureInfo.InvariantCulture);
            else
                return value.ToString("f3", CultureInfo.InvariantCulture);
        }

    }
}
