/*
 * Base for an app hosted on an ENI device. It stores the name, the support flag, the parent host
 * and the interface, and builds its own logger. IsSelected and LastErrorCached are answered by
 * asking the parent host, with a fallback when no parent is given.
 */
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using log4net;

namespace EVTARA.FIT.ENI
{
	public class DeviceAppBase : DeviceHostBase, IDeviceApp
	{
		#region Fields
		protected const int TIMEOUT_DEFAULT = 5000;

		protected string _name;
		protected bool _isSupported;
		protected ENIDeviceHost _parentDevice;
		protected ENIDeviceInterface _eniDevInt;
		protected ILog Logger;

		bool _isKnown;
		#endregion Fields

		public DeviceAppBase(ENIDeviceHost parentDevice, ENIDeviceInterface deviceInterface, string name, bool isSupported)
			: base(deviceInterface)
		{
			_name = name;
			// GetLoggerName is virtual and runs here before a derived constructor body, so an
			// override must not rely on fields of the derived class.
			Logger = LogManager.GetLogger(GetLoggerName());
			_isSupported = isSupported;
			_parentDevice = parentDevice;
			_eniDevInt = deviceInterface;

			_isKnown = KnownDeviceApps.All.FirstOrDefault(n => n.EqualsIgnoreCase(name)) != null;
		}

		public string Name { get { return _name; } }

		public bool IsSupported { get { return _isSupported; } }

		public bool IsSelected
		{
            get{ return (_parentDevice != null) && _isSupported && _parentDevice.GetSelectedAppName().EqualsIgnoreCase(Name);}
		}

		public bool IsKnown { get { return _isKnown; } }

		protected virtual string GetLoggerName()
		{
			return GetType().Name;
		}

		protected ErrorInfo LastErrorCached
		{
			get
			{
				if (_parentDevice != null)
				{
					return _parentDevice.LastErrorCached;
				}
				return ErrorInfo.Unknown;
			}
		}
	}
}
