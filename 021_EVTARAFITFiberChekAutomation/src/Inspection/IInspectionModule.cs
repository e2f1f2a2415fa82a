using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public interface IInspectionModule : INotifyPropertyChanged
	{
		ReadOnlyObservableCollection<IMicroscope> AvailableMicroscopes { get; }
		ReadOnlyObservableCollection<IProfile> AvailableProfiles { get; }
		ReadOnlyObservableCollection<ICalibration> AvailableCalibrations { get; }

		/// <summary>
		/// Read-only. Change the selection through the SetSelected methods after checking the
		/// matching CanSet property.
		/// </summary>
		[ObservableProperty]
		IMicroscope SelectedMicroscope { get; }
		[ObservableProperty]
		IProfile SelectedProfile { get; }
		[ObservableProperty]
		ICalibration SelectedCalibration { get; }

		/// <summary>
		/// Forces the next inspection to use the specified microscope.  Throws InvalidOperationException if this is not possible.
		/// </summary>
		void SetSelectedMicroscope( IMicroscope microscope );
		/// <summary>
		/// Forces the next inspection to use the microscope at the specified index.  Throws InvalidOperationException if this is not possible.
		/// </summary>
		void SetSelectedMicroscope( int index );


		/// <summary>
		/// Forces the next inspection to use the specified profile.  Throws InvalidOperationException if this is not possible.
		/// </summary>
		void SetSelectedProfile( IProfile profile );
		/// <summary>
		/// Forces the next inspection to use the profile at the specified index.  Throws InvalidOperationException if this is not possible.
		/// </summary>
		void SetSelectedProfile( int index );

		/// <summary>
		/// Forces the next inspection to use the specified calibration.  Throws InvalidOperationException if this is not possible.
		/// </summary>
		void SetSelectedCalibration( ICalibration calibration );
		/// <summary>
		/// Forces the next inspection to use the calibration at the specified index.  Throws InvalidOperationException if this is not possible.
		/// </summary>
		void SetSelectedCalibration( int index );

		[ObservableProperty]
		bool CanSetSelectedMicroscope { get; }
		[ObservableProperty]
		bool CanSetSelectedProfile { get; }
		[ObservableProperty]
		bool CanSetSelectedCalibration { get; }

		/// <summary>
		/// Controls for the live image, and the controls and view for the inspected image.
		/// </summary>
		ILiveImageControls LiveImageControls { get; }
		IInspectedImageControls InspectedImageControls { get; }
		IZoomPanView InspectedImageView { get; }

		/// <summary>
		/// Returns this object, and its commands, if the current window is not realtime testing multiple fiber.
		/// Otherwise, it will return null.
		/// </summary>
		ITestWorkflow TestWorkflow { get; }

		/// <summary>
		/// Returns this object, and its commands, if the current window is realtime testing multiple fiber.
		/// Otherwise, it will return null.
		/// </summary>
		IMultiFiberTestWorkflow MultiFiberTestWorkflow { get; }

		/// <summary>
		/// Occurs when a fiber is inserted into the microscope
		/// </summary>
		event HandledEventHandler FiberInserted;


		/// <summary>
		/// Occurs when a button on the microscope body is pressed
		/// </summary>
		event EventHandler<MicroscopeButtonEventArgs> MicroscopeButtonPressed;

	}
}
