/*
 * Holds named groups of per-wavelength Over, Pass and Warn limits. Thresholds is a
 * ReadOnlyCollection, so callers cannot add or remove entries after construction. The two internal
 * constructors build all-zero entries, either for given wavelengths or for a plain count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Represents a set of pass/fail thresholds for different wavelengths
    /// </summary>
    public class PONThresholdSet
    {
        public PONThresholdSet(string name, IEnumerable<PONWavelengthThresholds> thresholds)
        {
            Name = name;
            // ToList takes a snapshot of the sequence, so later changes to the source do not show
            // in Thresholds. A null sequence throws ArgumentNullException here.
            Thresholds = new ReadOnlyCollection<PONWavelengthThresholds>(thresholds.ToList());
        }

        internal PONThresholdSet(string name, params int[] wavelengths)
        {
            Name = name;
            var list = new List<PONWavelengthThresholds>();
            foreach (var wavelength in wavelengths)
            {
                // Each listed wavelength gets all-zero limits, in the order given, and duplicates
                // are kept.
                list.Add(new PONWavelengthThresholds(wavelength, 0, 0, 0));
            }
            Thresholds = new ReadOnlyCollection<PONWavelengthThresholds>(list);
        }

        internal PONThresholdSet(int wavelengthCount)
        {
            var list = new List<PONWavelengthThresholds>();
            for (var i = 0; i < wavelengthCount; i++)
            {
                // The loop index itself becomes Wavelength, so a count of 3 gives wavelengths 0, 1
                // and 2. A count of zero or less gives an empty set, and Name stays null with this
                // constructor.
                list.Add(new PONWavelengthThresholds(i, 0, 0, 0));
            }
            Thresholds = new ReadOnlyCollection<PONWavelengthThresholds>(list);
        }

        public string Name { get; internal set; }

        public ReadOnlyCollection<PONWavelengthThresholds> Thresholds { get; private set; }
    }

    /// <summary>
    /// Represents a pass/fail thresholds for a given wavelength
    /// </summary>
    public class PONWavelengthThresholds
    {
        /// <summary>
        /// Leaves Wavelength and every limit at zero.
        /// </summary>
        internal PONWavelengthThresholds()
        {
        }

        public PONWavelengthThresholds(int wavelength, double over, double pass, double warn)
        {
            Wavelength = wavelength;
            Over = over;
            Pass = pass;
            Warn = warn;
        }

        public int Wavelength { get; internal set; }

        public double Over { get; internal set; }

        public double Pass { get; internal set; }

        public double Warn { get; internal set; }

    }

}
