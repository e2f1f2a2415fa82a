using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	/// <summary>
	/// The settings of one power meter: its stored wavelengths and its pass/fail threshold.
	/// </summary>
	public interface IOPMDeviceConfiguration
	{
		IImmutableArray<int> DefaultWavelengths { get; }
		ReadOnlyObservableCollection<int> AvailableWavelengths { get; }
		/// <summary>
		/// Wavelengths lie between 780 and 1800 nm; at most WavelengthsCapacity are stored.
		/// </summary>
		void AddWavelength( int wavelength );
		void RemoveWavelength( int wavelength );
		void SetAvailableWavelengths( IEnumerable<int> newWavelengths );
		int WavelengthsCapacity { get; }
		double PowerThreshold { get; set; }
	}
}
