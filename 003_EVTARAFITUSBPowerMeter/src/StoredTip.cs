using System;
using System.Globalization;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// A probe tip stored in a PowerChek meter: its name and the offset (dB) the meter applies to
    /// readings taken through it.
    /// </summary>
    public class StoredTip
    {
        public StoredTip(string name, float offset)
        {
            Name = name;
            Offest = offset;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The offset in dB.
        /// </summary>
        public float Offest { get; private set; }

        /// <summary>
        /// The meter shows tip names in plain ASCII: a name is valid when every character is a
        /// printable ASCII character (space to '~').
        /// </summary>
        public static bool IsValidName(string name)
        {
            if (name == null)
                return false;
            foreach (char c in name)
            {
                if (c < ' ' || c > '~')
                    return false;
            }
            return true;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1} dB)", Name, Offest);
        }
    }
}
