/*
 * Carries a pass flag, two shutter values and a color offset, and formats them as one labelled
 * line of text.
 */
using System.Globalization;

namespace EVTARA.FIT.SmartClassFiber
{
    public class LEDNormalizeResult
    {
        public bool Pass { get; set; }
        public int LowShutter { get; set; }
        public int HighShutter { get; set; }
        public double ColorOffest { get; set; }

        public override string ToString()
        {
            // Pass is left out of the text; invariant culture keeps a period as the offset's
            // decimal mark.
            return string.Format(CultureInfo.InvariantCulture, "Low Shutter {0} High Shutter {1} Color Offset {2}", LowShutter, HighShutter, ColorOffest);
        }
    }
}
