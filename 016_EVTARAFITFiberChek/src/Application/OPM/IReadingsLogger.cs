/*
 * Contract for logging OPM readings: a command logs the current reading, the file path, directory,
 * base name and notes are settable, and auto-logging has separate enable, start and stop controls
 * plus an interval. ReadingsLogged and PropertyChanged let callers observe it.
 */
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
	public interface IReadingsLogger
	{
		IOPMDeviceManager DeviceManager { get; }
		ICATCommand LogCurrentReading { get; }
		string LogFilePath { get; set; }
		string LogFileDirectory { get; set; }
		string LogFileBaseName { get; set; }
		string CurrentLogNotes { get; set; }
		IEvent<ReadingsLoggedEventArgs> ReadingsLogged { get; }

		#region autologging

		bool IsAutoLoggingEnabled { get; }
		ICATCommand<bool> SetIsAutoLoggingEnabled { get; }
		bool IsAutoLoggingRunning { get; }
		ICATCommand StartAutoLogging { get; }
		ICATCommand StopAutoLogging { get; }
		TimeSpan AutoLoggingInterval { get; set; }

		#endregion autologging

		/// <summary>
		/// Declared directly because the interface does not inherit INotifyPropertyChanged, so an
		/// IReadingsLogger reference cannot be passed where that interface type is required.
		/// </summary>
		event PropertyChangedEventHandler PropertyChanged;
	}
}
