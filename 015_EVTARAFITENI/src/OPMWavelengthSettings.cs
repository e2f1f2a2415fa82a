namespace EVTARA.FIT.ENI
{
	/// <summary>
	///     Class to represent the settings for OPM wavelength
	/// </summary>
	public class OPMWavelengthSettings
	{
		/// <summary>
		///     Constructs OPM wavelength settings
		/// </summary>
		/// <param name="wavelength">
		///     The wavelength
		/// </param>
		public OPMWavelengthSettings (int wavelength) : this(wavelength, 0.0, 0.0, true)
		{
		}

		/// <summary>
		///     Constructs OPM wavelength settings
		/// </summary>
		/// <param name="wavelength">
		///     The wavelength
		/// </param>
		/// <param name="reference">
		///     The reference value
		/// </param>
		/// <param name="limit">
		///     The limit value
		/// </param>
		/// <param name="isVisible">
		///     Whether or not the wavelength is visible
		/// </param>
		public OPMWavelengthSettings (int wavelength, double reference, double limit, bool isVisible)
		{
			// No range check is done. A zero or negative wavelength, reference or limit is stored
			// as given.
			Wavelength = wavelength;
			Reference = reference;
			Limit = limit;
			// The one-argument constructor passes true here, so tables built from bare wavelengths
			// show every entry.
			IsVisible = isVisible;
		}

		/// <summary>
		///     Gets the wavelength of the setting
		/// </summary>
		public int Wavelength { get; internal set; }

		/// <summary>
		///     Gets the reference power in dBm of the setting
		/// </summary>
		public double Reference { get; internal set; }

		/// <summary>
		///     Gets the limit in dBm of the setting
		/// </summary>
		public double Limit { get; internal set; }

		/// <summary>
		///     Gets whether or not the wavelength is visible on both the test and configuration
		///     screens
		/// </summary>
		public bool IsVisible { get; internal set; }
	}
}
