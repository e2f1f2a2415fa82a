/*
 * Parses optical power readings from device key/value fields. OpticalMeasurement.PopulateFrom
 * splits each value on commas and hands the key, the first part and all parts to a per-field
 * virtual method. Subclasses extend that method to read their own keys. OpticalPower holds one
 * power value with its reading status.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.ENI
{
    public abstract class OpticalMeasurement : StoredMeasurement
    {
        public int WavelengthSuffix { get; protected internal set; }
        public int Wavelength { get; protected internal set; }

        public OpticalPowerUnit Units { get; protected internal set; }
        public OpticalMeasurementMode MeasurementMode { get; protected internal set; }

        public double Reference { get; protected internal set; }

        public OpticalPower PowerdBm { get; protected internal set; }
        public OpticalPower PowerdB { get; protected internal set; }
        public OpticalPower PowerWatts { get; protected internal set; }

        public bool Passes { get; protected internal set; }

        internal override void PopulateFrom(IDictionary<string, string> fields)
        {
            base.PopulateFrom(fields);

            // Each value is split so that the first part is the scalar value. For example,
            // "-12.5,1" gives fieldValue "-12.5" and parts ["-12.5","1"]. A null value passes null
            // for both.
            foreach (var key in fields.Keys)
            {
                string value = fields[key];
                string[] valueParts = null;
                
                if (value != null)
                {
                    valueParts = value.Split(',');
                    value = valueParts[0];
                }

                PopulateFrom(key, value, valueParts);
            }
        }

        /// <summary>
        /// Keys are matched exactly, and unknown keys are ignored. Paired keys such as /POW_DBM and
        /// /POW_DBM_WLEN set the same property, so whichever is enumerated later wins.
        /// </summary>
        protected virtual void PopulateFrom(string fieldKey, string fieldValue, string[] valueParts)
        {
            switch (fieldKey)
            {
                case "WLENSUFFIX": // No preceding "/".
                    WavelengthSuffix = MiscUtils.TryParseInt(fieldValue, 0);
                    break;

                case "/SENS_WLEN":
                    Wavelength = MiscUtils.TryParseInt(fieldValue, 0);
                    break;

                case "/SENS_POW_UNIT":
                    // Only "Watt", in any letter case, selects Watts; every other value, including
                    // an unknown unit, means dBm.
                    if (fieldValue.EqualsIgnoreCase("Watt"))
                        Units = OpticalPowerUnit.Watts;
                    else
                        Units = OpticalPowerUnit.dBm;
                    break;

                case "/SENS_MEAS_MODE":
                    // The value must name an OpticalMeasurementMode member exactly, case included,
                    // or Enum.Parse throws.
                    MeasurementMode = (OpticalMeasurementMode)Enum.Parse(typeof(OpticalMeasurementMode), fieldValue);
                    break;

                case "/SENS_POW_REF":
                case "/SENS_POW_REF_WLEN":
                    Reference = MiscUtils.TryParseDouble(fieldValue, 0.0);
                    break;

                case "/POW_DBM":
                case "/POW_DBM_WLEN":
                    PowerdBm = OpticalPower.TryParse(valueParts);
                    break;

                case "/POW_DB":
                case "/POW_DB_WLEN":
                    PowerdB = OpticalPower.TryParse(valueParts);
                    break;

                case "/POW_WATT":
                case "/POW_WATT_WLEN":
                    PowerWatts = OpticalPower.TryParse(valueParts);
                    break;

                case "/POW_THRS_EVAL_WLEN":
                    // Passes only when the evaluation's first part is exactly "0".
                    Passes = fieldValue == "0";
                    break;

            }
        }
    }

    public class OpticalPower
    {
        public readonly double Power;
        public readonly ReadingStatus Status;

        public OpticalPower(double power, ReadingStatus status)
        {
            Power = power;
            Status = status;
        }

        /// <summary>
        /// Missing parts fall back to defaults. With ["-12.5","1"], power is -12.5 and status is
        /// (ReadingStatus)1. With one part, the status stays Invalid; with null or no parts, power
        /// is 0.0.
        /// </summary>
        public static OpticalPower TryParse(string[] parts)
        {
            if (parts == null) parts = new string[0];
            double power = 0.0;
            if (parts.Length > 0) power = MiscUtils.TryParseDouble(parts[0], 0.0);

            ReadingStatus status = ReadingStatus.Invalid;
            if (parts.Length > 1) status = (ReadingStatus)MiscUtils.TryParseInt(parts[1], 0);

            return new OpticalPower(power, status);
        }
    }
}
