/*
 * Describes the local machine for lifecycle event labels: manufacturer, model, chassis, memory and
 * processor come from WMI and the OS from Environment. Each public property fills a static cache
 * on first use and returns it afterwards. A lookup that fails or finds nothing yields NA, or NaN
 * for memory, so callers always get a value to print. Mfg and Model share one WMI query.
 */
using System;

using System.Linq;
using System.Management;
using System.Text.RegularExpressions;


namespace EVTARA.FIT.Analytics
{
	public static class ComputerInfo
	{
		/// <summary>
		/// Indexed by chassis type code minus one, so code 1 maps to Other and code 3 to Desktop.
		/// </summary>
		private static readonly string[] EnclosureTypes = new[]
		{
			"Other",
			"Unknown",
			"Desktop",
			"Low Profile Desktop",
			"Pizza Box",
			"Mini Tower",
			"Tower",
			"Portable",
			"Laptop",
			"Notebook",
			"Handheld",
			"Docking Station",
			"All-in-One",
			"Sub-Notebook",
			"Space Saving",
			"Lunch Box",
			"Main System Chassis",
			"Expansion Chassis",
			"Sub-Chassis",
			"Bus Expansion Chassis",
			"Peripheral Chassis",
			"Storage Chassis",
			"Rack Mount Chassis",
			"Sealed-case PC"
		};

		private static string _Mfg;
		private static string _Model;
		private static string _Enclosure;
		private static string _OS;
		private static double _TotalRAMGB;
		private static string _Processor;

		public static string Mfg
		{
			get
			{
				if (_Mfg == null)
				{
					GetWMIComputerInfo();
				}

				return _Mfg;
			}
		}

		public static string Model
		{
			get
			{
				if (_Model == null)
				{
					GetWMIComputerInfo();
				}

				return _Model;
			}
		}

		public static string EnclosureType
		{
			get
			{
				if (_Enclosure == null)
				{
					try
					{
						_Enclosure = GetSystemEnclosure();
					}
					catch
					{
					}

					// A failed or empty lookup is cached as NA and not retried.
					if (String.IsNullOrWhiteSpace(_Enclosure))
					{
						_Enclosure = "NA";
					}
				}

				return _Enclosure;
			}
		}

		public static string OS
		{
			get
			{
				if (_OS == null)
				{
					// Matches on major.minor only; for 10.0 the full version is appended. An
					// unmatched version leaves _OS null, so the result then starts with a space.
					switch (Environment.OSVersion.Version.ToString(2))
					{
						case "10.0":
							_OS = "Windows " + Environment.OSVersion.Version.ToString();
							break;
						case "6.3":
							_OS = "Windows 8.1";
							break;
						case "6.2":
							_OS = "Windows 8.0";
							break;
						case "6.1":
							_OS = "Windows 7";
							break;
						case "6.0":
							_OS = "Windows Vista";
							break;
						case "5.2":
						case "5.1":
							_OS = "Windows XP";
							break;
						case "5.0":
							_OS = "Windows 2000";
							break;
					}

					// Service pack text and bitness follow the name, for example Windows 7 plus
					// the pack and 64-bit.
					_OS = _OS + " " + Environment.OSVersion.ServicePack + " " + (Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
				}

				return _OS;
			}
		}

		public static double TotalRAMGB
		{
			get
			{
				// NaN never equals 0, so a failed lookup stays cached too.
				if (_TotalRAMGB == 0)
				{
					_TotalRAMGB = GetTotalRAMGB();
				}

				return _TotalRAMGB;
			}
		}

		public static string Processor
		{
			get
			{
				if(_Processor == null)
                {
					_Processor = GetProcessorInfo();
                }
				return _Processor;
			}
		}

		private static string GetSystemEnclosure()
		{
			var wmi = new ManagementClass("Win32_SystemEnclosure");
			var res = wmi.GetInstances().OfType<ManagementObject>().FirstOrDefault();

			if (res != null)
			{
				var chassisTypes = res["ChassisTypes"] as ushort[];

				if (chassisTypes != null && chassisTypes.Length > 0)
				{
					var chassisType = chassisTypes[0];

					// A code above the table size gives null, which EnclosureType turns into NA.
					if (chassisType <= EnclosureTypes.Length)
					{
						return EnclosureTypes[chassisType - 1];
					}
				}
			}

			return null;
		}

		private static void GetWMIComputerInfo()
		{
			try
			{
				var wmi = new ManagementClass("Win32_ComputerSystem");
				var res = wmi.GetInstances().OfType<ManagementObject>().FirstOrDefault();

				if (res != null)
				{
					_Mfg = res["Manufacturer"] as string;
					_Model = res["Model"] as string;
				}
			}
			catch
			{
			}

			if (String.IsNullOrWhiteSpace(_Mfg)) _Mfg = "NA";

			if (String.IsNullOrWhiteSpace(_Model)) _Model = "NA";
		}

		private static double GetTotalRAMGB()
		{
			ulong bytes = 0;

			try
			{
				var wmi = new ManagementClass("Win32_PhysicalMemory");

				foreach (var res in wmi.GetInstances().OfType<ManagementObject>())
				{
					// Capacities of all modules are summed; any failure, including a Capacity that
					// is not a boxed ulong, gives NaN.
					bytes += (ulong)res["Capacity"];
				}
			}
			catch
			{
				return Double.NaN;
			}

			if (bytes == 0)
			{
				return Double.NaN;
			}

			// Truncates to whole MiB, then converts to GiB as a double: two 4294967296-byte
			// modules give 8192 MiB and 8.0.
			bytes /= 1048576;

			return bytes/1024.0;
		}

		private static string GetProcessorInfo()
		{
			try
            {
				var wmi = new ManagementClass("Win32_Processor");
				var res = wmi.GetInstances().OfType<ManagementObject>().FirstOrDefault();

				if(res != null)
                {
					// Runs of whitespace in the name collapse to one space before the core count
					// is appended, giving the name followed by 4 cores.
					var name = Regex.Replace(res["Name"] as string ?? "", @"\s+", " ");
					var sep = " ";
					var numCores = (uint)res["NumberOfCores"];

					return name + sep + numCores.ToString() + " cores";
				}
			}
			catch
            {

            }

			return "NA";
		}

	}
}
