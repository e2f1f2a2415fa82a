/*
 * Two binding converters for setup views. One maps a microscope button behavior to and from its
 * name. The other turns a microscope into a short id, preferring the label from its device map and
 * otherwise using a four-digit hex hash of its serial number.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Application.ORCA;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    [ValueConversion(typeof (MicroscopeBase.ButtonBehavior), typeof(string))]
    internal class ButtonBehaviorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((MicroscopeBase.ButtonBehavior) value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var behavior = MicroscopeBase.ButtonBehavior.LiveVideo;
            // Only the exact string "Freeze" maps back to Freeze. Any other string, or null,
            // yields LiveVideo, and a non-string value throws at the cast.
            if ((string)value == "Freeze")
                behavior = MicroscopeBase.ButtonBehavior.Freeze;
            return behavior;
        }
    }

    [ValueConversion(typeof (string), typeof (string))]
    internal class SerialNoValueConverter : IValueConverter
    {
        /// <summary>
        /// Optional; when it is null, every microscope falls back to the hashed serial.
        /// </summary>
        public IOrcaDeviceMap OrcaDeviceMap { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string id = "NA";
            try
            {
                var mscope = (MicroscopeBase) value;
                IOrcaDevice orcaDevice = null;
                if (OrcaDeviceMap != null)
                    orcaDevice = OrcaDeviceMap.TryFindPhysicalDevice(mscope);
                if (orcaDevice != null && !String.IsNullOrEmpty(orcaDevice.Label))
                {
                    id = orcaDevice.Label;
                }
                else
                {
                    //just hash the serial # into a simple # between 0 and ffff, so that there aren't any issues with
                    //"special" chars in filenames e.g. slashes
                    int num = Math.Abs(mscope.SerialNumber.GetHashCode());
                    // Keeping the value below 0x10000 makes X4 always give exactly four hex
                    // digits; for example, hash 123456 % 65536 = 57920, shown as "E240".
                    num %= 0x10000;
                    id = num.ToString("X4");
                }
            }
            catch {}
            // Any exception in the lookup or hashing, such as a value that is not a microscope, a
            // null serial, or Math.Abs of int.MinValue, leaves the result as "NA".
            return id;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
