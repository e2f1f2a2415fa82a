/*
 * Splits calibrations into an inactive left list and an active right list, each sorted by
 * SortIndex and then by Name. After the user rearranges the lists, the positions and sides are
 * written back into each calibration's metadata. The indices written by ApplyIndicesAndActiveFlags
 * reproduce the same order on the next RebuildCollections.
 */
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Applications;
using Microsoft.Practices.Unity;
using Calibration=EVTARA.FIT.FiberChek.Calibrations.Calibration;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class CalibrationChooser : LeftRightChooser<Calibration>, ICalibrationChooser
    {
        /// <summary>
        /// The injection container uses this parameterless constructor, and the lists are supplied
        /// later through RebuildCollections.
        /// </summary>
        [InjectionConstructor]
        public CalibrationChooser()
            : base(null, null)
        {
        }

        public void RebuildCollections(IEnumerable<Calibration> calibrations)
        {
            // Name breaks ties, so two calibrations that both have SortIndex 0 come out in
            // alphabetical order.
            var others = from c in calibrations
                         where !c.Metadata.IsActive
                         orderby c.Metadata.SortIndex, c.Name
                         select c;

            var actives = from c in calibrations
                          where c.Metadata.IsActive
                          orderby c.Metadata.SortIndex, c.Name
                          select c;

            ResetCollections(others, actives);
        }

        /// <summary>
        /// Renumbers each side from zero. For example, an item dragged to the third slot of the
        /// right list gets SortIndex 2 and IsActive true.
        /// </summary>
        public void ApplyIndicesAndActiveFlags()
        {
            // Update index based on collection, and update IsActive flag
            for (int i = 0; i < _leftItems.Count; i++)
            {
                _leftItems[i].Metadata.SortIndex = i;
                _leftItems[i].Metadata.IsActive = false;
            }

            for (int i = 0; i < _rightItems.Count; i++)
            {
                _rightItems[i].Metadata.SortIndex = i;
                _rightItems[i].Metadata.IsActive = true;
            }
        }
    }
}
