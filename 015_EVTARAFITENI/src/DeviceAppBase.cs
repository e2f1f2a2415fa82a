/*
 * Common base for apps on an ENI device. It keeps the app's name, support flag, parent host and
 * interface, and works out once whether the name is a known app. Selection state and the cached
 * last error come from the parent host, with fallbacks when there is no parent.
 */
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using log4net;

namespace EVTARA.FIT.ENI
{
	public class DeviceAppBase : DeviceHostBase, IDeviceApp
	{
		protected const int TIMEOUT_DEFAULT = 5000;

		protected string _name;
		protected bool _isSupported;
		protected ENIDeviceHost _parentDevice;
		protected ENIDeviceInterface _eniDevInt;
		protected ILog Logger;

		bool _isKnown;

		public DeviceAppBase (ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface, string name, bool isSupported)
			: base (deviceInterface)
		{
			_name = name;
			Logger = LogManager.GetLogger (GetLoggerName ());
			_isSupported = isSupported;
			_parentDevice = parentDevice;
			_eniDevInt = deviceInterface;

			// Matched once, ignoring case, against KnownDeviceApps.All, so "pon" counts as known.
			// Unknown is left out of All, so that name reports false.
			_isKnown = KnownDeviceApps.All.FirstOrDefault (n => n.EqualsIgnoreCase (name)) != null;
		}

		public string Name {
			get {
				return _name;
			}
		}

		public bool IsSupported {
			get {
				return _isSupported;
			}
		}

		public bool IsSelected {
			get {
				// This asks the parent on every read. With no parent, or for an unsupported app,
				// it is false without a query.
				return _parentDevice != null && _isSupported && _parentDevice.GetSelectedAppName().EqualsIgnoreCase(Name);
			}
		}

		public bool IsKnown {
			get {
				return _isKnown;
			}
		}

		protected virtual string GetLoggerName ()
		{
			return GetType ().Name;
		}

		protected ErrorInfo LastErrorCached {
			get {
				if (_parentDevice != null) {
					return _parentDevice.LastErrorCached;
				}
				return ErrorInfo.Unknown;
			}
		}
	}
}
