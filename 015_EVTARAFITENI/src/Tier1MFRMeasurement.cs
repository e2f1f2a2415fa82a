/*
 * Wraps an MPOOpmResult as an ITier1Measurement. Every property, OverallPassFail included, reads
 * from the wrapped result on each access rather than copying values.
 */
using System;
using EVTARA.FIT.ENI.TIER1;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.ENI
{
    public class Tier1MFRMeasurement : ITier1Measurement
    {
        /// <summary>
        /// A null result is rejected here, so none of the pass-through getters meets null.
        /// </summary>
        public Tier1MFRMeasurement(MPOOpmResult opmData)
        {
            if(opmData == null) throw new ArgumentNullException("opmData");
            WavelengthResults = opmData;
        }

        /// <summary>
        /// Set only in the constructor; the private setter keeps the wrapped result fixed for the
        /// object's lifetime.
        /// </summary>
        public MPOOpmResult  WavelengthResults { get; private set; }

        #region ITierxMeasurement Members

        public string FiberID { get { return WavelengthResults.FiberID; } }

        public string CalibrationDate { get { return WavelengthResults.CalibrationDate; } }
        public DateTime Timestamp { get { return WavelengthResults.Timestamp; } }

        public string SerialNumber { get { return WavelengthResults.SerialNumber; } }

        public RLDeviceType RLDeviceType { get { return WavelengthResults.RLDeviceType; } }

        public string LengthUnit { get { return WavelengthResults.LengthUnit; } }

        public string TestSetupName { get { return WavelengthResults.TestSetupName; } }

        public IDeviceInfo RemoteDeviceInfo { get { return WavelengthResults.RemoteDeviceInfo; } }

        public double FiberLength { get { return WavelengthResults.FiberLength; } }
        public double PropagationDelay { get { return WavelengthResults.PropagationDelay; } }
        public bool LengthPasses { get { return WavelengthResults.LengthPasses; } }

        public ReadOnlyDictionary<string, string> TestSetupData {  get { return WavelengthResults.TestSetupData; } }

        public bool OverallPassFail { get { return WavelengthResults.OverallPassFail; } }

        #endregion
    }
}
