using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	/// <summary>
	/// Represents a EVTARA Microscope
	/// </summary>
	[ComVisible(true)]
	public interface IMicroscope : IJDSUDeviceInfo, INotifyPropertyChanged
	{
		/// <summary>
		/// Returns a more descriptive name of the microscope model and its interface hardware.
		/// </summary>
		string FullName { get; }
		/// <summary>
		/// GetConfig returns a copy to edit. Changes are applied through CommitConfig.
		/// </summary>
		IMicroscopeConfiguration GetConfig();
		void CommitConfig( IMicroscopeConfiguration config );

		/// <summary>
		/// Gets the histogram for the current image
		/// </summary>
		/// <returns></returns>
		IHistogram GetCurrentImageHistogram();

		[ObservableProperty]
		double CurrentExposure { get; set; }

		/// <summary>
		/// Device counters for autofocus runs and focus motor steps.
		/// </summary>
		int GetAutoFocusCount();
		
		long GetFocusMotorStepCount();

	}
}
