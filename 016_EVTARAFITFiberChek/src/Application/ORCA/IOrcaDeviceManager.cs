/*
 * Manages ORCA devices: the observable list of available ones, the selected device with a command
 * to change it, a setup command, and direct methods for firmware update and reset. UpdateFirmware
 * takes the device, a callback that receives the fraction completed, the firmware package and the
 * selected languages, and returns a FirmwareResult.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Globalization = System.Globalization;
using cat = EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using SCFFirmware = EVTARA.FIT.SmartClassFiber.Firmware;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	public interface IOrcaDeviceManager
	{
		/// <summary>
		/// gets the selected ORCA device.
		/// </summary>
		IOrcaDevice SelectedDevice { get; }
		
		/// <summary>
		/// sets the active ORCA device
		/// </summary>
		cat.ICATCommand<IOrcaDevice> SetSelectedDevice { get; }

		ReadOnlyObservableCollection<IOrcaDevice> AvailableDevices { get; }

		cat.ICATCommand<IOrcaDevice> SetupDevice { get; }

		FirmwareResult UpdateFirmware(IOrcaDevice device, Action<double> fractionCompleteCallback, SCFFirmware.ISCFFirmwarePackage firmwarePackage, IEnumerable<Globalization.CultureInfo> selectedLanguages);
		void ResetDevice(IOrcaDevice device);
	}
}
