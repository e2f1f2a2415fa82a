/*
 * Contract for a PACU device: identity strings, connection type, firmware version with an update
 * from raw bytes, reset, battery readings and auto-off settings, with property change
 * notification.
 */
using System;
using System.ComponentModel;
using Communication = EVTARA.FIT.Communication;
using Setup = EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Logging;
using logging = EVTARA.FIT.Logging;
using cat = EVTARA.FIT.Applications.Commanding;
using SCF = EVTARA.FIT.SmartClassFiber;
namespace EVTARA.FIT.FiberChek.Application.PACU
{
	public interface IPacuDevice : INotifyPropertyChanged
	{
		string DisplayName { get; }
		string SerialNumber { get; }
		string Label { get; }
		string HardwareVersion { get; }
		string HardwareAssembly { get; }
		Communication.ConnectionType ConnectionType { get; }

		Version CurrentFirmwareVersion { get; }

		SCF.FirmwareResult UpdateFirmware(byte[] data);

		void Reset();

		/// <summary>
		/// An int rather than the PACU BatteryLevel enum, and its range is not fixed by this
		/// interface.
		/// </summary>
		int BatteryLevel { get; } 
		double BatteryLevelVolts { get; }
		ORCA.BatteryStatus? BatteryStatus { get; }
		SCF.AutoOffTime? AutoOffOnBattery { get; set; }
		SCF.AutoOffTime? AutoOffOnPower { get; set; }
	}
}
