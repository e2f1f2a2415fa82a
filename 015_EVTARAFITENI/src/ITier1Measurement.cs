/*
 * A read-only view of one Tier 1 measurement's fiber identity, length, timing, device and
 * test-setup data. Tier1MFRMeasurement implements it by reading each value from a wrapped
 * MPOOpmResult.
 */
using System;

using EVTARA.FIT.ENI;
using EVTARA.FIT.Devices;
using EVTARA.FIT.ENI.TIER1;
using EVTARA.FIT.DotNetCommons.Collections;
using Log = EVTARA.FIT.Logging.LoggingService;

namespace EVTARA.FIT.ENI
{
    public interface ITier1Measurement
    {
        string CalibrationDate { get; }
        DateTime Timestamp { get; }
        string SerialNumber { get; }
        RLDeviceType RLDeviceType { get; }
        string LengthUnit { get; }
        string TestSetupName { get; }
        IDeviceInfo RemoteDeviceInfo { get; }
        double FiberLength { get; }
        double PropagationDelay { get; }
        string FiberID { get; }
        bool LengthPasses { get; }
        ReadOnlyDictionary<string, string> TestSetupData { get; }
    }
}
