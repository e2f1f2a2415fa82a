using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using cat = EVTARA.FIT.Applications.Commanding;
using logging = EVTARA.FIT.Logging;
using profiles = EVTARA.FIT.FiberChek.Profiles;
using spk = EVTARA.FIT.Applications;
using USBPowerMeter = EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
	/// <summary>
	/// Tracks the connected power meters and which one is active.
	/// </summary>
	public interface IOPMDeviceManager : spk.ISelector<IOPMDevice>, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the actively selected OPM device.
		/// </summary>
		IOPMDevice SelectedOPM { get; }

		/// <summary>
		/// Sets the currently active OPM, if more than one are connected.
		/// </summary>
		cat.ICATCommand<IOPMDevice> SetSelectedOPM { get; }

		/// <summary>
		/// Meters currently connected.
		/// </summary>
		ReadOnlyObservableCollection<IOPMDevice> AvailableOPMs { get; }

		/// <summary>
		/// Gets or sets the readings logger.
		/// </summary>
		IReadingsLogger ReadingsLogger { get; set; }

		/// <summary>
		/// Applies initial settings to a newly found meter.
		/// </summary>
		cat.ICATCommand<IOPMDevice> SetupDevice { get; }

	}
}
