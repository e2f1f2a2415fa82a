using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	/// <summary>
	/// The power-meter module of a window: the selected meter, its readings, units, wavelength,
	/// reference and reading log. Each action has a matching CanX property to check first.
	/// </summary>
	public interface IOPMModule : INotifyPropertyChanged
	{
		ReadOnlyObservableCollection<IOPMDevice> AvailableOPMs { get; }
		[ObservableProperty]
		IOPMDevice SelectedOPM { get; set; }
		[ObservableProperty]
		bool CanSetSelectedOPM { get; }

		[ObservableProperty]
		double CurrentReading { get; }
		[ObservableProperty]
		int CurrentFrequency { get; }
		[ObservableProperty]
		OPMReadingValueType CurrentReadingType { get; }
		[ObservableProperty]
		IFormattedOPMReading CurrentFormattedReading { get; }

		[ObservableProperty]
		OPMPowerUnits Units { get; set; }
		[ObservableProperty]
		bool CanSetUnits { get; }

		ReadOnlyObservableCollection<int> StoredWavelengths { get; }
		[ObservableProperty]
		int Wavelength { get; set; }
		[ObservableProperty]
		bool CanSetWavelength { get; }
		[ObservableProperty]
		bool IsAutoWavelengthMode { get; set; }
		[ObservableProperty]
		bool CanSetAutoWavelengthMode { get; }

		void SetReference();
		[ObservableProperty]
		bool CanSetReference { get; }

		void LogCurrentReading( string optionalNotes );
		[ObservableProperty]
		bool CanLogCurrentReading { get; }

		/// <summary>
		/// The time between readings.
		/// </summary>
		[ObservableProperty]
		double ReadingInterval { get; set; }
		void StartReadings();
		void StopReadings();
		[ObservableProperty]
		bool CanStartReadings { get; }
		[ObservableProperty]
		bool CanStopReadings { get; }
	}
}
