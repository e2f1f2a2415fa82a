using System;
using System.Windows.Data;
using EVTARA.FIT.FiberChek.Application.OPM;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// Converts between an <see cref="Int32"/> value and a <see cref="Wavelength"/>.
    /// </summary>
    [ValueConversion(typeof(Int32), typeof(Wavelength))]
    public class WavelengthValueConverter: IValueConverter
    {
        /// <summary>
        /// Wraps the bound integer value in a <see cref="Wavelength"/>.
        /// </summary>
        /// <param name="value">The bound value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>The corresponding <see cref="Wavelength"/>.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Assumes the bound value is a boxed int; any other type throws on the cast.
            return new Wavelength((int)value);
        }

        /// <summary>
        /// Returns the integer value of the displayed Wavelength.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The integer value of the wavelength.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Assumes the value is a Wavelength; a null or other type throws on the cast.
            return ((Wavelength)value).Value;
        }
    }

}
