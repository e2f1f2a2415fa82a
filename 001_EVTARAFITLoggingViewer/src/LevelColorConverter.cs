/*
 * WPF value converter that turns a log4net Level into the brush mapped to it in the dictionary
 * given to the constructor. Converting back is not supported and throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Data;

using log4net.Core;
using System.Globalization;

namespace EVTARA.FIT.Logging.Viewer
{
	public class LevelColorConverter : IValueConverter
	{
		IDictionary<Level, SolidColorBrush> _colorsMap;

		public LevelColorConverter(IDictionary<Level, SolidColorBrush> colorsMap)
		{
			_colorsMap = colorsMap;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A value that is not a Level, or a level missing from the map, falls back to black.
			if (value is Level && _colorsMap.ContainsKey((Level)value))
				return _colorsMap[(Level)value];
			else
				return Brushes.Black;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
