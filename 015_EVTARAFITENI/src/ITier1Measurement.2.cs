using System;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.ENI.TIER1;

namespace EVTARA.FIT.ENI
{
	///<summary>
	/// Provides information about a measurement conducted by the Tier 1 app.
	///</summary>
    public interface ITier1Measurement
    {
		/// <summary>
		/// User-specified fiber ID
		/// </summary>
		string FiberID { get; }

		/// <summary>
		/// Calibration date
		/// </summary>
		string CalibrationDate { get; }

		/// <summary>
		/// Saved date/time
		/// </summary>
		DateTime Timestamp { get; }

		/// <summary>
		/// Serial number
		/// </summary>
		string SerialNumber { get; }

		/// <summary>
		/// Remote discipline type
		/// </summary>
		RLDeviceType RLDeviceType { get; }

		/// <summary>
		/// Length unit of the device (meters, km, feet, miles)
		/// </summary>
		string LengthUnit { get; }

		/// <summary>
		/// Name of the test setup
		/// </summary>
		string TestSetupName { get; }

		/// <summary>
		/// Gets the info of the remote device 
		/// </summary>
		IDeviceInfo RemoteDeviceInfo { get; }

		/// <summary>
		/// Length of the fiber
		/// </summary>
		double FiberLength { get; }

		/// <summary>
		/// Propagation delay
		/// </summary>
		double PropagationDelay { get; }

		/// <summary>
		/// Indicates if device is passes length test
		/// </summary>
		bool LengthPasses { get; }

		/// <summary>
		/// Collection of all test setup data entries (name-value pairs)
		/// </summary>
		ReadOnlyDictionary<string, string> TestSetupData { get; }

		/// <summary>
		/// Gets the overall pass/fail status.
		/// </summary>
		/// <value>The overall pass fail.</value>
		bool OverallPassFail { get; }
    }
}
