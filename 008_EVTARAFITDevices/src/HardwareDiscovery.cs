/*
 * Lists the present Plug and Play devices whose WMI DeviceID parses to a wanted hardware id, and
 * reports arrivals and removals by comparing successive lists. GetAvailableDevices runs the WMI
 * query and replaces the _present snapshot, which is keyed by DeviceID. Once
 * InitializeNotification has started a watcher, each device change event runs Rescan. Rescan
 * compares the old snapshot with a fresh query and raises DeviceArrived or DeviceRemoved for each
 * difference. Call GetAvailableDevices first to set the baseline; otherwise _present starts empty
 * and the first change reports every wanted device as arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// A present device (a WMI Win32_PnPEntity) with one of the wanted hardware ids.
	/// </summary>
	public class HardwareDiscoveryInfo
	{
		public HardwareDiscoveryInfo(HardwareID hardwareID, ManagementBaseObject wmiObject)
		{
			HardwareID = hardwareID;
			WMIObject = wmiObject;
		}

		public HardwareID HardwareID { get; private set; }
		public ManagementBaseObject WMIObject { get; private set; }

		internal string DeviceID { get { return WMIObject["DeviceID"] as string; } }
	}

	/// <summary>
	/// Says which device arrived or was removed.
	/// </summary>
	public class HardwareDiscoveryEventArgs : EventArgs
	{
		public HardwareDiscoveryEventArgs(HardwareDiscoveryInfo item, DiscoveryEventType eventType)
		{
			Item = item;
			EventType = eventType;
		}

		public HardwareDiscoveryInfo Item { get; private set; }
		public DiscoveryEventType EventType { get; private set; }
		public HardwareID HardwareID { get { return Item.HardwareID; } }
	}

	/// <summary>
	/// Finds the present devices with the wanted hardware ids through WMI (Windows only) and,
	/// after <see cref="InitializeNotification"/>, raises an event when one arrives or is
	/// removed (WMI device change events).
	/// </summary>
	public class HardwareDiscovery : IDisposable
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(HardwareDiscovery));

		private readonly HashSet<HardwareID> _hardwareIDs = new HashSet<HardwareID>();
		/// <summary>
		/// Maps each DeviceID to the info from the last query; this is the baseline that Rescan
		/// compares against.
		/// </summary>
		private readonly Dictionary<string, HardwareDiscoveryInfo> _present = new Dictionary<string, HardwareDiscoveryInfo>();
		private ManagementEventWatcher _watcher;

		public HardwareDiscovery()
		{
		}

		public HardwareDiscovery(IEnumerable<HardwareID> hardwareIDs)
		{
			foreach (var id in hardwareIDs)
				_hardwareIDs.Add(id);
		}

		public event EventHandler<HardwareDiscoveryEventArgs> DeviceArrived;
		public event EventHandler<HardwareDiscoveryEventArgs> DeviceRemoved;

		public void AddHardwareID(HardwareID id)
		{
			lock (_hardwareIDs)
				_hardwareIDs.Add(id);
		}

		/// <summary>
		/// The present devices with a wanted hardware id.
		/// </summary>
		public IEnumerable<HardwareDiscoveryInfo> GetAvailableDevices()
		{
			var found = new List<HardwareDiscoveryInfo>();
			try
			{
				using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
				{
					foreach (ManagementBaseObject obj in searcher.Get())
					{
						HardwareID id;
						// A DeviceID without the VID/PID pattern is skipped, so it does not stop
						// the scan.
						if (HardwareID.TryParse(obj["DeviceID"] as string, out id) && IsWanted(id))
							found.Add(new HardwareDiscoveryInfo(id, obj));
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Debug("Cannot list devices: {0}", ex.Message);
			}
			// A failed query leaves found empty, so the snapshot is emptied too.
			lock (_present)
			{
				_present.Clear();
				foreach (var info in found)
					_present[info.DeviceID] = info;
			}
			return found;
		}

		private bool IsWanted(HardwareID id)
		{
			lock (_hardwareIDs)
				return _hardwareIDs.Contains(id) || _hardwareIDs.Contains(new HardwareID(id.VID, id.PID));
		}

		/// <summary>
		/// Starts watching for device changes.
		/// </summary>
		public void InitializeNotification()
		{
			if (_watcher != null)
				return;
			try
			{
				_watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent"));
				// The handler runs on the watcher's event thread, so DeviceArrived and
				// DeviceRemoved are raised there and not on the caller's thread.
				_watcher.EventArrived += (s, e) => Rescan();
				_watcher.Start();
			}
			catch (Exception ex)
			{
				Logger.Debug("Cannot watch devices: {0}", ex.Message);
				// Left null so that a later call can try again.
				_watcher = null;
			}
		}

		private void Rescan()
		{
			Dictionary<string, HardwareDiscoveryInfo> before;
			lock (_present)
				before = new Dictionary<string, HardwareDiscoveryInfo>(_present);
			// GetAvailableDevices also replaces _present, so the next change is compared against
			// this scan.
			var now = GetAvailableDevices().ToDictionary(i => i.DeviceID);
			foreach (var p in now.Where(p => !before.ContainsKey(p.Key)))
				Raise(DeviceArrived, p.Value, DiscoveryEventType.ItemArrived);
			foreach (var p in before.Where(p => !now.ContainsKey(p.Key)))
				Raise(DeviceRemoved, p.Value, DiscoveryEventType.ItemRemoved);
		}

		private void Raise(EventHandler<HardwareDiscoveryEventArgs> handler, HardwareDiscoveryInfo info, DiscoveryEventType type)
		{
			if (handler != null)
				handler(this, new HardwareDiscoveryEventArgs(info, type));
		}

		public void Dispose()
		{
			var watcher = _watcher;
			// Cleared before stopping, so a second Dispose finds nothing to stop.
			_watcher = null;
			if (watcher != null)
			{
				watcher.Stop();
				watcher.Dispose();
			}
		}
	}
}
