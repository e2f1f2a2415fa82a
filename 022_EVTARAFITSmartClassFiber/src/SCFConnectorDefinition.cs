using System.Collections.Generic;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// A multi-fiber connector layout as a device stores it: a grid of fiber positions, with the
    /// device's file handle and free-form extra values.
    /// </summary>
    public class SCFConnectorDefinition
    {
        public SCFConnectorDefinition()
        {
            Fibers = new List<bool>();
            AuxInfo = new Dictionary<string, string>();
        }

        public string Name { get; set; }

        /// <summary>The fiber type name (invariant text).</summary>
        public string FiberType { get; set; }

        public int ColumnCount { get; set; }

        public int RowCount { get; set; }

        public double ColumnSpacingUM { get; set; }

        public double RowSpacingUM { get; set; }

        /// <summary>One entry per grid cell, row by row; true where a fiber sits.</summary>
        public IList<bool> Fibers { get; set; }

        /// <summary>The handle of the definition's file on the device; null for one not stored there yet.</summary>
        public string FileHandle { get; set; }

        public IDictionary<string, string> AuxInfo { get; private set; }
    }
}
