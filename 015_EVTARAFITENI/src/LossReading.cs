/*
 * A loss reading built from device key-value fields: it adds the pass/fail threshold to the fields
 * OpticalMeasurement already handles.
 */
using EVTARA.FIT.DotNetCommons;
using Log = EVTARA.FIT.Logging.LoggingService;

namespace EVTARA.FIT.ENI
{
    public class LossReading : OpticalMeasurement
    {
        public double PassFailThreshold
        {
            get;
            protected internal set;
        }

        protected override void PopulateFrom(string fieldKey, string fieldValue, string[] valueParts)
        {
            base.PopulateFrom(fieldKey, fieldValue, valueParts);

            switch(fieldKey)
            {
                case "/SENS_THRS_PASS_WLEN":
                    // An unparsable value becomes 0.
                    PassFailThreshold = MiscUtils.TryParseDouble(fieldValue, 0);
                    break;
            }
        }
    }
}
