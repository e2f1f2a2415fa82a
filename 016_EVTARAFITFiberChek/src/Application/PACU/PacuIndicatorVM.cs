/*
 * Exposes the connection state, Wi-Fi state, battery level and name of the first PACU device in
 * the device manager's list, for binding. Once the manager arrives through the container callback,
 * any change to its AvailableDevices collection re-selects the first entry. Switching devices
 * replays the three tracked property names, so every derived value is refreshed. The battery
 * percentage is mapped onto a 0 to 5 bar level and is also exposed as the raw value.
 */
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Communication;

using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.Application.PACU
{
	public class PacuIndicatorVM : INotifyPropertyChanged
	{
		private IPacuDeviceManager _deviceMgr;
		
		public PacuIndicatorVM(IUnityContainer container)
		{
			// SetPacuDeviceMgr is passed to the container as the callback that receives the
			// manager; until it runs, _deviceMgr is null and no device is tracked.
			container.ResolveExistingOrCallBack<IPacuDeviceManager>(SetPacuDeviceMgr);
		}

		private void SetPacuDeviceMgr(IPacuDeviceManager mgr)
		{
			_deviceMgr = mgr;
			((INotifyCollectionChanged)_deviceMgr.AvailableDevices).CollectionChanged += availableDevices_CollectionChanged;
			// Takes the current first device right away, because the collection handler only fires
			// on later changes.
			ConnectedDevice = _deviceMgr.AvailableDevices.FirstOrDefault();

		}

		private void availableDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any change to the collection re-selects the first device, which is null when the
			// list is empty.
			ConnectedDevice = _deviceMgr.AvailableDevices.FirstOrDefault();
		}

		private IPacuDevice _connectedDevice;
		private IPacuDevice ConnectedDevice
		{
			get
			{
				return _connectedDevice;
			}
			set
			{
				if ( _connectedDevice != value )
				{
					_connectedDevice = value;

					if ( _connectedDevice != null )
					{
						_connectedDevice.PropertyChanged += connectedDevice_PropertyChanged;
					}

					// Replaying these three names refreshes every derived property; with no device
					// this resets them to 0 bars, value 0, an empty name and disconnected.
					connectedDevice_PropertyChanged(null, new PropertyChangedEventArgs("BatteryLevel"));
					connectedDevice_PropertyChanged(null, new PropertyChangedEventArgs("DisplayName"));
					connectedDevice_PropertyChanged(null, new PropertyChangedEventArgs("ConnectionType"));
				}
			}
		}

		private void connectedDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch ( e.PropertyName )
			{
				case "BatteryLevel":
					int batteryValue = 0;
					if ( _connectedDevice != null )
					{
						batteryValue = _connectedDevice.BatteryLevel;
					}

					BatteryLevel level;
					// Uses strict thresholds in steps of 20: 85 gives 5 bars, 80 gives 4, 21 gives
					// 2, 20 gives 1, and 0 or below gives 0 bars.
					if ( batteryValue > 80 )
					{
						level = BatteryLevel._5Bars;
					}
					else if ( batteryValue > 60 )
					{
						level = BatteryLevel._4Bars;
					}
					else if ( batteryValue > 40 )
					{
						level = BatteryLevel._3Bars;
					}
					else if ( batteryValue > 20 )
					{
						level = BatteryLevel._2Bars;
					}
					else if ( batteryValue > 0 )
					{
						level = BatteryLevel._1Bars;
					}
					else
					{
						level = BatteryLevel._0Bars;
					}

					BatteryLevel = level;
					BatteryValue = batteryValue;
					break;

				case "DisplayName":
					string name = "";
					if ( _connectedDevice != null )
					{
						name = _connectedDevice.DisplayName;
					}
					DisplayName = name;
					break;

				case "ConnectionType":
					IsConnected = _connectedDevice != null;
					// HasFlag tests the WiFi bit, so a connection type that combines WiFi with
					// another flag still counts as Wi-Fi.
					IsWifiConnected = _connectedDevice != null && _connectedDevice.ConnectionType.HasFlag(ConnectionType.WiFi);
					break;

				default:
					break;
			}
		}

		private bool _isConnected;
		public bool IsConnected
		{
			get
			{
				return _isConnected;
			}
			private set
			{
				if ( _isConnected != value )
				{
					_isConnected = value;
					NotifyPropertyChanged("IsConnected");
				}
			}
		}

		private bool _isWifiConnected;
		public bool IsWifiConnected
		{
			get
			{
				return _isWifiConnected;
			}
			private set
			{
				if ( _isWifiConnected != value )
				{
					_isWifiConnected = value;
					NotifyPropertyChanged("IsWifiConnected");
				}
			}
		}

		private BatteryLevel _batteryLevel;
		public BatteryLevel BatteryLevel
		{
			get
			{
				return _batteryLevel;
			}
			set
			{
				if ( _batteryLevel != value )
				{
					_batteryLevel = value;
					NotifyPropertyChanged("BatteryLevel");
				}
			}
		}

		private int _batteryValue;
		public int BatteryValue
		{
			get
			{
				return _batteryValue;
			}
			set
			{
				if ( _batteryValue != value )
				{
					_batteryValue = value;
					NotifyPropertyChanged("BatteryValue");
				}
			}
		}

		private string _displayName;
		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				if ( _displayName != value )
				{
					_displayName = value;
					NotifyPropertyChanged("DisplayName");
				}
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			// Copying the handler to a local first means an unsubscribe on another thread between
			// the null check and the call cannot cause a null invocation.
			var thePropertyChanged = PropertyChanged;
			if ( thePropertyChanged != null )
			{
				thePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
	}
}
