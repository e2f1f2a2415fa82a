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
			// Each wavelength gets a zero reference, a zero limit and visible. Input order and
			// duplicates are kept.
			var list = new List<OPMWavelengthSettings> ();
			foreach (var wavelength in wavelengths) {
				list.Add(new OPMWavelengthSettings (wavelength));
			}
			// The read-only wrapper blocks adding and removing entries. It does not freeze the
			// settings objects inside.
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
			// Copying detaches the table from the caller's sequence. The settings instances
			// themselves are still shared.
			var list = new List<OPMWavelengthSettings> (wavelengths);
			Wavelengths = list.AsReadOnly ();
			// The int-only constructor never sets this, so Name is null for those tables.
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
