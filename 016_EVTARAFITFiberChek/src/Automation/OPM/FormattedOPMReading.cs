/*
 * Holds a formatted OPM reading as four strings copied from a FormattedReadingValue and joins them
 * into one display string.
 */
using System;
using EVTARA.FIT.FiberChek.Application.OPM;

namespace EVTARA.FIT.FiberChek.Automation.OPM
{
    /// <summary>
    /// A default-constructed instance leaves all four fields null. The constructor's null-input
    /// path instead sets them to empty strings.
    /// </summary>
    [Serializable]
    public struct FormattedOPMReading : IFormattedOPMReading
    {
        private string _reading;
        private string _units;
        private string _wavelength;
        private string _frequency;

        /// <summary>
        /// A null source yields empty strings in all four fields rather than nulls.
        /// </summary>
        public FormattedOPMReading(FormattedReadingValue readingValues)
        {
            if (readingValues != null)
            {
                _reading = readingValues.Reading;
                _units = readingValues.Units;
                _wavelength = readingValues.Wavelength;
                _frequency = readingValues.Frequency;
            }
            else
            {
                _reading = _units = _wavelength = _frequency = String.Empty;
            }
        }

        public string Reading
        {
            get { return _reading; }
        }

        public string Units
        {
            get { return _units; }
        }

        public string Wavelength
        {
            get { return _wavelength; }
        }

        public string Frequency
        {
            get { return _frequency; }
        }

        /// <summary>
        /// Joins reading, units, frequency and wavelength in that order, with a space before each
        /// non-empty part after the reading. For example, reading "-3.2", units "dBm", an empty
        /// frequency and wavelength "1310nm" give "-3.2 dBm 1310nm".
        /// </summary>
        public override string ToString()
        {
            return String.Format(
                "{0}{1}{2}{3}",
                _reading,
                String.IsNullOrEmpty(_units) ? "" : " " + _units,
                String.IsNullOrEmpty(_frequency) ? "" : " " + _frequency,
                String.IsNullOrEmpty(_wavelength) ? "" : " " + _wavelength);
            
        }
    }
}
