/*
 * Serializable struct, hidden from editors, holding an OPM reading as four preformatted strings.
 * They are fixed by the constructor and exposed through read-only properties.
 */
using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.OPM
{
	[Serializable]
	[EditorBrowsable( EditorBrowsableState.Never )]
	public struct FormattedOPMReading : IFormattedOPMReading
	{
		string _reading;
		string _units;
		string _wavelength;
		string _frequency;

		public FormattedOPMReading( string reading, string units, string wavelength, string frequency )
		{
			_reading = reading;
			_units = units;
			_wavelength = wavelength;
			_frequency = frequency;
		}

		public string Reading
		{
			get { return _reading; }
		}

		public string Units
		{
			get { return _units; }
		}

		public string Wavelength
		{
			get { return _wavelength; }
		}

		public string Frequency
		{
			get { return _frequency; }
		}

		/// <summary>
		/// Joins the parts in the order reading, units, frequency, wavelength, and puts a space
		/// before each non-empty part after the reading. For example, "-3.2", "dBm", "1310nm" and
		/// an empty frequency give "-3.2 dBm 1310nm". A default instance has every field null and
		/// yields an empty string.
		/// </summary>
		public override string ToString()
		{
			return string.Format( "{0}{1}{2}{3}", _reading, string.IsNullOrEmpty( _units ) ? "" : " " + _units,
				string.IsNullOrEmpty( _frequency ) ? "" : " " + _frequency, string.IsNullOrEmpty( _wavelength ) ? "" : " " + _wavelength );
		}
	}
}
