using System;
using System.Globalization;
using System.Windows.Data;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	/// <summary>
	/// A value converter to alter the tab order to avoid having to
	/// set all control isabled properties in pro edition.
	/// </summary>
	[ValueConversion(typeof(bool), typeof(int))]
	class SpecialTabIndexHelper : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// True maps to tab index 0 and false to 1, so enabled controls come first in the tab
			// order; a null or non-bool value throws on the cast.
			return ((bool)value) ? 0 : 1;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only; a two-way binding through this converter throws.
			throw new NotSupportedException();
		}
	}
}
