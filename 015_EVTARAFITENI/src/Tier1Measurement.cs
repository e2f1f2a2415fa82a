using System;
using EVTARA.FIT.ENI.TIER1;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// One Tier 1 test of a fiber pair: the result at the first wavelength and, when the test ran at
    /// two, the result at the second. The common data is that of the first wavelength.
    /// </summary>
    public class Tier1Measurement : ITier1Measurement
    {
        public Tier1Measurement(WavelengthResult wavelength1)
        {
            if(wavelength1 == null) throw new ArgumentNullException("wavelength1");
            Wavelength1 = wavelength1;
        }

        public WavelengthResult Wavelength1 { get; internal set; }

        /// <summary>
        /// The result at the second wavelength; null when the test ran at one wavelength.
        /// </summary>
        public WavelengthResult Wavelength2 { get; internal set; }

        public ReadOnlyDictionary<string, string> CableListData { get { return Wavelength1.CableListData; } }

        /// <summary>
        /// Passing directions of both wavelengths.
        /// </summary>
        public int PassCount { get { return Wavelength1.PassCount + (Wavelength2 != null ? Wavelength2.PassCount : 0); } }

        /// <summary>
        /// Failing directions of both wavelengths.
        /// </summary>
        public int FailCount { get { return Wavelength1.FailCount + (Wavelength2 != null ? Wavelength2.FailCount : 0); } }

        #region ITier1Measurement Members

        public string FiberID { get { return Wavelength1.FiberID; } }

        public string CalibrationDate { get { return Wavelength1.CalibrationDate; } }

        public DateTime Timestamp { get { return Wavelength1.Timestamp; } }

        public string SerialNumber { get { return Wavelength1.SerialNumber; } }

        public RLDeviceType RLDeviceType { get { return Wavelength1.RLDeviceType; } }

        public string LengthUnit { get { return Wavelength1.LengthUnit; } }

        public string TestSetupName { get { return Wavelength1.TestSetupName; } }

        public IDeviceInfo RemoteDeviceInfo { get { return Wavelength1.RemoteDeviceInfo; } }

        public double FiberLength { get { return Wavelength1.FiberLength; } }

        public double PropagationDelay { get { return Wavelength1.PropagationDelay; } }

        public bool LengthPasses { get { return Wavelength1.LengthPasses; } }

        public ReadOnlyDictionary<string, string> TestSetupData { get { return Wavelength1.TestSetupData; } }

        /// <summary>
        /// Passes when every wavelength of the test passes.
        /// </summary>
        public bool OverallPassFail { get { return Wavelength1.OverallPassFail && (Wavelength2 == null || Wavelength2.OverallPassFail); } }

        #endregion
    }
}
