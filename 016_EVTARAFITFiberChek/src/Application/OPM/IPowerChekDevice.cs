using cat = EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Devices;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.FiberChek.Profiles;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EVTARA.FIT.Communication;
namespace EVTARA.FIT.FiberChek.Application.OPM
{
	/// <summary>
	/// Extension of <see cref="IOPMDevice"/> that contains members specific to the Power Chek devices only.
	/// </summary>
	public interface IPowerChekDevice : IOPMDevice
	{
		/// <summary>
		/// Gets the index of the current tip in the <see cref="StoredTips"/> collection.
		/// </summary>
		int SelectedTipIndex { get; }

		/// <summary>
		/// Sets the active stored tip.
		/// </summary>
		cat.ICATCommand<int> SetSelectedTipIndex { get; }

		/// <summary>
		/// Design decision: separate initialization of tips from base <see cref="IOPMDevice.Initialize"/> command
		/// because it is required, where others aren't.
		/// </summary>
		void BeginInitializeTips();

		/// <summary>
		/// Indicates whether tips have been successfully initialized.
		/// </summary>
		bool TipsInitialized { get; }

		/// <summary>
		/// Collection of stored tips.
		/// </summary>
		ReadOnlyObservableCollection<StoredTip> StoredTips { get; }

		/// <summary>
		/// Updates the stored tip list.
		/// </summary>
		cat.ICATCommand<IEnumerable<StoredTip>> SetStoredTips { get; }

		/// <summary>
		/// Gets the number of tips stored in the meter.
		/// </summary>
		int StoredTipCapacity { get; }

		/// <summary>
		/// User-assigned name shown for this meter.
		/// </summary>
		string Label { get; }

		/// <summary>
		/// The full device ID.  For PC-OPM it returns the model string.  For PC-OPW it is formatted as [type] SF500PB [model] [serial number].
		/// </summary>
		new string UniqueID { get; }

		/// <summary>
		/// Factory date read from the device.
		/// </summary>
		DateTime ManufacturingDate { get; }

		/// <summary>
		/// How the device is attached, for example USB or Bluetooth.
		/// </summary>
		ConnectionType ConnectionMode { get; }

		/// <summary>
		/// Starts touch-screen calibration on the device.
		/// </summary>
		cat.ICATCommand StartScreenCalibration { get; }

		/// <summary>
		/// shuts down the device (AOCU), so that it is offline until cycled power.
		/// </summary>
		void Reset();
	}
}
