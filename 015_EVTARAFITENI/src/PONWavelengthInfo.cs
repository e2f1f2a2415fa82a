/*
 * Holds one supported wavelength, its zero-based index in the device list and its power range;
 * only the constructor or subclasses can set these values.
 */
using System;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.ENI {
    public class PONWavelengthInfo {
        public PONWavelengthInfo(int wavelength, int index, Range<double> powerRange) {
            Wavelength = wavelength;
            Index = index;
            PowerRange = powerRange;
        }

        public int Wavelength { get; protected set; }
        public int Index { get; protected set; }
        public Range<double> PowerRange { get; protected set; }
    }
}
