/*
 * Bluetooth pairing contract: separate observable lists of unpaired devices found and of all
 * paired devices, a scan command with an in-progress flag, and commands to pair-and-connect or
 * unpair a given BluetoothDeviceInfo, with property change notification.
 */
using cat = EVTARA.FIT.Applications.Commanding;
using System.ComponentModel;
using System.Collections.ObjectModel;
using InTheHand.Net.Sockets;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public interface IBluetoothSetup : INotifyPropertyChanged
	{
		ReadOnlyObservableCollection<BluetoothDeviceInfo> AvailableUnpairedDevices { get; }

		ReadOnlyObservableCollection<BluetoothDeviceInfo> AllPairedDevices { get; }

		cat.ICATCommand ScanForDevices { get; }

		cat.ICATCommand<BluetoothDeviceInfo> PairAndConnect { get; }

		cat.ICATCommand<BluetoothDeviceInfo> UnpairDevice { get; }

		bool IsScanningForDevices { get; }
	}
}
