using System.Collections.Generic;

namespace EVTARA.FIT.ENI
{
	/// <summary>
	///     Class to represent an OPM wavelength table
	/// </summary>
	public class OPMWavelengthTable
	{
		/// <summary>
		///     Constructs a wavelength table
		/// </summary>
		/// <param name="wavelengths">
		///     The wavelengths to display in the table.
		/// </param>
		public OPMWavelengthTable (IEnumerable<int> wavelengths)
		{
			// Each wavelength gets default settings: zero reference, zero limit and visible. The
			// order of the input is kept, and duplicates are kept.
			var list = new List<OPMWavelengthSettings> ();
			foreach (var wavelength in wavelengths) {
				list.Add(new OPMWavelengthSettings (wavelength));
			}
			// The read-only wrapper stops callers from adding or removing entries. The settings
			// objects inside are still the same instances.
			Wavelengths = list.AsReadOnly ();
		}

		/// <summary>
		///     Constructs a wavelength table
		/// </summary>
		/// <param name="name">
		///     The name of the wavelength table.
		/// </param>
		/// <param name="wavelengths">
		///     The wavelengths to display in the table.
		/// </param>
		public OPMWavelengthTable (string name, IEnumerable<OPMWavelengthSettings> wavelengths)
		{
			// Copying into a new list means later changes to the caller's sequence do not reach
			// the table. The settings objects themselves are shared, not copied.
			var list = new List<OPMWavelengthSettings> (wavelengths);
			Wavelengths = list.AsReadOnly ();
			// This constructor leaves Name null when none is given. The int-only constructor never
			// sets Name.
			Name = name;
		}

		/// <summary>
		///     Gets the name of the wavelength table.
		/// </summary>
		public string Name { get; internal set; }

		/// <summary>
		///     Gets the list of wavelengths with their properties.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<OPMWavelengthSettings> Wavelengths { get; private set; }
	}
}
