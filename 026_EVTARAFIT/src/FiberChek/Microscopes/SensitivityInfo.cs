/*
 * Carries the camera settings read from the sensitivity table. SensitivityUtils starts each lookup
 * with zeros and NumberToAdd set to 1, then overwrites only the fields that matching table entries
 * supply.
 */
namespace EVTARA.FIT.FiberChek.Microscopes
{
    public class SensitivityInfo
    {
        public double Brightness;
        public double Contrast;
        public double StillExposure;
        public double LiveExposure;
        public double Gain;
        public int NumberToAdd;

        public SensitivityInfo(double brightness, double contrast, double stillExposure, double liveExposure,
            double gain, int numberToAdd)
        {
            Brightness = brightness;
            Contrast = contrast;
            StillExposure = stillExposure;
            LiveExposure = liveExposure;
            Gain = gain;
            NumberToAdd = numberToAdd;
        }
    }
}
