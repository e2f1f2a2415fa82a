/*
 * Keeps a set of USB serial ports keyed by port name. Poll asks FindPorts for the present ports,
 * compares them with the set under the lock, and then raises arrival and removal events outside
 * it. Poll runs once in the constructor and then on a timer thread every PollIntervalMS, until
 * Dispose stops the timer. Each change is raised both as the EventArgs-style public event and as
 * the IDiscovery event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;

using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication.Discovery
{
	/// <summary>
	/// A serial port of a USB device.
	/// </summary>
	public class COMPortInfo
	{
		public COMPortInfo(string portName, HardwareID hardwareID)
		{
			PortName = portName;
			HardwareID = hardwareID;
		}

		public string PortName { get; private set; }
		public HardwareID HardwareID { get; private set; }

		public override string ToString()
		{
			return PortName + " " + HardwareID;
		}
	}

	/// <summary>
	/// Finds the serial ports (USB CDC) of USB devices with the given hardware ids, through
	/// WMI, and looks again every two seconds for ports that came or went.
	/// </summary>
	public class USBCOMPortDiscovery : IDiscovery<COMPortInfo>, IDisposable
	{
		private static readonly ILogger Logger = LoggingService.GetLogger(typeof(USBCOMPortDiscovery));
		/// <summary>
		/// Pulls the port name out of a device name, so a name ending in "(COM7)" gives COM7.
		/// </summary>
		private static readonly Regex PortRegex = new Regex(@"\((COM\d+)\)", RegexOptions.Compiled);
		private const int PollIntervalMS = 2000;

		private readonly HashSet<HardwareID> _hardwareIDs;
		private readonly Dictionary<string, COMPortInfo> _ports = new Dictionary<string, COMPortInfo>();
		private readonly object _lock = new object();
		private Timer _timer;
		private EventHandler45<COMPortInfo> _arrived45;
		private EventHandler45<COMPortInfo> _removed45;

		public USBCOMPortDiscovery(IEnumerable<HardwareID> hardwareIDs)
		{
			_hardwareIDs = new HashSet<HardwareID>(hardwareIDs);
			// This first poll runs before any handler can subscribe, so ports present at
			// construction are seen only through GetAvailableItems.
			Poll(null);
			_timer = new Timer(Poll, null, PollIntervalMS, PollIntervalMS);
		}

		public event EventHandler<DiscoveryEventArgs<COMPortInfo>> ItemArrived;
		public event EventHandler<DiscoveryEventArgs<COMPortInfo>> ItemRemoved;

		event EventHandler45<COMPortInfo> IDiscovery<COMPortInfo>.ItemArrived { add { _arrived45 += value; } remove { _arrived45 -= value; } }
		event EventHandler45<COMPortInfo> IDiscovery<COMPortInfo>.ItemRemoved { add { _removed45 += value; } remove { _removed45 -= value; } }

		public IEnumerable<COMPortInfo> GetAvailableItems()
		{
			lock (_lock)
				return _ports.Values.ToArray();
		}

		/// <summary>
		/// Reads the present ports of the wanted devices from WMI (Windows only; elsewhere none).
		/// </summary>
		private List<COMPortInfo> FindPorts()
		{
			var result = new List<COMPortInfo>();
			try
			{
				using (var searcher = new ManagementObjectSearcher("SELECT Name, DeviceID FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
				{
					foreach (ManagementBaseObject obj in searcher.Get())
					{
						var name = obj["Name"] as string;
						var deviceID = obj["DeviceID"] as string;
						HardwareID id;
						// Entries whose DeviceID does not parse as a HardwareID are skipped.
						if (name == null || !HardwareID.TryParse(deviceID, out id))
							continue;
						var m = PortRegex.Match(name);
						if (m.Success && IsWanted(id))
							result.Add(new COMPortInfo(m.Groups[1].Value, id));
					}
				}
			}
			catch (Exception ex)
			{
				// On any failure, such as WMI being absent, the error is logged at debug level and
				// the ports found so far are returned.
				Logger.Debug("Cannot list USB serial ports: {0}", ex.Message);
			}
			return result;
		}

		private bool IsWanted(HardwareID id)
		{
			// An id without interface number matches every interface of the device; (0, 0) matches every port.
			return _hardwareIDs.Contains(id) || _hardwareIDs.Contains(new HardwareID(id.VID, id.PID))
				|| _hardwareIDs.Contains(new HardwareID(0, 0));
		}

		private void Poll(object state)
		{
			var found = FindPorts();
			List<COMPortInfo> arrived = new List<COMPortInfo>(), removed = new List<COMPortInfo>();
			lock (_lock)
			{
				// A port already known by name is kept as it is, even if its HardwareID now
				// differs.
				foreach (var info in found.Where(p => !_ports.ContainsKey(p.PortName)))
				{
					_ports[info.PortName] = info;
					arrived.Add(info);
				}
				// The keys are copied with ToArray because the loop removes entries from _ports.
				foreach (var name in _ports.Keys.Except(found.Select(p => p.PortName)).ToArray())
				{
					removed.Add(_ports[name]);
					_ports.Remove(name);
				}
			}
			// Events are raised after the lock is released, so handlers may call
			// GetAvailableItems.
			foreach (var info in arrived)
				Raise(ItemArrived, _arrived45, info, DiscoveryEventType.ItemArrived);
			foreach (var info in removed)
				Raise(ItemRemoved, _removed45, info, DiscoveryEventType.ItemRemoved);
		}

		private void Raise(EventHandler<DiscoveryEventArgs<COMPortInfo>> handler, EventHandler45<COMPortInfo> handler45, COMPortInfo info, DiscoveryEventType type)
		{
			if (handler != null)
				handler(this, new DiscoveryEventArgs<COMPortInfo>(info, type));
			if (handler45 != null)
				handler45(this, info);
		}

		public void Dispose()
		{
			// Exchange lets only the first Dispose call get the timer, so the timer is disposed
			// once.
			var timer = Interlocked.Exchange(ref _timer, null);
			if (timer != null)
				timer.Dispose();
		}
	}
}
