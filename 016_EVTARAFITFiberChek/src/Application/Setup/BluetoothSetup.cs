/*
 * Backs the Bluetooth page of software setup: it lists paired devices, scans for unpaired ones and
 * runs pair and unpair actions through commands. The scan, pair and unpair actions each hand the
 * blocking Bluetooth call to a thread-pool worker, then wait on a handle before rebuilding the
 * bound collections on the calling thread. Arrival or removal events from the discovery service
 * are marshalled back to refresh the IsConnected flag on every live ObservableBluetoothDeviceInfo.
 * ObservableBluetoothDeviceInfo keeps a static registry of its instances so that Windows in-range
 * events can raise name and connection change notifications. It also builds a display name that
 * inserts a type segment into recognised serial-number patterns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using EVTARA.FIT.USBPowerMeter;
using BluetoothStream = EVTARA.FIT.Communication.Streams.BluetoothStream;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public class BluetoothSetup : SetupGroup, IBluetoothSetup, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by all instances and created by whichever constructor runs first, so later
		/// instances reuse the first factory's loggers.
		/// </summary>
		private static ILogger Logger;
		private static ILogger CommandLogger;

		private IBluetoothDiscovery			_deviceMgr;
		private IOPMDevHostDiscovery		_opmDevHostDisco;
		private IThreadMarshaller			_threadMarshaller;
		private EVTARA.FIT.Applications.INotificationService		_noteSvc;

		/// <summary>
		/// Writable backing lists; the public properties expose them only through read-only
		/// wrappers, so all changes go through this class.
		/// </summary>
		private ObservableCollection<BluetoothDeviceInfo> _availableUnpairedDevices;
		private ObservableCollection<BluetoothDeviceInfo> _allPairedDevices;

		private CATActionCommand _scanForDevicesCmd;
		private CATActionCommand<BluetoothDeviceInfo> _pairAndConnectCmd;
		private CATActionCommand<BluetoothDeviceInfo> _unpairDeviceCmd;

		private bool _isScanningForDevices;

		/// <summary>
		/// Makes the paired-device list load only once, on the first time the page is selected.
		/// </summary>
		private bool _initializedPairedDevices;


		public BluetoothSetup(IBluetoothDiscovery deviceMgr, IOPMDevHostDiscovery opmDevHostDisco, INotificationService noteSvc, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base(new LocalizedString("Bluetooth"), eventScope, loggerFactory
				, DotNetCommons.MiscUtils.FullName(EventIDs.Window.SoftwareSetupPreviewClosed)
				, DotNetCommons.MiscUtils.FullName(EventIDs.Window.SoftwareSetupClosed)
			)
        {
			if (Logger == null)
			{
				Logger = loggerFactory.CreateLogger("BluetoothSetup");
				CommandLogger = loggerFactory.CreateLogger("BluetoothSetup.Command");
			}

			_deviceMgr = deviceMgr;
			_opmDevHostDisco = opmDevHostDisco;
			_threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
			_noteSvc = noteSvc;

			_availableUnpairedDevices = new ObservableCollection<BluetoothDeviceInfo>();
			_allPairedDevices = new ObservableCollection<BluetoothDeviceInfo>();

			this.AvailableUnpairedDevices = new ReadOnlyObservableCollection<BluetoothDeviceInfo>(_availableUnpairedDevices);
			this.AllPairedDevices = new ReadOnlyObservableCollection<BluetoothDeviceInfo>(_allPairedDevices);

			// Create commands
			_scanForDevicesCmd = new CATActionCommand(this, "ScanForDevices", new Action(this.ScanForDevicesImpl), CommandLogger);
			_pairAndConnectCmd = new CATActionCommand<BluetoothDeviceInfo>(this, "PairAndConnect", new Action<BluetoothDeviceInfo>(this.PairAndConnectImpl), CommandLogger);
			_unpairDeviceCmd = new CATActionCommand<BluetoothDeviceInfo>(this, "UnpairDevice", new Action<BluetoothDeviceInfo>(this.UnpairDeviceImpl), CommandLogger);
			
			// Hook to events for device connect/disconnect
			_deviceMgr.ItemArrived += new EventHandler45<BluetoothStream>(deviceMgr_ItemArrived);
			// Both arrival and removal are routed to the same handler, which does a full refresh
			// rather than acting on the single stream.
			_deviceMgr.ItemRemoved += new EventHandler45<BluetoothStream>(deviceMgr_ItemArrived);
		}

		private void deviceMgr_ItemArrived(object sender, BluetoothStream e)
		{
			// The event can come from any thread, so the refresh is queued to the marshaller's
			// thread before it touches bound objects.
			_threadMarshaller.InvokeAsync(new Action(this.RefreshIsConnectedProperties));
		}

		private void RefreshIsConnectedProperties()
		{
			// Keyed by address for lookup; two entries with the same address would make
			// ToDictionary throw.
			var connectedBTDevs = _deviceMgr.GetAvailablePairedDevices().ToDictionary(bdi => bdi.DeviceAddress);

			// Walks every live instance, not just those in this page's lists, so devices in both
			// collections get updated.
			foreach (ObservableBluetoothDeviceInfo bdi in ObservableBluetoothDeviceInfo.Instances)
			{
				bdi.IsConnected = connectedBTDevs.ContainsKey(bdi.DeviceAddress);
			}
		}

        public static bool MachineSupportsBluetooth
        {
            // True when at least one local radio is reported.
            get { return BluetoothRadio.AllRadios.Count() > 0; }
        }

		#region IBluetoothSetup Members

		public override void CommitChanges()
		{
		}

		protected override void OnIsSelectedChanged()
		{
			// Deferring the load until first selection keeps a possibly slow paired-device query
			// off page construction.
			if (IsSelected && !_initializedPairedDevices)
			{
				_initializedPairedDevices = true;

				// Grab the devices
				foreach (BluetoothDeviceInfo bdi in _deviceMgr.GetAllPairedDevices())
				{
					_allPairedDevices.Add(new ObservableBluetoothDeviceInfo(bdi.DeviceAddress));
				}

				// New instances start with IsConnected false, so they need a refresh right after
				// they are added.
				this.RefreshIsConnectedProperties();
			}
			
		}


		/// <summary>
		/// Runs when the ScanForDevices command executes and blocks its caller until the background
		/// scan finishes, which can take about ten seconds when nothing is found.
		/// </summary>
		private void ScanForDevicesImpl()
		{
			BusyItem busy = _noteSvc.PostBusyItem("BluetoothSetup.ScanForDevices");
			this.IsScanningForDevices = true;

			PseudoWaitHandle waitHandle = new PseudoWaitHandle();
			// Starts empty so the list below is well defined; the worker replaces it before the
			// handle is set.
			IEnumerable<BluetoothDeviceInfo> devices = new BluetoothDeviceInfo[0];
			ThreadPool.QueueUserWorkItem(o =>
			{
				devices = this.BackgroundScanForDevices();
				waitHandle.Set();
			});
			// Waiting here means the collection is cleared and refilled on the caller's thread,
			// not on the pool thread.
			waitHandle.WaitOne();

			// Update the collection
			_availableUnpairedDevices.Clear();

			foreach (BluetoothDeviceInfo bdi in devices)
			{
				_availableUnpairedDevices.Add(new ObservableBluetoothDeviceInfo(bdi.DeviceAddress));
			}

			busy.Dismiss();

			this.IsScanningForDevices = false;
		}

		/// <summary>
		/// Polls back to back, merging wireless discovery with addresses read from USB-attached
		/// meters, and stops after the first round that finds anything. If nothing is found, it
		/// returns an empty list once ten seconds have passed. The set drops duplicates when both
		/// sources report the same address.
		/// </summary>
		private IEnumerable<BluetoothDeviceInfo> BackgroundScanForDevices()
		{
			DateTime start = DateTime.Now;
			ISet<BluetoothAddress> foundDevs = new HashSet<BluetoothAddress>();

			do
			{
				foundDevs.AddRange(_deviceMgr.GetAvailableUnpairedDevices().Select(d => d.DeviceAddress));
				foundDevs.AddRange(GetBTDevicesFromUSB());

				// Results from the first successful round are returned as they are; later rounds
				// are not run.
				if (foundDevs.Count > 0)
					break;
			}
			while ((DateTime.Now - start).TotalSeconds < 10);

			return foundDevs.Select(a => new BluetoothDeviceInfo(a)).ToList();
		}

		/// <summary>
		/// Gets Bluetooth addresses from meters plugged in over USB. A host counts only when it
		/// reports an installed module, returns module info and has an address that parses. Any
		/// failed step skips that host without an error.
		/// </summary>
		private IEnumerable<BluetoothAddress> GetBTDevicesFromUSB()
		{
			List<BluetoothAddress> foundDevs = new List<BluetoothAddress>();
			
			//find all PowerCheks over USB connected
			foreach (PowerChekDeviceHost host in _opmDevHostDisco.GetAvailableItems().OfType<PowerChekDeviceHost>().Where(d => d.ConnectionMode == ConnectionType.USB))
			{
				//read over USB what BT module is in it, if any, and what MAC address it is.
				PowerChekBluetoothStatus btStatus;
				if (host.GetBluetoothStatus(out btStatus) && btStatus == PowerChekBluetoothStatus.Installed)
				{
					PowerChekBTModuleInfo btInfo;
					if (host.GetBTModuleInfo(out btInfo) && btInfo != null)
					{
						BluetoothAddress btAddr;
						if (BluetoothAddress.TryParse(btInfo.DeviceAddress, out btAddr))
						{
							foundDevs.Add(btAddr);
						}
					}
				}
			}

			// Already-paired addresses are filtered out so the scan list shows only devices that
			// still need pairing. This relies on _allPairedDevices, which is filled only after the
			// page has been selected.
			if (foundDevs.Count > 0)
			{
				//remove devs already paired.
				foreach (BluetoothDeviceInfo bt in _allPairedDevices)
				{
					// List.Remove drops only the first matching entry.
					foundDevs.Remove(bt.DeviceAddress);
				}
			}

			return foundDevs;
		}

		/// <summary>
		/// Pairs on a pool thread and blocks until it finishes. On success it rebuilds the paired
		/// list from the discovery service rather than adding a single entry, so the list matches
		/// what the system reports.
		/// </summary>
		private void PairAndConnectImpl(BluetoothDeviceInfo deviceInfo)
		{
			BusyItem busy = _noteSvc.PostBusyItem("BluetoothSetup.PairAndConnect");

			PseudoWaitHandle waitHandle = new PseudoWaitHandle();
			bool success = false;
			ThreadPool.QueueUserWorkItem(o =>
				{
					success = _deviceMgr.PairAndConnect(deviceInfo);
					waitHandle.Set();
				});
			waitHandle.WaitOne();

			if (success)
			{
				// Update the collection
				_availableUnpairedDevices.Remove(deviceInfo);
				_allPairedDevices.Clear();
				foreach (BluetoothDeviceInfo bd in _deviceMgr.GetAllPairedDevices())
				{
					_allPairedDevices.Add(new ObservableBluetoothDeviceInfo(bd.DeviceAddress));
				}
			}

			// Runs even on failure, because a partial attempt may still have changed connection
			// state.
			this.RefreshIsConnectedProperties();

			busy.Dismiss();

			// Telemetry records the device name and the outcome as the string "true" or "false".
			var details = new Dictionary<string, string>() { { "device", deviceInfo.DeviceName }, { "success", success ? "true" : "false" } };
			ActivityMonitor.Instance.TrackEvent("Device Setup", "Pair and Connect BTh", details);
		}

		private void UnpairDeviceImpl(BluetoothDeviceInfo deviceInfo)
		{
			// Name and connection state are read before unpairing, so the telemetry and the rescan
			// decision reflect the state before the change.
			string deviceName = deviceInfo.DeviceName;
			bool connected = deviceInfo.Connected;

			BusyItem busy = _noteSvc.PostBusyItem("BluetoothSetup.UnpairDevice");

			PseudoWaitHandle waitHandle = new PseudoWaitHandle();
			ThreadPool.QueueUserWorkItem(o =>
				{
					_deviceMgr.UnpairDevice(deviceInfo);
					waitHandle.Set();
				});
			waitHandle.WaitOne();

			// Update the collection
			_allPairedDevices.Clear();
			foreach (BluetoothDeviceInfo bd in _deviceMgr.GetAllPairedDevices())
			{
				_allPairedDevices.Add(new ObservableBluetoothDeviceInfo(bd.DeviceAddress));
			}

			this.RefreshIsConnectedProperties();

			busy.Dismiss();

			// A device that was connected before unpairing triggers a rescan through the command,
			// so it can show up again in the unpaired list.
			if (connected)
			{
				_scanForDevicesCmd.Execute();
			}

			var details = new Dictionary<string, string>() { { "device", deviceName} };
			ActivityMonitor.Instance.TrackEvent("Device Setup", "Unpair BTh", details);
		}

		/// <summary>
		/// Detaches the discovery handlers after base cleanup. Removing a newly built delegate
		/// works because delegate equality compares target and method.
		/// </summary>
		public override void DoFinalClose(bool changesCommitted)
		{
			base.DoFinalClose(changesCommitted);

			if (_deviceMgr != null)
			{
				_deviceMgr.ItemArrived -= new EventHandler45<BluetoothStream>(deviceMgr_ItemArrived);
				_deviceMgr.ItemRemoved -= new EventHandler45<BluetoothStream>(deviceMgr_ItemArrived);
			}
		}

		#endregion

		#region IBluetoothSetup Members

		public ReadOnlyObservableCollection<BluetoothDeviceInfo> AvailableUnpairedDevices
		{
			get;
			private set;
		}

		public ReadOnlyObservableCollection<BluetoothDeviceInfo> AllPairedDevices
		{
			get;
			private set;
		}

		public ICATCommand ScanForDevices
		{
			get { return _scanForDevicesCmd; }
		}

		public ICATCommand<BluetoothDeviceInfo> PairAndConnect
		{
			get { return _pairAndConnectCmd; }
		}

		public ICATCommand<BluetoothDeviceInfo> UnpairDevice
		{
			get { return _unpairDeviceCmd; }
		}

		public bool IsScanningForDevices
		{
			get
			{
				return _isScanningForDevices;
			}
			private set
			{
				// Raises a change notification only on a real transition.
				if (_isScanningForDevices != value)
				{
					_isScanningForDevices = value;
					NotifyPropertyChanged("IsScanningForDevices");
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// A device-info object that raises property-change notifications and tracks a display name and
	/// an app-side connection flag.
	/// </summary>
	internal class ObservableBluetoothDeviceInfo : BluetoothDeviceInfo, INotifyPropertyChanged
	{
		/// <summary>
		/// Every instance adds itself here on construction; the static InRange handler walks this
		/// collection to find matching addresses.
		/// </summary>
		private static WeakReferenceCollection<ObservableBluetoothDeviceInfo> _Instances;
		internal static IEnumerable<ObservableBluetoothDeviceInfo> Instances
		{
			get { return _Instances; }
		}

		/// <summary>
		/// Subscribes once per process to Windows Bluetooth in-range events, so every instance
		/// shares a single subscription.
		/// </summary>
		static ObservableBluetoothDeviceInfo()
		{
            _Instances = new WeakReferenceCollection<ObservableBluetoothDeviceInfo>();

			// Hook up windows bluetooth events
			BluetoothWin32Events btEvents = BluetoothWin32Events.GetInstance();
			btEvents.InRange += new EventHandler<BluetoothWin32RadioInRangeEventArgs>(btEvents_InRange);
		}

		private static void btEvents_InRange(object sender, BluetoothWin32RadioInRangeEventArgs e)
		{
			// Each gained state is checked separately, so one event can trigger both a name
			// refresh and a connection refresh for the same device.
			if ((e.GainedStates & BluetoothDeviceInfoProperties.Name) != 0)
			{
				foreach (ObservableBluetoothDeviceInfo bdi in _Instances)
				{
					if (bdi.DeviceAddress == e.Device.DeviceAddress)
						bdi.OnNameUpdated();
				}
			}

			if ((e.GainedStates & BluetoothDeviceInfoProperties.Connected) != 0)
			{
				foreach (ObservableBluetoothDeviceInfo bdi in _Instances)
				{
					if (bdi.DeviceAddress == e.Device.DeviceAddress)
						bdi.OnConnectedUpdated();
				}
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		public ObservableBluetoothDeviceInfo(BluetoothAddress address)
			: base(address)
		{
			_Instances.Add(this);

			this.DisplayName = FixName(base.DeviceName);
		}

		/// <summary>
		/// Refreshes from the system and notifies only when the name actually changed; DisplayName
		/// is then recomputed from the new name.
		/// </summary>
		void OnNameUpdated()
		{
			string oldName = base.DeviceName;

			base.Refresh();

			if (base.DeviceName != oldName)
			{
				this.NotifyPropertyChanged("DeviceName");

				this.DisplayName = FixName(base.DeviceName);
			}
		}

		/// <summary>
		/// Matches names ending in a letter A to L, four digits, a dash and four digits, and
		/// inserts a segment before the last four digits. The segment is "9100-" when the name
		/// starts with "FiberChek" and "0893-" otherwise. For example, "FiberChek B1234-5678"
		/// becomes "FiberChek B1234-9100-5678".
		/// </summary>
		private static string FixName(string name)
		{
			if (Regex.IsMatch(name, "[A-L][0-9]{4}-[0-9]{4}$"))
			{
				string cableType = "0893-";
				if (name.StartsWith("FiberChek"))
				{
					cableType = "9100-";
				}

				return name.Insert(name.Length - 4, cableType);
			}

			return name;
		}

		/// <summary>
		/// Same refresh-and-compare approach as the name update, notifying on "Connected" only when
		/// the system's value changed.
		/// </summary>
		void OnConnectedUpdated()
		{
			bool oldConnected = base.Connected;

			base.Refresh();

			if (base.Connected != oldConnected)
			{
				this.NotifyPropertyChanged("Connected");
			}
		}

		private string _displayName;
		public string DisplayName
		{
			get { return _displayName; }
			private set
			{
				if (_displayName != value)
				{
					_displayName = value;
					NotifyPropertyChanged("DisplayName");
				}
			}
		}
		
		private bool _isConnected;
		/// <summary>
		/// Set from BluetoothSetup by comparing addresses against the available paired devices; it
		/// is kept separate from the base Connected value.
		/// </summary>
		public bool IsConnected
		{
			get { return _isConnected; }
			internal set
			{
				if (_isConnected != value)
				{
					_isConnected = value;
					this.NotifyPropertyChanged("IsConnected");
				}
			}
		}
	}
}
