using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Identifies a USB device model by vendor id, product id and, for composite devices, the
	/// interface number (MI).
	/// </summary>
	public struct HardwareID : IEquatable<HardwareID>
	{
		private static readonly Regex IDRegex = new Regex(@"VID_([0-9A-Fa-f]{4}).*?PID_([0-9A-Fa-f]{4})(?:.*?MI_([0-9A-Fa-f]{2}))?", RegexOptions.Compiled);

		/// <summary>
		/// The empty hardware id.
		/// </summary>
		public static readonly HardwareID None = new HardwareID();

		public HardwareID(int vid, int pid)
			: this(vid, pid, null)
		{
		}

		public HardwareID(int vid, int pid, string mi)
			: this()
		{
			VID = vid;
			PID = pid;
			MI = string.IsNullOrEmpty(mi) ? null : mi.ToUpperInvariant();
		}

		public int VID { get; private set; }
		public int PID { get; private set; }
		/// <summary>
		/// The interface number of a composite device (e.g. "00"), or null.
		/// </summary>
		public string MI { get; private set; }

		/// <summary>
		/// Reads VID, PID and MI from a device path or instance id such as
		/// "USB\VID_158E&amp;PID_2010&amp;MI_00\...".
		/// </summary>
		public static bool TryParse(string devicePath, out HardwareID hardwareID)
		{
			hardwareID = None;
			if (string.IsNullOrEmpty(devicePath))
				return false;
			var m = IDRegex.Match(devicePath.ToUpperInvariant());
			if (!m.Success)
				return false;
			hardwareID = new HardwareID(int.Parse(m.Groups[1].Value, NumberStyles.HexNumber),
				int.Parse(m.Groups[2].Value, NumberStyles.HexNumber),
				m.Groups[3].Success ? m.Groups[3].Value : null);
			return true;
		}

		public bool Equals(HardwareID other)
		{
			return VID == other.VID && PID == other.PID && string.Equals(MI, other.MI);
		}

		public override bool Equals(object obj)
		{
			return obj is HardwareID && Equals((HardwareID)obj);
		}

		public override int GetHashCode()
		{
			return (VID << 16) ^ PID ^ (MI == null ? 0 : MI.GetHashCode());
		}

		public static bool operator ==(HardwareID a, HardwareID b) { return a.Equals(b); }
		public static bool operator !=(HardwareID a, HardwareID b) { return !a.Equals(b); }

		public override string ToString()
		{
			var s = string.Format("VID_{0:X4}&PID_{1:X4}", VID, PID);
			return MI == null ? s : s + "&MI_" + MI;
		}
	}
}
