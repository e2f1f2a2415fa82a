/*
 * Keeps one stored wavelength's settings as public mutable values with value semantics. Clone
 * copies every field, and since all of them are int, bool or double, the copy shares no state with
 * the original. Equals compares all six values, but GetHashCode uses only the wavelength, so equal
 * instances always hash alike.
 */
using System;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// A wavelength stored in a power meter, with its reference level and limits.
    /// Two instances are equal when all their values are equal.
    /// </summary>
    public class StoredWavelength : IEquatable<StoredWavelength>
    {
        public StoredWavelength()
        {
            // New instances start enabled, while the wavelength, reference and limits keep their
            // default of 0.
            IsEnabled = true;
        }

        /// <summary>
        /// Chaining to the parameterless constructor keeps the IsEnabled default of true.
        /// </summary>
        public StoredWavelength(int wavelength)
            : this()
        {
            Wavelength = wavelength;
        }

        /// <summary>
        /// The wavelength in nm.
        /// </summary>
        public int Wavelength { get; set; }
        public bool IsEnabled { get; set; }
        public double Reference { get; set; }
        public double LowLimit { get; set; }
        public double HighLimit { get; set; }
        public double WarningLimit { get; set; }

        public StoredWavelength Clone()
        {
            return (StoredWavelength)MemberwiseClone();
        }

        public bool Equals(StoredWavelength other)
        {
            // Double.Equals, unlike ==, treats two NaN values as equal, so an instance whose
            // limits are NaN still equals its own clone.
            return other != null
                && Wavelength == other.Wavelength
                && IsEnabled == other.IsEnabled
                && Reference.Equals(other.Reference)
                && LowLimit.Equals(other.LowLimit)
                && HighLimit.Equals(other.HighLimit)
                && WarningLimit.Equals(other.WarningLimit);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StoredWavelength);
        }

        public override int GetHashCode()
        {
            return Wavelength;
        }

        public override string ToString()
        {
            return Wavelength.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
