namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	/// <summary>
	/// A connected optical power meter.
	/// </summary>
	public interface IOPMDevice : IJDSUDeviceInfo
	{
		OPMDeviceType DeviceType { get; }

		/// <summary>
		/// GetConfig returns a copy to edit. Changes are applied when it is passed back here.
		/// </summary>
		IOPMDeviceConfiguration GetConfig();
		void CommitConfig( IOPMDeviceConfiguration config );
	}
}
