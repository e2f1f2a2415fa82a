/*
 * Extends optical readings with PON threshold data. PONReading reads a threshold set name,
 * per-wavelength limits and an evaluation code. PONReadingTuple groups readings with a project, a
 * fiber and a timestamp.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.ENI
{
    public class PONReading : OpticalMeasurement
    {
        public PONReading()
            : base()
        {
            // Created up front so the per-field parser can assign its limits directly.
            Thresholds = new PONWavelengthThresholds();
        }

        public PONWavelengthThresholds Thresholds { get; protected internal set; }
        public PONThresholdEval ThresholdEval { get; protected internal set; }
        public string ThresholdSetName { get; protected internal set; }

        /// <summary>
        /// After all fields are read, the thresholds take the parsed wavelength. Passes is then
        /// recomputed from ThresholdEval, replacing the base rule that checks for "0".
        /// </summary>
        internal override void PopulateFrom(IDictionary<string, string> fields)
        {
            base.PopulateFrom(fields);

            Thresholds.Wavelength = Wavelength;
            Passes = ThresholdEval == PONThresholdEval.Pass;
        }

        protected override void PopulateFrom(string fieldKey, string fieldValue, string[] valueParts)
        {
            // Base keys are handled first, so the shared /POW_THRS_EVAL_WLEN key is seen by both
            // switches.
            base.PopulateFrom(fieldKey, fieldValue, valueParts);

            switch (fieldKey)
            {
                case "/SENS_THRS_NAME":
                    ThresholdSetName = fieldValue;
                    break;

                case "/POW_THRS_EVAL_WLEN":
                    {
                        // valueParts is null when the field has no value; the evaluation then defaults to 0.
                        int num = valueParts != null ? MiscUtils.TryParseInt(valueParts[0], 0) : 0;
                        // For example, a value of "2,0" gives (PONThresholdEval)2.
                        ThresholdEval = (PONThresholdEval)num;
                    }
                    break;

                case "/SENS_THRS_OVER_WLEN":
                    Thresholds.Over = MiscUtils.TryParseDouble(fieldValue, 0.0);
                    break;

                case "/SENS_THRS_PASS_WLEN":
                    Thresholds.Pass = MiscUtils.TryParseDouble(fieldValue, 0.0);
                    break;

                case "/SENS_THRS_WARN_WLEN":
                    Thresholds.Warn = MiscUtils.TryParseDouble(fieldValue, 0.0);
                    break;
            }
        }
    }

    public class PONReadingTuple
    {
        public string ProjectName { get; internal set; }
        public string FiberID { get; internal set; }
        public DateTime Timestamp { get; internal set; }

        public ReadOnlyCollection<PONReading> Readings { get; internal set; }
    }
}
