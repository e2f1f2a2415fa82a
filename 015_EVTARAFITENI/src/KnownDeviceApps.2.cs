using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.ENI
{
	/// <summary>
	///     Names of FIT Apps
	/// </summary>
	public class KnownDeviceApps
	{
		/// <summary>
		/// This runs once, before the first use of the class, so both lists are ready whenever they
		/// are read.
		/// </summary>
		static KnownDeviceApps ()
		{
			var names = new List<string> ();
			var storageNames = new List<string>();

			// Get all the members of KnownDeviceApps that are strings
			var stringMembers = from f in typeof(KnownDeviceApps).GetFields (System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
				where f.FieldType == typeof(string)
				select f;

			foreach (var sm in stringMembers) {
				var name = (string)sm.GetValue (null); // Get the (constant) value from the FieldInfo instance for this constant member
				// Unknown is left out of both lists.
				if (name != Unknown) {
					names.Add (name);

					//Filter additional apps tha cannot be stored
					if(name != SYSTEM && name != PMGNT && name != LASER)
						storageNames.Add (name); // Capture their values for the names collection
				}
			}

			All = names.AsReadOnly ();
			StorageApps = storageNames.AsReadOnly();
		}

		public KnownDeviceApps ()
		{
		}

		/// <summary>
		/// Get a readonly collection of all the known device app names in string form
		/// by inspecting the KnownDeviceApps
		/// </summary>
		public static System.Collections.ObjectModel.ReadOnlyCollection<string> All {
			get;
			private set;
		}

        /// <summary>
        /// Get a readonly collection of all the known device app names in string form that 
        /// can be parsed for storage items
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<string> StorageApps
        {
            get;
            private set;
        }

		/// <summary>
		/// Collected by reflection into All but kept out of StorageApps.
		/// </summary>
		public const string SYSTEM = "SYSTEM";

		/// <summary>
		/// Power meter app
		/// </summary>
		public const string PMGNT = "PMGNT";

		/// <summary>
		/// PON app
		/// </summary>
		public const string PON = "PON";

		/// <summary>
		/// XG-PON app
		/// </summary>
		public const string XGPON = "XGPON";

		/// <summary>
		/// Quick broadband power app. Labeled as BB Power on FIT screens.
		/// </summary>
		public const string BBPOW = "BBPOW";

		/// <summary>
		/// Full broadband power app.
		/// </summary>
		public const string BBPOWFULL = "BBPOWFULL";

		/// <summary>
		/// Quick DWDM per-wavelength power app.
		/// </summary>
		public const string MSCOPE = "MSCOPE";

		/// <summary>
		/// PON combiner
		/// </summary>
		public const string PCM = "PCM";

		/// <summary>
		/// Laser source
		/// </summary>
		public const string LASER = "LASER";

		/// <summary>
		/// Optical loss test set
		/// </summary>
		public const string LOSS = "LOSS";

		/// <summary>
		/// Optical return loss test set
		/// </summary>
		public const string RETURNLOSS = "RETURNLOSS";

		/// <summary>
		/// Tier1
		/// </summary>
		public const string TIER1 = "TIER1";

		/// <summary>
		/// Tier1-MFR
		/// </summary>
		public const string TIER1MFR = "TIER1MFR";

		/// <summary>
		/// This is just a placeholder for the Unknown app for when we want to get a collection of all
		/// of the known device values.
		/// Think of Unknown as an invalid/don't care value but not null to distinguish it from
		/// the case where there is simply no selected app or available app (indicating the screen is
		/// off for example).
		/// </summary>
		public const string Unknown = "Unknown";
	}
}
