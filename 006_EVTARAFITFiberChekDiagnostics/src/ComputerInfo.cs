/*
 * Reports the host computer's maker, model, chassis type, OS, installed RAM and processor for
 * diagnostics, through static properties that each run their WMI or Environment query only on the
 * first read and keep the answer in a private static field. Mfg and Model share one
 * Win32_ComputerSystem query that fills both fields. The manufacturer, model and enclosure lookups
 * swallow errors and fall back to "NA". RAM lookup failures give NaN instead, and processor query
 * exceptions are not caught here, so they reach the caller.
 */
using System;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Diagnostics
{
	public static class ComputerInfo
	{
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

		/// <summary>
		/// If the lookup throws, for example because a chassis code of 0 gives index -1, or if it
		/// finds nothing, the result becomes "NA" and is cached like any other value.
		/// </summary>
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
					catch {/* we want to gracefully handle if this is not available */}

					if (string.IsNullOrWhiteSpace(_Enclosure))
					{
						_Enclosure = "NA";
					}
				}
				return _Enclosure;
			}
		}

		/// <summary>
		/// The position in this array is the WMI chassis code minus one, so code 3 maps to index 2,
		/// "Desktop".
		/// </summary>
		static readonly string[] EnclosureTypes = new string[] {
					"Other",                        // 1
					"Unknown",                      // 2
					"Desktop",                      // 3
					"Low Profile Desktop",
					"Pizza Box",
					"Mini Tower",
					"Tower",
					"Portable",
					"Laptop",
					"Notebook",                     // 10
					"Handheld",
					"Docking Station",
					"All-in-One",
					"Sub-Notebook",
					"Space Saving",
					"Lunch Box",
					"Main System Chassis",
					"Expansion Chassis",
					"Sub-Chassis",                  
					"Bus Expansion Chassis",        // 20
					"Peripheral Chassis",
					"Storage Chassis",
					"Rack Mount Chassis",
					"Sealed-case PC"                // 24
				};

		public static string OS
		{
			get
			{
				if (_OS == null)
				{
					// An OS version that matches no case leaves _OS null, so the result starts
					// with a space followed by the service pack and bitness, e.g. " 64-bit".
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
						case "5.1":
						case "5.2":
							_OS = "Windows XP";
							break;
						case "5.0":
							_OS = "Windows 2000";
							break;
					}
					_OS = _OS + " " + Environment.OSVersion.ServicePack + " " + (Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit");
				}
				return _OS;
			}
		}

		public static double TotalRAMGB
		{
			get
			{
				// Zero marks "not yet computed". A NaN from a failed query is not equal to 0, so
				// it is cached and the query is not retried.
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
				if (_Processor == null)
				{
					_Processor = GetProcessorInfo();
				}
				return _Processor;
			}
		}

		private static string _Mfg = null;
		private static string _Model = null;
		private static string _Enclosure = null;
		private static string _OS = null;
		private static double _TotalRAMGB = 0.0;
		private static string _Processor = null;

		private static string GetSystemEnclosure()
		{
			var systemEnclosure = new System.Management.ManagementClass("Win32_SystemEnclosure");

			System.Management.ManagementObject enclosure = systemEnclosure
				.GetInstances()
				.OfType<System.Management.ManagementObject>()
				.FirstOrDefault();

			if (enclosure != null)
			{
				ushort[] chassisTypes = enclosure["ChassisTypes"] as ushort[];

				// Make sure we got it and at least 1 value and the value is in range
				if (chassisTypes != null
					&& chassisTypes.Length > 0
					&& chassisTypes[0] <= EnclosureTypes.Length)
				{
					return EnclosureTypes[chassisTypes[0] - 1];
				}
			}

			return null;
		}

		private static void GetWMIComputerInfo()
		{
			try
			{
				var cs = new System.Management.ManagementClass("Win32_ComputerSystem");

				System.Management.ManagementObject csObj = cs
					.GetInstances()
					.OfType<System.Management.ManagementObject>()
					.FirstOrDefault();

				if (csObj != null)
				{
					_Mfg = csObj["Manufacturer"] as string;
					_Model = csObj["Model"] as string;
				}
			}
			catch { }

			if (string.IsNullOrWhiteSpace(_Mfg))
			{
				_Mfg = "NA";
			}
			if (string.IsNullOrWhiteSpace(_Model))
			{
				_Model = "NA";
			}
		}

		private static double GetTotalRAMGB()
		{
			ulong ramValue = 0;
			try
			{
				var physMem = new System.Management.ManagementClass("Win32_PhysicalMemory");
				// Capacities are summed in bytes across all memory modules. A Capacity that is not
				// a boxed ulong makes the cast throw, and the catch below turns that into NaN.
				foreach (var mo in physMem.GetInstances().OfType<System.Management.ManagementObject>())
				{
					ramValue += (ulong)mo["Capacity"];
				}
			}
			catch
			{
				return double.NaN;
			}

			if (ramValue == 0)
			{
				return double.NaN;
			}

			// convert to Megabytes
			ramValue = ramValue / (1024 * 1024);

			// convert to Gigabytes and return
			return ramValue / 1024.0;

		}

		/// <summary>
		/// Uses only the first Win32_Processor instance, so the core count reported is that one
		/// processor's. The string is its name, with whitespace runs collapsed, then " N cores".
		/// </summary>
		private static string GetProcessorInfo()
		{
			var processors = new System.Management.ManagementClass("Win32_Processor");
			System.Management.ManagementObject proc = processors
				.GetInstances()
				.OfType<System.Management.ManagementObject>()
				.FirstOrDefault();

			if (proc != null)
			{
				// normalize any double spaces to a single space
				string procName = System.Text.RegularExpressions.Regex.Replace(
					proc["Name"] as string ?? "", @"\s+", " ");

				return procName + " " + ((uint)proc["NumberOfCores"]).ToString() + " cores";
			}
			return "NA";
		}
	}
}
