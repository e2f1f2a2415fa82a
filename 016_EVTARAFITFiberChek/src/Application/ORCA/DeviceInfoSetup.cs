/*
 * Presents read-only information and battery readings for one device, which may be an ORCA device,
 * a PACU device or a SCF microscope. The constructor stores the device in one of three fields. It
 * also decides, from the device family and firmware version, whether battery level and battery
 * status can be read. Load hands the work to the thread pool, where DoLoad takes a first battery
 * reading, starts the five-second poll timer and builds HardwareVersion. The identity and firmware
 * properties are read from the device on first access and cached. Selection changes start or stop
 * polling once loading has begun, and DoDispose stops and releases the timer.
 */
using System;
using System.Threading;
using System.Timers;

using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Application.PACU;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.SmartClassFiber;

using Timer = System.Timers.Timer;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	public class DeviceInfoSetup : SetupGroup
	{
		/// <summary>
		/// The constructor sets exactly one of these three fields; every Get helper and cached
		/// property checks them in the order ORCA, PACU, microscope.
		/// </summary>
		private IOrcaDevice _orcaDevice;
		private IPacuDevice _pacuDevice;
		private SCFMicroscope _dolphin;

		public DeviceInfoSetup(object device, IEventScope eventScope, ILoggerFactory loggerFactory)
			: base((LocalizedString)"Device Information", eventScope, loggerFactory, MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
		{
			// The type tests run in order, so an object implementing both IOrcaDevice and
			// IPacuDevice is kept only as an ORCA device.
			if ( device == null )
			{
				throw new ArgumentNullException("device");
			}
			else if ( device is IOrcaDevice )
			{
				_orcaDevice = (IOrcaDevice)device;
			}
			else if ( device is IPacuDevice )
			{
				_pacuDevice = (IPacuDevice)device;
			}
			else if ( device is SCFMicroscope )
			{
				_dolphin = (SCFMicroscope)device;
			}
			else
			{
				throw new ArgumentException("Unexpected device type: " + device.GetType().Name);
			}

			// The timer is created for every device type but started only when a battery flag is
			// true; DoDispose relies on it being non-null.
			_batteryPollTimer = new Timer(5000);
			_batteryPollTimer.Elapsed += batteryPollTimer_Elapsed;

			if ( _orcaDevice != null )
			{
				// Both flags default to false, so unlisted families and any microscope report no
				// battery data. Versions compare component by component; for Dragonfly, firmware
				// 1.6.1115.2702 or later enables battery info while status stays off.
				switch ( _orcaDevice.DeviceFamily )
				{
					case DeviceFamily.Dragonfly:
						this.SupportsBatteryInfo = _orcaDevice.DeviceFirmwareVersion >= new Version("1.6.1115.2702");
						this.SupportsBatteryStatus = false;
						break;

					case DeviceFamily.SidekickHD:
						this.SupportsBatteryInfo = this.SupportsBatteryStatus = false;
						break;

					case DeviceFamily.Feeney:
						this.SupportsBatteryInfo = this.SupportsBatteryStatus = _orcaDevice.DeviceFirmwareVersion >= new Version("1.3.571.2727");
						break;

					case DeviceFamily.Sidewinder:
						// Sidewinder family supports battery info, except Dragonfly ENI
						this.SupportsBatteryInfo = this.SupportsBatteryStatus = _orcaDevice.DeviceType != SCFDeviceType.DragonflyENI;
						break;

					default:
						// No battery support
						break;
				}
			}

			if ( _pacuDevice != null )
			{
				// PACU devices enable level and status together once their firmware is at least
				// the given version.
				this.SupportsBatteryInfo = this.SupportsBatteryStatus = _pacuDevice.CurrentFirmwareVersion >= new Version("1.3.153.2699");
			}

			IsLoaded = false;
		}

		/// <summary>
		/// Nothing happens until Load has begun, so selecting the group before loading never starts
		/// the timer; DoLoad starts it itself.
		/// </summary>
		protected override void OnIsSelectedChanged()
		{
			if ( this.IsLoaded || this.IsLoading )
			{
				if ( IsSelected )
				{
					if ( this.SupportsBatteryInfo || this.SupportsBatteryStatus )
					{
						// The immediate poll runs on the thread pool, so fresh values appear
						// without waiting 5000 ms for the first Elapsed event.
						ThreadPool.QueueUserWorkItem(_ => batteryPollTimer_Elapsed(null, null));
						_batteryPollTimer.Start();
					}
				}
				else
				{
					// Stop updating battery info as soon as we are told we're not selected
					_batteryPollTimer.Stop();
				}
			}
		}

		public override void Load()
		{
			if ( !IsLoaded )
			{
				IsLoading = true;

				// IsLoading is set before queuing, so OnIsSelectedChanged already reacts to
				// selection while DoLoad is still running.
				ThreadPool.QueueUserWorkItem(_ => DoLoad());
			}
		}

		private void DoLoad()
		{
			// Do an initial load of battery level so it is correct when the device setup window first shows
			if ( this.SupportsBatteryInfo || this.SupportsBatteryStatus )
			{
				batteryPollTimer_Elapsed(null, null);
				_batteryPollTimer.Start();
			}

			string hwVersion = GetHardwareVersion();
			string hwAssembly = GetHardwareAssembly();
			// An empty value, a whitespace value or the literal "N/A" counts as missing.
			bool hasHWVersion = !MiscUtils.IsNullOrWhiteSpace(hwVersion) && hwVersion != "N/A";
			bool hasHWAssembly = !MiscUtils.IsNullOrWhiteSpace(hwAssembly) && hwAssembly != "N/A";
			string hardwareVersion = "NA".Localize();
			// Combines the two parts: version "2" with assembly "5" gives "2.5", only assembly "5"
			// gives "0.5", only version "2" gives "2", and neither leaves the localized NA text.
			if ( hasHWVersion && hasHWAssembly )
			{
				hardwareVersion = hwVersion + "." + hwAssembly;
			}
			else if ( hasHWVersion && !hasHWAssembly )
			{
				hardwareVersion = hwVersion;
			}
			else if ( !hasHWVersion && hasHWAssembly )
			{
				hardwareVersion = "0." + hwAssembly;
			}
			HardwareVersion = hardwareVersion;

			// IsLoaded is set only after HardwareVersion is assigned, so a listener that sees
			// IsLoaded true also finds the version filled in.
			IsLoaded = true;
			IsLoading = false;
		}

		/// <summary>
		/// Serves both the timer's Elapsed event and direct calls with null arguments; sender and e
		/// are never read.
		/// </summary>
		private void batteryPollTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if ( this.SupportsBatteryInfo )
			{
				int? batPct = GetBatteryLevelPercent();
				// A missing or negative percentage keeps the previous BatteryLevelPercent rather
				// than overwriting it.
				if ( batPct.HasValue && batPct.Value >= 0 )
				{
					this.BatteryLevelPercent = batPct.Value;
				}

				double? batVolts = GetBatteryLevelVolts();
				if ( batVolts != null )
				{
					// Formats with three decimals in the main thread's culture, e.g. 3.7 becomes
					// "3.700", or "3,700" where a comma is the decimal separator.
					this.BatteryLevelVolts = string.Format(MainThread.CurrentCulture, "{0:f3}", batVolts.Value);
				}
			}

			if ( this.SupportsBatteryStatus )
			{
				string statusText = null;
				BatteryStatus? batStatus = GetBatteryStatus();
				if ( batStatus != null )
				{
					statusText = batStatus.Value.Localize();
				}
				// Unlike level and volts, status is assigned even when unavailable, so a null
				// reading clears the previously shown text.
				this.BatteryStatus = statusText;
			}
		}

		#region bound props

		private string _label;
		/// <summary>
		/// Returns the device's Label, not its serial number; the value is cached after the first
		/// non-null read.
		/// </summary>
		public string SerialNumber
		{
			get
			{
				if ( _label == null )
				{
					if ( _orcaDevice != null )
					{
						_label = _orcaDevice.Label;
					}
					else if ( _pacuDevice != null )
					{
						_label = _pacuDevice.Label;
					}
					else if ( _dolphin != null )
					{
						_label = _dolphin.Label;
					}
					else
					{
						_label = "NA".Localize();
					}
				}
				return _label;
			}
		}

		private string _serialNo;
		/// <summary>
		/// Returns the device's serial number. A microscope's value gets a "0x" prefix unless it
		/// already has one, e.g. "1A2B" becomes "0x1A2B".
		/// </summary>
		public string DeviceID
		{
			get
			{
				if ( _serialNo == null )
				{
					if ( _orcaDevice != null )
					{
						_serialNo = _orcaDevice.SerialNumber;
					}
					else if ( _pacuDevice != null )
					{
						_serialNo = _pacuDevice.SerialNumber;
					}
					else if ( _dolphin != null )
					{
						// Dolphin serial numbers are hex
						_serialNo = ((MicroscopeBase)_dolphin).SerialNumber;
						if ( _serialNo != null && !_serialNo.StartsWith("0x") )
						{
							_serialNo = "0x" + _serialNo;
						}
					}
					else
					{
						_serialNo = "NA".Localize();
					}
				}
				return _serialNo;
			}
		}

		private string _hardwareVersion;
		public string HardwareVersion
		{
			get
			{
				return _hardwareVersion;
			}
			private set
			{
				// Raises PropertyChanged only when the value actually changes; the battery
				// properties below follow the same pattern.
				if ( _hardwareVersion != value )
				{
					_hardwareVersion = value;
					NotifyPropertyChanged("HardwareVersion");
				}
			}

		}

		private string _firmwareVersion;
		/// <summary>
		/// Cached on first read. A device with no firmware version yields the literal "N/A" rather
		/// than the localized NA text used elsewhere.
		/// </summary>
		public string FirmwareVersion
		{
			get
			{
				if ( _firmwareVersion == null )
				{
					Version fwVersion = null;
					if ( _orcaDevice != null )
					{
						fwVersion = _orcaDevice.DeviceFirmwareVersion;
					}
					else if ( _pacuDevice != null )
					{
						fwVersion = _pacuDevice.CurrentFirmwareVersion;
					}
					else if ( _dolphin != null )
					{
						fwVersion = ((MicroscopeBase)_dolphin).CurrentFirmware;
					}

					if ( fwVersion != null )
					{
						_firmwareVersion = fwVersion.ToString();
					}
					else
					{
						_firmwareVersion = "N/A";
					}
				}
				return _firmwareVersion;
			}
		}

		public bool SupportsBatteryInfo { get; private set; }

		public bool SupportsBatteryStatus { get; private set; }

		private int _batteryLevelPercent;
		public int BatteryLevelPercent
		{
			get
			{
				return _batteryLevelPercent;
			}
			private set
			{
				if ( _batteryLevelPercent != value )
				{
					_batteryLevelPercent = value;
					NotifyPropertyChanged("BatteryLevelPercent");
				}
			}
		}

		private string _batteryLevelVolts;
		public string BatteryLevelVolts
		{
			get
			{
				return _batteryLevelVolts;
			}
			private set
			{
				if ( _batteryLevelVolts != value )
				{
					_batteryLevelVolts = value;
					NotifyPropertyChanged("BatteryLevelVolts");
				}
			}
		}

		private string _batteryStatus;
		public string BatteryStatus
		{
			get
			{
				return _batteryStatus;
			}
			private set
			{
				if ( _batteryStatus != value )
				{
					_batteryStatus = value;
					NotifyPropertyChanged("BatteryStatus");
				}
			}
		}
		#endregion

		public override void CommitChanges()
		{
			// device info can't be set on FW side
			// nothing to do here
		}

		/// <summary>
		/// Stops polling and releases the timer after base.DoDispose has run.
		/// </summary>
		protected override void DoDispose()
		{
			base.DoDispose();

			_batteryPollTimer.Stop();
			_batteryPollTimer.Dispose();
		}

		private string GetHardwareVersion()
		{
			if ( _orcaDevice != null )
			{
				return _orcaDevice.DeviceHardwareVersion;
			}
			else if ( _pacuDevice != null )
			{
				return _pacuDevice.HardwareVersion;
			}
			else if ( _dolphin != null )
			{
				return _dolphin.HardwareVersion;
			}
			return null;
		}

		private string GetHardwareAssembly()
		{
			if ( _orcaDevice != null )
			{
				return _orcaDevice.DeviceHardwareAssembly;
			}
			else if ( _pacuDevice != null )
			{
				return _pacuDevice.HardwareAssembly;
			}
			else if ( _dolphin != null )
			{
				return _dolphin.HardwareAssembly;
			}
			return null;
		}

		/// <summary>
		/// There is no microscope branch here or in the two getters below, so they return null for
		/// it; they are only called when a battery flag is true, which never happens for a
		/// microscope.
		/// </summary>
		private int? GetBatteryLevelPercent()
		{
			if( _orcaDevice != null )
			{
				return _orcaDevice.BatteryLevelPercent;
			}
			else if ( _pacuDevice != null )
			{
				return _pacuDevice.BatteryLevel;
			}
			return null;
		}

		private double? GetBatteryLevelVolts()
		{
			if ( _orcaDevice != null )
			{
				return _orcaDevice.BatteryLevelVolts;
			}
			else if ( _pacuDevice != null )
			{
				return _pacuDevice.BatteryLevelVolts;
			}
			return null;
		}

		private BatteryStatus? GetBatteryStatus()
		{
			if ( _orcaDevice != null )
			{
				return _orcaDevice.BatteryStatus;
			}
			else if ( _pacuDevice != null )
			{
				return _pacuDevice.BatteryStatus;
			}
			return null;
		}

		/// <summary>
		/// Polls every 5000 ms; with no synchronizing object set, Elapsed is raised on a
		/// thread-pool thread, the same kind of thread DoLoad runs on.
		/// </summary>
		private Timer _batteryPollTimer;
	}
}
